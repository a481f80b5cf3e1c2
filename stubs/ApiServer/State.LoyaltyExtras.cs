// Stands in for the loyalty API server and the platform's loyalty routes: the data behind the
// loyalty extras (promotion vouchers, prizes, challenges, receipt QR codes, the loyalty side's
// stores and brands, surveys, the clients' saved loyalty cards, card PINs) and what they record
// (linked external cards, MB Way, survey answers, prize redemptions, store loyalty transactions,
// card value authorizations).
using System;
using System.Collections.Generic;
using System.Linq;

namespace ApiServer
{
    public partial class State
    {
        public List<PromotionOffer> PromotionVouchers { get; set; } = new List<PromotionOffer>();
        public List<LoyaltyPrize> Prizes { get; set; } = new List<LoyaltyPrize>();
        public List<CardChallenge> Challenges { get; set; } = new List<CardChallenge>();
        public List<ReceiptCode> TransactionQRCodes { get; set; } = new List<ReceiptCode>();
        public List<LoyaltyStore> LoyaltyStores { get; set; } = new List<LoyaltyStore>();
        public List<LoyaltyBrand> LoyaltyBrands { get; set; } = new List<LoyaltyBrand>();
        public List<Survey> Surveys { get; set; } = new List<Survey>();
        public List<SavedLoyaltyCard> SavedLoyaltyCards { get; set; } = new List<SavedLoyaltyCard>();
        /// <summary>The PIN each card is checked against in the stores, by card number.</summary>
        public Dictionary<string, string> CardPins { get; set; } = new Dictionary<string, string>();

        public List<ExternalCardLink> ExternalCardLinks { get; } = new List<ExternalCardLink>();
        /// <summary>The cards that pay with MB Way.</summary>
        public HashSet<string> MBWayCards { get; } = new HashSet<string>();
        public List<SurveyAnswer> SurveyAnswers { get; } = new List<SurveyAnswer>();
        public List<PrizeRedemption> PrizeRedemptions { get; } = new List<PrizeRedemption>();
        public List<StoreLoyaltyTransaction> LoyaltyTransactions { get; } = new List<StoreLoyaltyTransaction>();
        /// <summary>Wrong PINs entered in a row, by card number.</summary>
        public Dictionary<string, int> PinFailures { get; } = new Dictionary<string, int>();
        public List<CardValueAuthorization> CardValueAuthorizations { get; } = new List<CardValueAuthorization>();

        /// <summary>What the card's points are worth.</summary>
        public decimal MoneyBalance(Card card)
        {
            return Math.Round(card.Points * PointValue, 2);
        }

        /// <summary>A code of that many digits, not starting with 0, as an SMS or e-mail would carry.</summary>
        public static string NewCode(int digits)
        {
            return Random.Shared.Next(1, 10) + string.Concat(Enumerable.Range(1, digits - 1).Select(_ => Random.Shared.Next(10)));
        }
    }

    /// <summary>A promotion voucher on offer; each card that activates it gets it as a voucher once.</summary>
    public class PromotionOffer
    {
        public long COD_VALE { get; set; }
        public int COD_TIPOVALE { get; set; }
        public decimal VALOR { get; set; }
        public string DESCRICAO { get; set; }
        public DateTime DATA { get; set; }
        public DateTime DATA_VALIDADE { get; set; }
        public List<string> ActivatedBy { get; set; } = new List<string>();
    }

    /// <summary>A prize the cards can redeem for Pontos points each, while Stock lasts.</summary>
    public class LoyaltyPrize
    {
        public long CodPremio { get; set; }
        public string Nome { get; set; }
        public decimal Pontos { get; set; }
        public int Stock { get; set; }
        public string ExternalReference { get; set; }
        public DateTime? Date_Start { get; set; }
    }

    /// <summary>A challenge; a card's progress is computed from the card by the type.</summary>
    public class CardChallenge
    {
        public long Id { get; set; }
        public long TrophyId { get; set; }
        /// <summary>The library's challengeTypeEnum: 2 points held, 3 purchases made.</summary>
        public int Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal Target { get; set; }
    }

    /// <summary>The QR code printed on a receipt: registering it puts the purchase and its points on a card, once.</summary>
    public class ReceiptCode
    {
        public string Id { get; set; }
        public string LOJA { get; set; }
        public DateTime DATAHORA { get; set; }
        public decimal Valor_compra { get; set; }
        public decimal Valor_pago { get; set; }
        public decimal Points { get; set; }
        public string RegisteredBy { get; set; }
    }

    /// <summary>A store of the loyalty side; booking_loja_id is the platform store it is, if any.</summary>
    public class LoyaltyStore
    {
        public long COD_LOJA { get; set; }
        public string NOME { get; set; }
        public int CodEmpresa { get; set; }
        public long? booking_loja_id { get; set; }
    }

    /// <summary>A brand of the loyalty programme with its description by locale.</summary>
    public class LoyaltyBrand
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public Dictionary<string, string> Descriptions { get; set; } = new Dictionary<string, string>();
    }

    public class Survey
    {
        public long Id { get; set; }
        public List<SurveyQuestion> Perguntas { get; set; } = new List<SurveyQuestion>();
    }

    /// <summary>A survey question with its text by locale.</summary>
    public class SurveyQuestion
    {
        public long Id { get; set; }
        public Dictionary<string, string> Textos { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>A loyalty card a platform client saved to use in the stores.</summary>
    public class SavedLoyaltyCard
    {
        public long ID { get; set; }
        public long ClientID { get; set; }
        public string CardNumber { get; set; }
        public string LoyaltyCardImage { get; set; }
    }

    public class ExternalCardLink
    {
        public string COD_CARTAO { get; set; }
        public string CodCard { get; set; }
        public DateTime Date { get; set; }
    }

    public class SurveyAnswer
    {
        public string COD_CARTAO { get; set; }
        public long IdPergunta { get; set; }
        public string Texto { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>Prizes redeemed by a card, the points they took and where they go.</summary>
    public class PrizeRedemption
    {
        public string COD_CARTAO { get; set; }
        public long CodPremio { get; set; }
        public int Quantidade { get; set; }
        public decimal Pontos { get; set; }
        public string Nome { get; set; }
        public string Morada { get; set; }
        public string CodPostal { get; set; }
        public string Localidade { get; set; }
        public string CodLoja { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// A loyalty transaction a store opened for an order (with a card once one is set); its token
    /// goes with the order. Status is "Open" or "Aborted".
    /// </summary>
    public class StoreLoyaltyTransaction
    {
        public string Token { get; set; }
        public long StoreID { get; set; }
        public string CardNumber { get; set; }
        public string LocalAppId { get; set; }
        public string Status { get; set; }
        public bool PinValidated { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>Leave to spend Value of the card's balance in a store.</summary>
    public class CardValueAuthorization
    {
        public long AuthorizationID { get; set; }
        public string CardNumber { get; set; }
        public long StoreID { get; set; }
        public decimal Value { get; set; }
        public DateTime Date { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    // Bodies and replies of the loyalty API.

    public class CardAndToken
    {
        public string CodCard { get; set; }
        public string AccessToken { get; set; }
    }

    /// <summary>
    /// The card kept in the key chain ("loyaltyCard") between sessions.
    /// </summary>
    public class LoyaltyOffline
    {
        public string CodCartao { get; set; }
        public string AccessToken { get; set; }
        public string Nome { get; set; }
        public DateTime? DateImported { get; set; }
    }

    /// <summary>
    /// The card holder as Account/GetCardInfo returns it.
    /// </summary>
    public class LoyaltyClientInfo
    {
        public string COD_CARTAO { get; set; }
        public string AccessToken { get; set; }
        public string NUMCONTR { get; set; }
        public DateTime? DATA_NASCIMENTO { get; set; }
        public string EMAIL { get; set; }
        public string NOME { get; set; }
        public string SEXO { get; set; }
        public string TELEFONE { get; set; }
        public string COD_POSTAL { get; set; }
        public string LOCALIDADE { get; set; }
        public string RUA { get; set; }
        public bool? ACEITA_EMAIL_MARKETING { get; set; }
        public bool? ACEITA_EMAIL_PRIVACIDADE { get; set; }
        public bool? ACEITA_POLITICA_MARKETING { get; set; }
        public bool? ACEITA_POLITICA_PRIVACIDADE { get; set; }
        public bool? ACEITA_POSTAL_MARKETING { get; set; }
        public bool? ACEITA_POSTAL_PRIVACIDADE { get; set; }
        public bool? ACEITA_SMS_MARKETING { get; set; }
        public bool? ACEITA_SMS_PRIVACIDADE { get; set; }
        public bool? ACEITA_TELEFONE_MARKETING { get; set; }
        public bool? ACEITA_TELEFONE_PRIVACIDADE { get; set; }
        public string Facebook { get; set; }
        public string Instagram { get; set; }
        public string Twitter { get; set; }
        public DateTime? RECUPERADO_DATA { get; set; }
    }

    /// <summary>
    /// One entry of a key/value reply; Value may be an object (read through dynamic).
    /// </summary>
    public class KeyValue
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }

    public class ChangePasswordObj
    {
        public string currentPassword { get; set; }
        public string newPassword { get; set; }
        public string codCard { get; set; }
    }

    /// <summary>
    /// Card statistics; CacheTime is when they were fetched.
    /// </summary>
    public class CardStatistic
    {
        public decimal Discount { get; set; }
        public DateTime CacheTime { get; set; }
    }

    /// <summary>
    /// A content page: ParentId groups pages (1 = news); Content is HTML.
    /// </summary>
    public class Cms
    {
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public string Content { get; set; }
        public string Image { get; set; }
    }

    public class CmsResponse
    {
        public List<Cms> Items { get; set; }
    }

    /// <summary>
    /// A loyalty store; booking_loja_id is the platform StoreID it matches, if any.
    /// </summary>
    public class StoreL
    {
        public long? booking_loja_id { get; set; }
        public StoreObject Store { get; set; }
    }

    public class StoresResponse
    {
        public List<StoreL> Items { get; set; }
    }

    /// <summary>
    /// A brand of the loyalty programme; Description in the language asked for.
    /// </summary>
    public class BrandL
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
    }

    public class BrandsResponse
    {
        public List<BrandL> Items { get; set; }
    }

    public class TransactionsResponse
    {
        public List<LoyaltyTransaction> Items { get; set; }
    }

    public class TransactionsResume
    {
        public List<LoyaltyTransaction> Transactions { get; set; }
    }

    /// <summary>
    /// The voucher the card's points are building: PONTOS points worth VALOR so far.
    /// </summary>
    public class VoucherUnderConstruction
    {
        public decimal VALOR { get; set; }
        public decimal PONTOS { get; set; }
    }

    /// <summary>
    /// The card's vouchers; CacheTime is when they were fetched.
    /// </summary>
    public class VouchersObject
    {
        public List<ClientVoucher> Vouchers { get; set; }
        public VoucherUnderConstruction VoucherUnderConstruction { get; set; }
        public DateTime CacheTime { get; set; }
    }

    /// <summary>
    /// A card of another programme linked to the loyalty card, and when it was linked.
    /// </summary>
    public class ExternalCard
    {
        public string CodCard { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// A challenge of the card: Progress counts towards Target; completing it gives the trophy.
    /// </summary>
    public class LoyaltyChallenge
    {
        public long Id { get; set; }
        public long TrophyId { get; set; }
        public RestaurantApp.Loyalty.challengeTypeEnum Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal Target { get; set; }
        public decimal Progress { get; set; }
    }

    /// <summary>
    /// The card's place among the programme's cards by points.
    /// </summary>
    public class Ranking
    {
        public int Position { get; set; }
        public decimal Points { get; set; }
        public int Total { get; set; }
    }

    public class RegisterTransactionResponse
    {
        public int StatusCode { get; set; }
    }

    public class Questionario
    {
        public List<Pergunta> Perguntas { get; set; }
    }

    /// <summary>
    /// A survey question, in the language asked for.
    /// </summary>
    public class Pergunta
    {
        public long Id { get; set; }
        public string Texto { get; set; }
    }

    /// <summary>
    /// The answer to one survey question.
    /// </summary>
    public class Resposta
    {
        public long IdPergunta { get; set; }
        public string Texto { get; set; }
    }

    public class SurveyAnswerBulk
    {
        public string CodCartao { get; set; }
        public List<Resposta> Respostas { get; set; }
    }

    public class PrizeResponse
    {
        public long CodPremio { get; set; }
        public string Nome { get; set; }
        public decimal Pontos { get; set; }
        public string ExternalReference { get; set; }
        public bool isSoldOff { get; set; }
        public DateTime? Date_Start { get; set; }
    }

    /// <summary>
    /// A prize redemption: the prizes chosen and where to deliver them.
    /// </summary>
    public class PrizesModel
    {
        public string Nome { get; set; }
        public string Morada { get; set; }
        public string CodPostal { get; set; }
        public string Localidade { get; set; }
        public string CodLoja { get; set; }
        public List<PrizeModel> Prizes { get; set; }
    }

    public class PrizeModel
    {
        public int CodPremio { get; set; }
        public int Quantidade { get; set; }
    }
}

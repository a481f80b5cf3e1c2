// Stands in for the restaurant platform's API server and its loyalty API server: the data both
// servers keep (apps, languages, stores, content, loyalty cards, platform clients, voucher codes)
// and what they record (password reset requests, device registrations).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>
    /// The servers' data, in memory. It starts from the seed file; every change made by a request
    /// stays here until the process ends or Reset loads the seed again.
    /// </summary>
    public partial class State
    {
        public List<AppKey> Apps { get; set; } = new List<AppKey>();
        public decimal PointValue { get; set; }
        public long NextCardNumber { get; set; }
        public List<Language> Languages { get; set; } = new List<Language>();
        public List<Store> Stores { get; set; } = new List<Store>();
        public List<StoreContent> StoreContent { get; set; } = new List<StoreContent>();
        public List<CmsItem> Cms { get; set; } = new List<CmsItem>();
        public List<InboxMessage> InboxMessages { get; set; } = new List<InboxMessage>();
        public List<Card> Cards { get; set; } = new List<Card>();
        public List<Client> Clients { get; set; } = new List<Client>();
        public List<ExternalVoucherCode> ExternalVoucherCodes { get; set; } = new List<ExternalVoucherCode>();

        /// <summary>
        /// Validation codes sent, by "phone:{number}" or "email:{address}"; password reset and
        /// identity codes by "reset:{card}" and "identity:{card}", e-mail link tokens by "link:{address}".
        /// </summary>
        public Dictionary<string, string> ValidationCodes { get; } = new Dictionary<string, string>();
        /// <summary>Platform access tokens and the client each was issued to.</summary>
        public Dictionary<string, long> PlatformTokens { get; set; } = new Dictionary<string, long>();
        public List<ResetRequest> ResetRequests { get; } = new List<ResetRequest>();
        public List<DeviceRegistration> DeviceRegistrations { get; } = new List<DeviceRegistration>();

        static readonly Regex RelativeDate = new Regex(@"^today([+-]\d+)?( \d{1,2}:\d{2})?$");

        /// <summary>
        /// Reads the seed file. A string "today-30 12:30" (or "today+60", "today") stands for that
        /// many days from the day the file is read, so the seed's history stays recent.
        /// </summary>
        public static State Load(string seedPath)
        {
            var seed = JObject.Parse(File.ReadAllText(seedPath));
            foreach (var value in seed.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
            {
                var match = RelativeDate.Match((string)value);
                if (!match.Success)
                    continue;
                var date = DateTime.Today.AddDays(match.Groups[1].Success ? int.Parse(match.Groups[1].Value) : 0);
                if (match.Groups[2].Success)
                    date = date.Add(TimeSpan.Parse(match.Groups[2].Value.Trim(), CultureInfo.InvariantCulture));
                value.Value = DateTime.SpecifyKind(date, DateTimeKind.Unspecified);
            }
            return seed.ToObject<State>();
        }

        public Language Language(int? languageID, string locale = null)
        {
            return Languages.FirstOrDefault(l => l.LanguageID == languageID)
                ?? Languages.FirstOrDefault(l => string.Equals(l.Locale, locale, StringComparison.OrdinalIgnoreCase))
                ?? Languages.First();
        }

        public Card CardByToken(string token)
        {
            return string.IsNullOrEmpty(token) ? null : Cards.FirstOrDefault(c => c.AccessToken == token);
        }

        public Card CardByCode(string code)
        {
            return Cards.FirstOrDefault(c => c.COD_CARTAO == code);
        }

        /// <summary>A card by its number or, failing that, by its phone number.</summary>
        public Card CardByCodeOrPhone(string codeOrPhone)
        {
            return string.IsNullOrEmpty(codeOrPhone) ? null : CardByCode(codeOrPhone) ?? CardByPhone(codeOrPhone, null);
        }

        /// <summary>
        /// The country code is compared only when both the request and the card have one; except
        /// is left out (the card being edited).
        /// </summary>
        public Card CardByPhone(string phone, string countryCode, Card except = null)
        {
            countryCode = CountryCode(countryCode);
            return string.IsNullOrWhiteSpace(phone) ? null : Cards.FirstOrDefault(c => c != except && c.TELEFONE == phone.Trim()
                && (countryCode == null || c.INDICATIVO_PAIS == null || CountryCode(c.INDICATIVO_PAIS) == countryCode));
        }

        public Card CardByEmail(string email, Card except = null)
        {
            return string.IsNullOrWhiteSpace(email) ? null : Cards.FirstOrDefault(c => c != except && string.Equals(c.EMAIL, email.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public Client ClientByToken(string token)
        {
            return token != null && PlatformTokens.TryGetValue(token, out var clientId) ? Clients.FirstOrDefault(c => c.ClientID == clientId) : null;
        }

        /// <summary>"+351" and "351" are the same code.</summary>
        public static string CountryCode(string countryCode)
        {
            countryCode = countryCode?.TrimStart('+');
            return string.IsNullOrEmpty(countryCode) ? null : countryCode;
        }

        public static string PhoneKey(string phone)
        {
            return "phone:" + phone?.Trim();
        }

        public static string EmailKey(string email)
        {
            return "email:" + email?.Trim().ToLowerInvariant();
        }

        public static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    public class AppKey
    {
        public string TokenApp { get; set; }
        public int StoreExternalId { get; set; }
    }

    public class Language
    {
        public int LanguageID { get; set; }
        public string LanguageName { get; set; }
        public string Locale { get; set; }
    }

    /// <summary>
    /// A store: Row holds the platform's flat store fields (StoreOB), the lists its related rows.
    /// </summary>
    public class Store
    {
        public JObject Row { get; set; }
        public long StoreID => (long)Row["StoreID"];
        public string QRCode { get; set; }
        /// <summary>Description and free-text hours by language ID.</summary>
        public Dictionary<int, string> Descriptions { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> BusinessHourTexts { get; set; } = new Dictionary<int, string>();
        public List<BusinessHour> BusinessHours { get; set; } = new List<BusinessHour>();
        public List<JObject> Characteristics { get; set; } = new List<JObject>();
        public List<FreeText> FreeTexts { get; set; } = new List<FreeText>();
        public List<JObject> DeliveryCosts { get; set; } = new List<JObject>();
        public List<Phone> Phones { get; set; } = new List<Phone>();
        public List<string> Images { get; set; } = new List<string>();
    }

    public class BusinessHour
    {
        public long Id { get; set; }
        public int DayOfWeek { get; set; }
        public string TimeOpen { get; set; }
        public short WorkingTime { get; set; }
    }

    public class FreeText
    {
        public long CharacteristicId { get; set; }
        public string Value { get; set; }
    }

    public class Phone
    {
        public int PhoneTypeID { get; set; }
        public string PhoneNumber { get; set; }
    }

    /// <summary>Platform CMS item; the store pages carry a StoreID.</summary>
    public class StoreContent
    {
        public long CmsID { get; set; }
        public long? StoreID { get; set; }
        public long CmsGroupID { get; set; }
        public int LanguageID { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
    }

    /// <summary>Loyalty CMS item with its texts by locale.</summary>
    public class CmsItem
    {
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public string Image { get; set; }
        public Dictionary<string, CmsText> Texts { get; set; } = new Dictionary<string, CmsText>();
    }

    public class CmsText
    {
        public string Title { get; set; }
        public string Summary { get; set; }
        public string Content { get; set; }
    }

    /// <summary>A message for one client, or for every client when ClientID is null.</summary>
    public class InboxMessage
    {
        public long InboxMessageID { get; set; }
        public long? ClientID { get; set; }
        public int LanguageID { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>A loyalty card with its holder, named as the loyalty API names them.</summary>
    public class Card
    {
        public string COD_CARTAO { get; set; }
        public string AccessToken { get; set; }
        public string Password { get; set; }
        public string NOME { get; set; }
        public string EMAIL { get; set; }
        public string TELEFONE { get; set; }
        public string INDICATIVO_PAIS { get; set; }
        public string NUMCONTR { get; set; }
        public DateTime? DATA_NASCIMENTO { get; set; }
        public string SEXO { get; set; }
        public string COD_POSTAL { get; set; }
        public string LOCALIDADE { get; set; }
        public string RUA { get; set; }
        public string Facebook { get; set; }
        public string Instagram { get; set; }
        public string Twitter { get; set; }
        public DateTime? RECUPERADO_DATA { get; set; }
        public bool ACEITA_EMAIL_MARKETING { get; set; }
        public bool ACEITA_EMAIL_PRIVACIDADE { get; set; }
        public bool ACEITA_POLITICA_MARKETING { get; set; }
        public bool ACEITA_POLITICA_PRIVACIDADE { get; set; }
        public bool ACEITA_POSTAL_MARKETING { get; set; }
        public bool ACEITA_POSTAL_PRIVACIDADE { get; set; }
        public bool ACEITA_SMS_MARKETING { get; set; }
        public bool ACEITA_SMS_PRIVACIDADE { get; set; }
        public bool ACEITA_TELEFONE_MARKETING { get; set; }
        public bool ACEITA_TELEFONE_PRIVACIDADE { get; set; }
        public decimal Points { get; set; }
        public List<CardTransaction> Transactions { get; set; } = new List<CardTransaction>();
        public List<CardVoucher> Vouchers { get; set; } = new List<CardVoucher>();

        /// <summary>The holder's data as the card info calls return it: no password, points or lists.</summary>
        public JObject Info()
        {
            var info = JObject.FromObject(this);
            foreach (var name in new[] { nameof(Password), nameof(Points), nameof(Transactions), nameof(Vouchers) })
                info.Remove(name);
            return info;
        }
    }

    public class CardTransaction
    {
        public long ID { get; set; }
        public DateTime DATAHORA { get; set; }
        public string LOJA { get; set; }
        public decimal Valor_compra { get; set; }
        public decimal Valor_pago { get; set; }
        /// <summary>The purchase's item lines, served only when asked for.</summary>
        public List<CardTransactionLine> LINHAS { get; set; } = new List<CardTransactionLine>();
    }

    public class CardTransactionLine
    {
        public string DESCRICAO { get; set; }
        public decimal QUANTIDADE { get; set; }
        public decimal VALOR { get; set; }
    }

    public class CardVoucher
    {
        public long COD_VALE { get; set; }
        public int COD_TIPOVALE { get; set; }
        public decimal VALOR { get; set; }
        public string DESCRICAO { get; set; }
        public DateTime DATA { get; set; }
        public DateTime DATA_VALIDADE { get; set; }
        public DateTime? DATA_RESGATE { get; set; }
        public bool ATIVO { get; set; }
        public string CODIGO_EXTERNO { get; set; }
    }

    /// <summary>
    /// A code printed outside the app that becomes a voucher on the card that enters it: once per
    /// card, and by at most MaxUses cards.
    /// </summary>
    public class ExternalVoucherCode
    {
        public string Code { get; set; }
        public int COD_TIPOVALE { get; set; }
        public decimal VALOR { get; set; }
        public string DESCRICAO { get; set; }
        public int ValidDays { get; set; }
        public int MaxUses { get; set; } = 1;
        public int Uses { get; set; }
    }

    /// <summary>A platform (app) client; ExternalCardID is the loyalty card it is linked to.</summary>
    public class Client
    {
        public long ClientID { get; set; }
        public long UserID { get; set; }
        public string Username { get; set; }
        [JsonIgnore]
        public string Password { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Sex { get; set; }
        public DateTime? Birthdate { get; set; }
        public string Image { get; set; }
        public int PreferedLanguageID { get; set; }
        public string ExternalCardID { get; set; }
        public List<long> FavoriteStores { get; set; } = new List<long>();
    }

    public class ResetRequest
    {
        /// <summary>"SMS" or "Email".</summary>
        public string Channel { get; set; }
        public string COD_CARTAO { get; set; }
        public string Phone { get; set; }
        public string CountryCode { get; set; }
        public string Email { get; set; }
        public DateTime Date { get; set; }
    }

    public class DeviceRegistration
    {
        public int PlatformId { get; set; }
        public string DeviceUID { get; set; }
        public string FCMToken { get; set; }
        public long? ClientId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceModel { get; set; }
        public DateTime Date { get; set; }
    }
}

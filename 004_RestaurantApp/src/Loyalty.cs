/*
 * Wraps a loyalty-card REST service for the app. One HTTPUtils instance carries the store id and
 * app token as headers, and later the signed-in card's AccessToken. Each public method builds a
 * relative URL, sends it, deserializes the reply, and turns failures into null, false, an empty
 * object or an error enum value. The signed-in card is held in _Client and persisted by
 * KeyChainUtils under one key, so it survives restarts; login, registration and GetCardInfo
 * overwrite it, and Logout deletes it. Stores, brands and CMS items are cached for the object's
 * lifetime, card statistics and vouchers for about 30 seconds, and several methods go through
 * Manager for the app user, profile and language.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestaurantApp.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

namespace RestaurantApp
{
    public class Loyalty
    {
        /// <summary>
        /// Static readonly, so the environment variable is read once, when the type is first used;
        /// when it is unset, the fixed default base address is used for every request.
        /// </summary>
        private static readonly string url = Environment.GetEnvironmentVariable("GALVAFEN_LOYALTY_URL") ?? "https://api.loyalty.example/";

        /// <summary>
        /// Sent as the TokenApp header on every request from the constructor onward.
        /// </summary>
        private readonly string TokenApp;
        /// <summary>
        /// Sent as the StoreExternalId header; it is not put in any URL.
        /// </summary>
        private readonly int StoreExternalId;
        /// <summary>
        /// Used only in the GetStores query string.
        /// </summary>
        private readonly int CodEmpresa;
        /// <summary>
        /// Store list cache, filled by the first successful GetStores; neither this nor Brands is
        /// reset by Logout.
        /// </summary>
        List<StoreL> stores;
        List<BrandL> Brands;
        /// <summary>
        /// Each statistic object has its own CacheTime; both are dropped by Logout.
        /// </summary>
        CardStatistic _cardStatistic;
        CardStatistic _cardStatisticDiscounts;
        /// <summary>
        /// Cached by GetClientVouchersObject and set to null after any voucher activation or
        /// creation, so the next read goes to the server even inside the 30 second window.
        /// </summary>
        VouchersObject _vouchersObject;

        /// <summary>
        /// Shared by all methods, and its headers are changed as a side effect: AccessToken is
        /// added by the Client getter, GetCardInfo(string), SetPassword and Login, and removed by
        /// Logout.
        /// </summary>
        HTTPUtils http { get; set; }
        Manager Manager { get; set; }

        /// <summary>
        /// An empty list counts as not loaded, so GetAllCMS fetches again until it gets at least
        /// one item.
        /// </summary>
        List<Cms> AllCMS { get; set; }

        /// <summary>
        /// Cached name for GetClientName; UpdateCardInfo and UpdateClientInformation overwrite it,
        /// and Logout clears it.
        /// </summary>
        string ClientName { get; set; }

        /// <summary>
        /// Null means no card is signed in, or the saved card has not been read yet.
        /// </summary>
        LoyaltyOffline _Client { get; set; }

        /// <summary>
        /// Reloads the saved card from the keychain when nothing is in memory, and adds its token
        /// as the AccessToken header on every read, so reading Client before a request puts that
        /// token back in the headers. It returns null when no card is saved.
        /// </summary>
        public LoyaltyOffline Client
        {
            get
            {
                if (_Client == null)
                    LoadSavedCard();

                if (_Client?.AccessToken != null)
                    http.AddHeader("AccessToken", _Client.AccessToken);

                return _Client;
            }
        }


        /// <summary>
        /// Sets the fixed headers before any request can run and loads a saved card; the
        /// AccessToken header is not set here but on the first read of Client, or by a login.
        /// </summary>
        public Loyalty(int storeExternalId, string tokenApp, int codEmpresa, Manager manager)
        {
            this.StoreExternalId = storeExternalId;
            this.TokenApp = tokenApp;
            Manager = manager;

            CodEmpresa = codEmpresa;
            http = new HTTPUtils(url);
            http.AddHeader("StoreExternalId", StoreExternalId.ToString());
            http.AddHeader("TokenApp", TokenApp);

            LoadSavedCard();
        }

        /// <summary>
        /// Overwrites _Client with whatever is stored under loyaltyCard, the same key SaveCard
        /// writes and DeleteCard removes.
        /// </summary>
        public void LoadSavedCard()
        {
            _Client = KeyChainUtils.GetKey("loyaltyCard").Deserialize<LoyaltyOffline>();
        }

        /// <summary>
        /// Returns whether the keychain write succeeded; the callers in this class ignore the
        /// result.
        /// </summary>
        protected bool SaveCard(LoyaltyOffline card)
        {
            return KeyChainUtils.SetKey("loyaltyCard", card.Serialize());
        }

        protected bool DeleteCard()
        {
            return KeyChainUtils.DeleteKey("loyaltyCard");
        }

        /// <summary>
        /// Reads the token through Client, so with no card loaded this throws a
        /// NullReferenceException; callers such as UpdateClientInformation rely on their own catch.
        /// </summary>
        public Model.Loyalty.LoyaltyClient GetCardInfo()
        {
            return GetCardInfo(Client.AccessToken);
        }

        /// <summary>
        /// The cached name wins; otherwise the card is fetched, which also rewrites and saves
        /// _Client. If the fetch fails, GetCardInfo returns null, reading Nome throws, and the
        /// catch returns null.
        /// </summary>
        public string GetClientName()
        {
            try
            {
                if (ClientName != null)
                    return ClientName;

                if (Client?.AccessToken == null)
                    return null;

                var card = GetCardInfo();

                ClientName = card.Nome;

                return ClientName;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the full card record with the given token, maps the server's field names onto
        /// LoyaltyClient, and replaces the saved card with a reduced LoyaltyOffline holding only
        /// code, token, name and import date. Consent flags missing from the reply become false
        /// through GetValueOrDefault. A failure in the request or the mapping returns null before
        /// _Client is touched.
        /// </summary>
        public Model.Loyalty.LoyaltyClient GetCardInfo(string accessToken)
        {
            try
            {
                // The header stays set after the call, including on failure, so later requests go
                // out with this token.
                http.AddHeader("AccessToken", accessToken);
                var card = http.getRestResponse("Account/GetCardInfo")
                    .Deserialize<Model.LoyaltyClientInfo>();


                var loyaltyClient = new Model.Loyalty.LoyaltyClient()
                {
                    CodCartao = card.COD_CARTAO,
                    AccessToken = card.AccessToken,
                    Contribuinte = card.NUMCONTR,
                    Dn = card.DATA_NASCIMENTO,
                    Email = card.EMAIL,
                    Nome = card.NOME,
                    Sexo = card.SEXO,
                    Telemovel = card.TELEFONE,
                    CP = card.COD_POSTAL,
                    Localidade = card.LOCALIDADE,
                    Rua = card.RUA,

                    ACEITA_EMAIL_MARKETING = card.ACEITA_EMAIL_MARKETING.GetValueOrDefault(),
                    ACEITA_EMAIL_PRIVACIDADE = card.ACEITA_EMAIL_PRIVACIDADE.GetValueOrDefault(),
                    ACEITA_POLITICA_MARKETING = card.ACEITA_POLITICA_MARKETING.GetValueOrDefault(),
                    ACEITA_POLITICA_PRIVACIDADE = card.ACEITA_POLITICA_PRIVACIDADE.GetValueOrDefault(),
                    ACEITA_POSTAL_MARKETING = card.ACEITA_POSTAL_MARKETING.GetValueOrDefault(),
                    ACEITA_POSTAL_PRIVACIDADE = card.ACEITA_POSTAL_PRIVACIDADE.GetValueOrDefault(),
                    ACEITA_SMS_MARKETING = card.ACEITA_SMS_MARKETING.GetValueOrDefault(),
                    ACEITA_SMS_PRIVACIDADE = card.ACEITA_SMS_PRIVACIDADE.GetValueOrDefault(),
                    ACEITA_TELEFONE_MARKETING = card.ACEITA_TELEFONE_MARKETING.GetValueOrDefault(),
                    ACEITA_TELEFONE_PRIVACIDADE = card.ACEITA_TELEFONE_PRIVACIDADE.GetValueOrDefault(),

                    Facebook = card.Facebook,
                    Instagram = card.Instagram,
                    Twitter = card.Twitter,

                    DateImported = card.RECUPERADO_DATA,
                };

                // The token saved is the one in the reply, not the argument, so a server-issued
                // token takes over.
                _Client = new LoyaltyOffline
                {
                    CodCartao = loyaltyClient.CodCartao,
                    AccessToken = loyaltyClient.AccessToken,
                    Nome = loyaltyClient.Nome,
                    DateImported = card.RECUPERADO_DATA,
                };

                // Saving through Client instead of _Client also re-adds the AccessToken header
                // from the new card.
                SaveCard(Client);


                return loyaltyClient;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// PUTs the whole card as JSON. The KeyValue reply is deserialized but not read, and on
        /// success only the cached name is updated; the saved card keeps its old Nome until
        /// GetCardInfo runs.
        /// </summary>
        public bool UpdateCardInfo(Model.Loyalty.LoyaltyClient card)
        {
            try
            {
                HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(card), Encoding.UTF8, "application/json");

                var ret = http.putRestResponse("Account/UserInfo", httpContent, false)
                    .Deserialize<List<KeyValue>>();

                ClientName = card.Nome;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The email is URL-encoded; true means only that the request did not throw.
        /// </summary>
        public bool ChangeAccountEmail(string email)
        {
            try
            {
                http.getRestResponse($"Account/ChangeAccountEmail?NewEmail={WebUtility.UrlEncode(email)}");
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Removes the token header first so later calls carry no card, then deletes the saved card
        /// and resets every per-card cache; the store and brand caches are kept.
        /// </summary>
        public void Logout()
        {
            http.RemoveHeader("AccessToken");
            AllCMS?.Clear();
            DeleteCard();
            _vouchersObject = null;
            ClientName = null;
            _Client = null;
            _cardStatistic = null;
            _cardStatisticDiscounts = null;
        }

        /// <summary>
        /// Looks up a card by code, returning its code and passing out its token; on failure both
        /// are null. codCard goes into the URL as given.
        /// </summary>
        public string GetCardAndToken(string codCard, out string token)
        {
            token = null;
            try
            {
                var res = http.getRestResponse($"Card/GetCardAndToken?codCard={codCard}")
                    .Deserialize<CardAndToken>();
                token = res.AccessToken;
                return res.CodCard;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Se receber tudo null devemos também fazer register, pois o login é apenas endpoint e password especificos da app
        /// </summary>
        public bool RegisterUser(UserLoginRegister userRegister, out string accessToken, bool autocreateCard = false, string lowerLimit = null, string hightLimit = null)
        {

            // Two paths. Unless autocreateCard is set, the phone number is tried as a card code;
            // if a card is found, its password is set and, when either consent answer was given,
            // all ten consent flags are rewritten, with no new card created. Otherwise a new
            // account is posted, to Account/Register with a card number range or to
            // AccountWithPhone/Register, and the returned token and card code become the saved
            // card.
            accessToken = null;

            string codCard = null;
            // With autocreateCard the lookup is skipped, so codCard stays null and the method
            // always takes the create path.
            if (!autocreateCard)
                codCard = GetCardAndToken(userRegister.PhoneNumber, out accessToken);


            //Existe, Utilizador deve atualizar se precisar, se nao faz login
            if (codCard != null)
            {
                // GetCardInfo already saves this card as _Client and sets its token header, so the
                // card stays signed in even if SetPassword then fails and false is returned.
                var card = GetCardInfo(accessToken);

                if (card == null || !SetPassword(userRegister.Password, accessToken))
                    return false;

                // Flags are left alone only when both answers are null; if just one is given, the
                // other group is written as false. For example, AcceptPrivacyPolicy true with
                // AcceptMarketingCommunication null sets the five privacy flags true and the five
                // marketing flags false.
                if (userRegister.AcceptMarketingCommunication != null || userRegister.AcceptPrivacyPolicy != null)
                {
                    card.ACEITA_EMAIL_MARKETING = userRegister.AcceptMarketingCommunication ?? false;
                    card.ACEITA_POLITICA_MARKETING = userRegister.AcceptMarketingCommunication ?? false;
                    card.ACEITA_POSTAL_MARKETING = userRegister.AcceptMarketingCommunication ?? false;
                    card.ACEITA_SMS_MARKETING = userRegister.AcceptMarketingCommunication ?? false;
                    card.ACEITA_TELEFONE_MARKETING = userRegister.AcceptMarketingCommunication ?? false;

                    card.ACEITA_EMAIL_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false;
                    card.ACEITA_POLITICA_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false;
                    card.ACEITA_POSTAL_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false;
                    card.ACEITA_SMS_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false;
                    card.ACEITA_TELEFONE_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false;

                    card.APLICAR_RGPD = true;

                    if (!UpdateCardInfo(card))
                        return false;
                }

                // accessToken keeps the token returned by GetCardAndToken.
                return true;
            }
            //Se não existe tenta criar
            try
            {
                // Dn falls back to DateTime.MinValue when no birthdate is given, and APLICAR_RGPD
                // is true when at least one consent answer exists, the same condition the
                // existing-card branch uses.
                Model.Loyalty.LoyaltyClient card = new Model.Loyalty.LoyaltyClient()
                {
                    Contribuinte = userRegister.TaxID,
                    Dn = userRegister.Birthdate ?? DateTime.MinValue,
                    Email = userRegister.Email,
                    Nome = userRegister.Name,
                    Password = userRegister.Password,
                    Sexo = userRegister.Sex,
                    Telemovel = userRegister.PhoneNumber,
                    CP = userRegister.ZipCode,
                    Localidade = userRegister.City,
                    ACEITA_EMAIL_MARKETING = userRegister.AcceptMarketingCommunication ?? false,
                    ACEITA_POLITICA_MARKETING = userRegister.AcceptMarketingCommunication ?? false,
                    ACEITA_POSTAL_MARKETING = userRegister.AcceptMarketingCommunication ?? false,
                    ACEITA_SMS_MARKETING = userRegister.AcceptMarketingCommunication ?? false,
                    ACEITA_TELEFONE_MARKETING = userRegister.AcceptMarketingCommunication ?? false,

                    ACEITA_EMAIL_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false,
                    ACEITA_POLITICA_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false,
                    ACEITA_POSTAL_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false,
                    ACEITA_SMS_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false,
                    ACEITA_TELEFONE_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false,

                    APLICAR_RGPD = userRegister.AcceptPrivacyPolicy != null || userRegister.AcceptMarketingCommunication != null,
                    INDICATIVO_PAIS = userRegister.PhoneCountryCode,

                    LinkEmailAccount = userRegister.LinkEmailAccount ?? false
                };


                var httpContent = new StringContent(JsonConvert.SerializeObject(card), Encoding.UTF8, "application/json");
                string res = null;

                if (autocreateCard)
                {
                    // lowerLimit and hightLimit go into the query unencoded; a null value gives an
                    // empty parameter, such as lowerLimitCard=.
                    res = (http.postRestResponse("Account/Register" + $"?lowerLimitCard={lowerLimit}&higherLimitCard={hightLimit}", httpContent, false));
                }
                else
                {
                    res = (http.postRestResponse("AccountWithPhone/Register", httpContent, false));
                }

                // The reply is a list of key/value pairs, and the LKA_CLIENTES entry's Value is
                // read dynamically for AccessToken and COD_CARTAO. If that entry is missing, the
                // member access throws, and the method returns false with accessToken still null.
                var ret = res.Deserialize<List<KeyValue>>();

                accessToken = ((dynamic)ret.Where(x => x.Key == "LKA_CLIENTES").FirstOrDefault().Value).AccessToken;

                string codCart = ((dynamic)ret.Where(x => x.Key == "LKA_CLIENTES").FirstOrDefault().Value).COD_CARTAO;


                // Only token and card code are known here; Nome stays null until GetCardInfo runs.
                _Client = new LoyaltyOffline
                {
                    AccessToken = accessToken,
                    CodCartao = codCart
                };

                SaveCard(Client);


                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Sets the given token as header, where it stays, and posts with no body; the password is
        /// URL-encoded into the query string.
        /// </summary>
        public bool SetPassword(string password, string accessToken)
        {
            try
            {
                http.AddHeader("AccessToken", accessToken);
                http.postRestResponse($"Account/SetPassword?password={WebUtility.UrlEncode(password)}", null, false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Asks for a validation code for the phone. After stripping quotes, a reply of exactly 0
        /// returns true with an empty code. Any other reply returns false with that reply as
        /// validationCode. A failed request also returns false, but with an empty code, so callers
        /// tell the two false cases apart by the code.
        /// </summary>
        public bool UsersExist(string phone, out string validationCode, string countryCode = null, string hash = null, int pinSize = 4)
        {
            validationCode = "";
            try
            {
                // The phone and hash go in unencoded and countryCode is encoded. pinSize is added
                // only when it differs from 4, so pinSize 6 appends &pinSize=6.
                var url = $"AccountWithPhone/SecurityValidationCode?telemovel={phone}";
                if (!string.IsNullOrEmpty(countryCode))
                    url = url + $"&countrycode={WebUtility.UrlEncode(countryCode)}";
                if (!string.IsNullOrEmpty(hash))
                    url = url + $"&hash={hash}";
                if (pinSize != 4)
                    url += $"&pinSize={pinSize}";

                var res = http.getRestResponse(url);

                if (res.Replace("\"", "") == "0")
                    return true;
                else
                    validationCode = res.Replace("\"", "");

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same contract as UsersExist: true on a reply of 0, false with the reply as code, or
        /// false with an empty code on failure.
        /// </summary>
        public bool UsersExistEmail(string email, out string validationCode)
        {
            validationCode = "";
            try
            {
                var res = http.getRestResponse("Account/SecurityValidationCode?email=" + WebUtility.UrlEncode(email));

                if (res.Replace("\"", "") == "0")
                    return true;
                else
                    validationCode = res.Replace("\"", "");

                return false;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// authtype is the constant 2. Returns the reply without quotes, or null on failure.
        /// </summary>
        public string SendSecurityValidationCode(string phone)
        {
            try
            {
                var res = http.getRestResponse("AccountWithPhone/SecurityValidationCode?telemovel=" + phone + $"&authtype={2}");

                return res.Replace("\"", "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses UsersExist with its defaults (no country code, no hash, four-digit pin) and returns
        /// only the code, which is empty both when the reply was 0 and when the request failed.
        /// </summary>
        public string ReSendSecurityValidationCode(string phone)
        {
            var rcode = "";
            UsersExist(phone, out rcode);
            return rcode;
        }


        /// <summary>
        /// The body is ignored, so true means only that the request did not throw.
        /// </summary>
        public bool CardAvailable(string phone)
        {
            try
            {
                var res = http.getRestResponse(
                    $"Card/CardAvailable?card={phone}");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// After the change, GetCardInfo reloads the card so the saved card code and token follow
        /// the server; the reply of the change request is returned as it came.
        /// </summary>
        public string ChangeCardNumber(string newCardNumber)
        {
            try
            {
                var resp = http.postRestResponse($"Card/ChangeCardNumber?newCardNumber={newCardNumber}", null, false);
                GetCardInfo();
                return resp;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Values 1 to 3 match the ErrorCode numbers CreateForExternalVoucher casts directly from
        /// the server's error body, so renumbering them changes how server errors are reported.
        /// </summary>
        public enum ActiveVoucherResult
        {
            Ok = 0,
            InvalidVoucherNumber = 1,
            PromotionCodeAllreadyUsed = 2,
            VoucherLimitExceded = 3,
            Error = 4,
        }

        /// <summary>
        /// WrongOld must stay 1, because ChangePassword compares the server's ErrorCode against it.
        /// </summary>
        public enum ChangePasswordResult
        {
            Ok = 0,
            WrongOld = 1,
            Error = 2
        }

        public enum challengeTypeEnum
        {
            INSTALACAO_APP = 1,
            PONTOS = 2,
            COMPRA = 3,
            DESAFIOS = 4,
            CAMPOS = 5,
            AVALIACOES = 6,
            TOP = 7,
            CONVITE = 8,
            RANK = 9
        }


        /// <summary>
        /// Returns Ok when the PUT does not throw. An HTTPException whose body parses as JSON with
        /// ErrorCode 1 gives WrongOld; any other code, an unparsable body or any other exception
        /// gives Error.
        /// </summary>
        public ChangePasswordResult ChangePassword(string oldPassword, string newPassword)
        {
            try
            {
                HttpContent httpContent = new StringContent(new ChangePasswordObj() { currentPassword = oldPassword, newPassword = newPassword }.Serialize(), Encoding.UTF8,
                    "application/json");

                var res = http.putRestResponse("Account/ChangePassword", httpContent, false);
            }
            catch (HTTPException httpexception)
            {
                // A wrong current password is answered with ErrorCode 1; any other failure is Error.
                try
                {
                    return (int)JObject.Parse(httpexception.MessageException)["ErrorCode"] == (int)ChangePasswordResult.WrongOld ? ChangePasswordResult.WrongOld : ChangePasswordResult.Error;
                }
                catch
                {
                    return ChangePasswordResult.Error;
                }
            }
            catch (Exception)
            {
                return ChangePasswordResult.Error;
            }

            return ChangePasswordResult.Ok;
        }

        /// <summary>
        /// Reuses ChangePasswordObj, with the validation code in currentPassword and the card in
        /// codCard. No error code is inspected, so every failure is Error.
        /// </summary>
        public ChangePasswordResult ChangePassword(string card, string code, string newPassword)
        {
            try
            {
                HttpContent httpContent = new StringContent(
                    new ChangePasswordObj() { currentPassword = code, newPassword = newPassword, codCard = card }.Serialize(),
                    Encoding.UTF8,
                    "application/json");

                http.putRestResponse("Account/ChangePasswordWithCode", httpContent, false);
            }
            catch (Exception)
            {
                return ChangePasswordResult.Error;
            }

            return ChangePasswordResult.Ok;
        }

        /// <summary>
        /// Exchanges card and password for a card token, then asks Manager to sign in the app user
        /// linked to that card. If that call throws, nothing is saved and false is returned. If it
        /// returns false, the card is still saved and a generated app user is registered.
        /// </summary>
        public bool Login(string username, string password)
        {
            // Both values are URL-encoded, and the password travels in the query string.
            string url = $"Card/Login?card={WebUtility.UrlEncode(username)}&password={WebUtility.UrlEncode(password)}";

            try
            {
                var cardAndToken = http.getRestResponse(url)
                    .Deserialize<CardAndToken>();

                var registred = Manager.UserLoginFromLoyalty(cardAndToken.AccessToken, cardAndToken.CodCard);

                _Client = new LoyaltyOffline()
                {
                    AccessToken = cardAndToken.AccessToken,
                    CodCartao = cardAndToken.CodCard,
                };

                SaveCard(_Client);

                http.AddHeader("AccessToken", _Client.AccessToken);


                if (!registred)
                {
                    // A card with no app user gets a generated account. The username is "_"
                    // followed by the current tick count and the password is random. The app user
                    // is then signed in again through the card token.
                    var secret = new byte[16];
                    // 16 bytes from the platform's cryptographic generator; Base64 turns them into
                    // a 24-character password ending in ==.
                    using (var random = System.Security.Cryptography.RandomNumberGenerator.Create())
                        random.GetBytes(secret);
                    var register = new UserLoginRegister()
                    {
                        Username = "_" + DateTime.Now.Ticks.ToString(),
                        LoyaltyCard = cardAndToken.CodCard,
                        LoyaltyCardToken = cardAndToken.AccessToken,
                        PhoneNumber = username,
                        Password = Convert.ToBase64String(secret),
                    };

                    // The result of UserRegister is not checked; the second UserLoginFromLoyalty
                    // alone decides the return value.
                    Manager.UserRegister(register);

                    return Manager.UserLoginFromLoyalty(cardAndToken.AccessToken, cardAndToken.CodCard);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Resolves the email to a card code and runs the full Login with it. Returns false when
        /// the email maps to no card (null or empty) or when either step fails.
        /// </summary>
        public bool LoginWithEmail(string email, string password)
        {
            var url = $"Card/GetCardForEmail?Email={WebUtility.UrlEncode(email)}";
            try
            {
                var res = http.getRestResponse(url)
                    .Deserialize<string>();

                if (!String.IsNullOrEmpty(res))
                    return Login(res, password);
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same as LoginWithEmail, but resolved by phone: the phone goes in unencoded and the
        /// country code encoded, and only when it is given.
        /// </summary>
        public bool LoginWithPhone(string Phone, string password, string CountryCode = null)
        {
            var url = $"Card/GetCardForPhone?Phone={Phone}";
            if (!String.IsNullOrEmpty(CountryCode))
                url = $"{url}&CountryCode={WebUtility.UrlEncode(CountryCode)}";

            try
            {
                var res = http.getRestResponse(url)
                    .Deserialize<string>();

                if (!String.IsNullOrEmpty(res))
                    return Login(res, password);
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Fire-and-forget request; true means only that it did not throw. The phone is not
        /// encoded.
        /// </summary>
        public bool UserResetPasswordSms(string phone)
        {
            string url = $"Account/ResetPasswordSMS?phone={phone}";

            try
            {
                http.getRestResponse(url);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Same as UserResetPasswordSms against the card endpoint, with an optional encoded country
        /// code.
        /// </summary>
        public bool UserResetPasswordSmsForCard(string phone, string CountryCode = null)
        {
            string url = $"Account/ResetPasswordCardSMS?phone={phone}";
            if (!String.IsNullOrEmpty(CountryCode))
                url = $"{url}&CountryCode={WebUtility.UrlEncode(CountryCode)}";

            try
            {
                http.getRestResponse(url);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the request does not throw; the email is URL-encoded.
        /// </summary>
        public bool UserResetPasswordEmail(string email)
        {
            string url = $"Account/ResetPassword?email={WebUtility.UrlEncode(email)}";

            try
            {
                http.getRestResponse(url);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Posts a one-field JSON body; true means the post did not throw.
        /// </summary>
        public bool SendLinkEmailAccountToken(string email)
        {
            try
            {
                // The email is written into the JSON as an escaped string.
                HttpContent httpContent = new StringContent($@"
                    {{
                        ""email"": {JsonConvert.ToString(email)}
                    }}
                ", Encoding.UTF8, "application/json");

                http.postRestResponse("Account/SendLinkEmailAccountToken", httpContent, false);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The same lookup LoginWithPhone uses, without signing in; returns the card code or null
        /// on failure.
        /// </summary>
        public string GetCardForPhone(string phone, string countrycode = null)
        {
            var url = $"Card/GetCardForPhone?Phone={phone}";
            if (!String.IsNullOrEmpty(countrycode))
                url = url + $"&CountryCode={WebUtility.UrlEncode(countrycode)}";
            try
            {
                return http.getRestResponse(url)
                    .Deserialize<string>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The same lookup LoginWithEmail uses, without signing in; an empty result is returned as
        /// it came.
        /// </summary>
        public string GetCardForEmail(string email)
        {
            var url = $"Card/GetCardForEmail?Email={WebUtility.UrlEncode(email)}";

            try
            {
                return http.getRestResponse(url)
                    .Deserialize<string>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool UpdateClientInformation()
        {
            try
            {
                // Reads the card again, so the saved card and the cached name take what the server
                // holds now; false without a card or when the read fails.
                ClientName = GetCardInfo().Nome;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Questions for survey id in the app's current language; only the Perguntas list of the
        /// reply is returned, or null on failure.
        /// </summary>
        public List<Pergunta> GetSurveyQuestions(int id)
        {
            try
            {
                var res = http.getRestResponse($"Surveys?id={id}&idioma={Manager.CurrentLanguage.Locale}")
                    .Deserialize<Questionario>();

                return res.Perguntas;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Tags the answers with the current card's code through Client. With no card loaded, that
        /// access throws and false is returned without sending.
        /// </summary>
        public bool SendSurveyResponse(List<Resposta> respostas)
        {
            try
            {
                HttpContent httpContent = new StringContent(
                    new SurveyAnswerBulk() { CodCartao = Client.CodCartao, Respostas = respostas }.Serialize(),
                    Encoding.UTF8,
                    "application/json");

                http.postRestResponse($"Surveys/Bulk", httpContent, false);

                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// The first successful result is cached for the object's lifetime. A failure returns a
        /// fresh empty list that is not cached, so the next call tries again.
        /// </summary>
        public List<StoreL> GetStores()
        {
            try
            {

                if (this.stores != null)
                {
                    return this.stores;
                }


                var res = http.getRestResponse($"Stores/v2/all?perPage=1000&codEmpresa={CodEmpresa}");

                var stores = res.Deserialize<StoresResponse>().Items;

                // Stores with a booking_loja_id are matched to the app's local stores by StoreID,
                // and a store with no match keeps a null Store. Manager.GetAllStores is awaited by
                // blocking on Result, and only when at least one such store exists.
                if (stores.Count(l => l.booking_loja_id != null) > 0)
                {
                    var localStores = Manager.GetAllStores(true).Result;
                    foreach (var store in stores.Where(l => l.booking_loja_id != null))
                    {
                        store.Store = localStores.FirstOrDefault(x => x.store.StoreID == store.booking_loja_id.Value);
                    }
                }

                this.stores = stores;
                return this.stores;
            }
            catch (Exception)
            {
                return new List<StoreL>();
            }
        }

        /// <summary>
        /// Same caching as GetStores: a successful result is kept until the object is gone, and a
        /// failure returns an uncached empty list.
        /// </summary>
        public List<BrandL> GetSBrands()
        {
            try
            {
                if (this.Brands != null)
                {
                    return this.Brands;
                }


                var res = http.getRestResponse($"Brands/getall?idioma={Manager.CurrentLanguage.Locale}");

                this.Brands = res.Deserialize<BrandsResponse>().Items;
            }
            catch (Exception)
            {
                return new List<BrandL>();
            }

            return this.Brands;
        }

        /// <summary>
        /// When the user profile has an external card id, codCard is added to the query; otherwise
        /// only the language is sent. A failure returns null, and GetCMS and GetCMSByID then throw
        /// inside their own try and return null too.
        /// </summary>
        private List<Cms> GetAllCMS()
        {
            string codCard = null;
            string url = null;
            if (AllCMS != null && AllCMS.Count > 0)
                return AllCMS;

            try
            {
                codCard = Manager.GetUserProfile()?.ExternalCardID;
                if (codCard == null)
                    url = $"Cms?idioma={Manager.CurrentLanguage.Locale}";
                else
                    url = $"Cms?idioma={Manager.CurrentLanguage.Locale}&codCard={codCard}";

                var res = http.getRestResponse(url);
                AllCMS = res.Deserialize<CmsResponse>().Items;
                return AllCMS;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Items whose ParentId equals parentID, in server order; an empty list when none match.
        /// </summary>
        public List<Cms> GetCMS(int parentID)
        {
            try
            {
                return GetAllCMS().Where(x => x.ParentId == parentID).ToList();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The first item with this Id, or null when none matches or the load failed.
        /// </summary>
        public Cms GetCMSByID(int id)
        {
            try
            {
                return GetAllCMS().Where(x => x.Id == id).FirstOrDefault();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// No card is named in the URL, so the result is for whatever AccessToken header is set at
        /// the time; null on failure.
        /// </summary>
        public int? Getpoints()
        {
            try
            {
                return http.getRestResponse("GetPoints")
                    .Deserialize<int?>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same as Getpoints for the converted value; null on failure.
        /// </summary>
        public decimal? GetConvertedPoints()
        {
            try
            {
                return http.getRestResponse("GetConvertedPoints")
                    .Deserialize<decimal?>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// An empty reply gives a new, empty Ranking, while a failure gives null, so callers can
        /// tell no data from an error.
        /// </summary>
        public Ranking GetCurrentRanking()
        {
            try
            {
                var ranking = http.getRestResponse("Ranking/Position")
                    .Deserialize<Ranking>();
                if (ranking == null)
                    return new Ranking();

                return ranking;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Without forceRefresh, a cached value younger than 30 seconds is returned: cached at
        /// t=0s, a call at t=20s reuses it and one at t=31s refetches. An empty reply returns a new
        /// CardStatistic and keeps the old cache. A failure returns null.
        /// </summary>
        public CardStatistic GetCardStatistic(bool forceRefresh = false)
        {
            try
            {
                // A 30 second cache; GetCardStatisticDiscounts keeps its own.
                if (_cardStatistic != null)
                    if (_cardStatistic.CacheTime.AddSeconds(30) > DateTime.Now && !forceRefresh)
                        return _cardStatistic;

                var res = http.getRestResponse("card/CardStatistic")
                    .Deserialize<CardStatistic>();

                if (res == null)
                    return new CardStatistic();

                _cardStatistic = res;
                _cardStatistic.CacheTime = DateTime.Now;

                return _cardStatistic;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same cache rules as GetCardStatistic, but a failure returns an empty CardStatistic
        /// instead of null.
        /// </summary>
        public CardStatistic GetCardStatisticDiscounts(bool forceRefresh = false)
        {
            try
            {
                if (_cardStatisticDiscounts != null)
                    if (_cardStatisticDiscounts.CacheTime.AddSeconds(30) > DateTime.Now && !forceRefresh)
                        return _cardStatisticDiscounts;

                var res = http.getRestResponse("card/CardStatisticDiscounts")
                    .Deserialize<CardStatistic>();

                if (res == null)
                    return new CardStatistic();

                _cardStatisticDiscounts = res;
                _cardStatisticDiscounts.CacheTime = DateTime.Now;

                return _cardStatisticDiscounts;
            }
            catch
            {
                return new CardStatistic();
            }
        }

        /// <summary>
        /// Asks for up to ten transactions. transactionID and minDate are appended when given, the
        /// date formatted as yyyy-MM-dd. The page is re-sorted locally, newest DATAHORA first, and
        /// a null reply or a failure gives an empty list.
        /// </summary>
        public List<LoyaltyTransaction> GetTransactions(decimal? transactionID = null, DateTime? minDate = null)
        {

            string queryString = "Transactions/CardTransactions?perPage=10";

            if (transactionID != null)
                queryString += "&transactionID=" + transactionID.Value.ToString();

            if (minDate != null)
                queryString += "&startDate=" + minDate.Value.ToString("yyyy-MM-dd");

            try
            {
                var res = http.getRestResponse(queryString)
                 .Deserialize<TransactionsResponse>();

                if (res == null)
                    return new List<LoyaltyTransaction>();

                return res.Items.OrderByDescending(t => t.DATAHORA).ToList();
            }
            catch
            {
                return new List<LoyaltyTransaction>();
            }


        }

        /// <summary>
        /// Same query and sorting as GetTransactions, with ItemsDetails=true added.
        /// </summary>
        public List<LoyaltyTransaction> GetTransactionsWithItemsDetails(decimal? transactionID = null, DateTime? minDate = null)
        {

            string queryString = "Transactions/CardTransactions?perPage=10&ItemsDetails=true";

            if (transactionID != null)
                queryString += "&transactionID=" + transactionID.Value.ToString();

            if (minDate != null)
                queryString += "&startDate=" + minDate.Value.ToString("yyyy-MM-dd");

            try
            {
                var res = http.getRestResponse(queryString)
                 .Deserialize<TransactionsResponse>();

                if (res == null)
                    return new List<LoyaltyTransaction>();

                return res.Items.OrderByDescending(t => t.DATAHORA).ToList();
            }
            catch
            {
                return new List<LoyaltyTransaction>();
            }
        }

        /// <summary>
        /// A null reply gives an empty list, while a failure gives null.
        /// </summary>
        public List<PromotionVoucher> GetPromotionVouchers()
        {
            try
            {
                var res = http.getRestResponse($"Vouchers/PromotionVoucherClientList")
                    .Deserialize<List<PromotionVoucher>>();

                if (res == null)
                    return new List<PromotionVoucher>();

                return res;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same contract as GetPromotionVouchers: empty list for no data, null for a failure.
        /// </summary>
        public List<ClientVoucher> GetVoucherClientList()
        {
            try
            {
                var res = http.getRestResponse($"Vouchers/VoucherClientList")
                    .Deserialize<List<ClientVoucher>>();

                if (res == null)
                    return new List<ClientVoucher>();

                return res;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// iTop goes in as Top, 10 by default; empty list for no data, null on failure.
        /// </summary>
        public List<ClientVoucher> GetVoucherClientListRedeemed(int iTop = 10)
        {
            try
            {
                var res = http.getRestResponse($"Vouchers/VoucherClientListRedeemed?Top={iTop}")
                    .Deserialize<List<ClientVoucher>>();

                if (res == null)
                    return new List<ClientVoucher>();

                return res;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// inactivo is sent only when inactive is false, and then as inactivo=False, the bool's
        /// default text; with the default true it is omitted. On success the voucher cache is
        /// cleared.
        /// </summary>
        public ActiveVoucherResult CreateForExternalVoucher(string externalVoucherCode, bool inactive = true)
        {
            try
            {
                var userClient = Manager.GetUserProfile();

                string url = $"Vouchers/CreateForExternalVoucher?externalVoucherCode={externalVoucherCode}";
                if (!inactive)
                    url += $"&inactivo={inactive}";
                http.postRestResponse(url, null, false);

                _vouchersObject = null;
            }
            catch (HTTPException httpexception)
            {
                // The error body is expected to be JSON with an ErrorCode that maps onto
                // ActiveVoucherResult (1 means an invalid number, 2 a code already used, 3 the
                // limit exceeded).
                try
                {
                    // If the body is not JSON, or the ErrorCode is missing or is not an integer,
                    // the method falls back to Error.
                    var errorObj = JObject.Parse(httpexception.MessageException);
                    // An ErrorCode of 0 maps to Ok, and one outside 0 to 4, for example 7, is cast
                    // to an enum value with no name and returned as it is.
                    return (ActiveVoucherResult)(int)errorObj["ErrorCode"];
                }
                catch
                {
                    return ActiveVoucherResult.Error;
                }
            }
            catch (Exception)
            {
                return ActiveVoucherResult.Error;
            }

            return ActiveVoucherResult.Ok;
        }

        /// <summary>
        /// True when the post does not throw; the voucher cache is cleared so the next read
        /// refetches.
        /// </summary>
        public bool ActivePromotionVoucher(long codVoucher)
        {
            try
            {
                var userClient = Manager.GetUserProfile();

                http.postRestResponse($"Vouchers/ActivePromotionVoucher?codVale={codVoucher.ToString()}", null, false);

                _vouchersObject = null;
            }
            catch
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// A null reply gives an empty list, while a failure gives null.
        /// </summary>
        public List<ExternalCard> GetExternalCards()
        {
            try
            {
                var res = http.getRestResponse($"card/ExternalCardList")
                    .Deserialize<List<ExternalCard>>();

                if (res == null)
                    return new List<ExternalCard>();

                return res;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// The card number goes in unencoded; true means the post did not throw.
        /// </summary>
        public bool LinkExternalCard(string externalCard)
        {
            try
            {
                var userClient = Manager.GetUserProfile();

                http.postRestResponse($"card/LinkExternalCard?externalCard={externalCard}", null, false);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Null when the request fails or returns null; otherwise the body deserialized as a bool.
        /// </summary>
        public bool? GetMBWay()
        {
            try
            {
                var mbway = http.getRestResponse("Card/GetCardMBway");
                return mbway != null ? Utils.Deserialize<bool>(mbway) : (bool?)null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a lowercase true or false literal, for example MbWay=true.
        /// </summary>
        public bool SetMBWay(bool status)
        {
            try
            {
                http.postRestResponse($"Card/SetCardMBway?MbWay={(status ? "true" : "false")}", null, false);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only posts the request; the saved card, headers and caches are not cleared here.
        /// </summary>
        public bool ForgetClient()
        {
            try
            {
                http.postRestResponse($"Card/ForgetCard", null, false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// An empty reply or a failure both give a new, empty TransactionsResume.
        /// </summary>
        public TransactionsResume GetTransactionsTopDays(int TopDays = 10)
        {
            try
            {
                var res = http.getRestResponse($"Transactions/CardTransactionsTopDays?TopDays={TopDays.ToString()}")
                    .Deserialize<TransactionsResume>();

                if (res == null)
                    return new TransactionsResume();

                return res;
            }
            catch
            {
                return new TransactionsResume();
            }
        }

        /// <summary>
        /// Without forceRefresh, a cached object younger than 30 seconds is returned. Even with
        /// forceRefresh, one younger than 2 seconds is returned: cached at t=0s, a forced call at
        /// t=1s reuses it and one at t=5s refetches. An empty reply returns null and keeps the old
        /// cache.
        /// </summary>
        public VouchersObject GetClientVouchersObject(bool forceRefresh)
        {
            try
            {
                if (_vouchersObject != null)
                    if (_vouchersObject.CacheTime.AddSeconds(30) > DateTime.Now && !forceRefresh)
                        return _vouchersObject;

                if (_vouchersObject != null)
                    if (_vouchersObject.CacheTime.AddSeconds(2) > DateTime.Now)
                        return _vouchersObject;


                var res = http.getRestResponse($"Vouchers/VoucherClientListVitaminas")
                    .Deserialize<VouchersObject>();

                if (res == null)
                    return null;

                _vouchersObject = res;
                _vouchersObject.CacheTime = DateTime.Now;

                return res;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// When GetClientVouchersObject returns null, reading the property throws and the catch
        /// returns null.
        /// </summary>
        public VoucherUnderConstruction VoucherUnderConstruction(bool forceRefresh = false)
        {
            try
            {
                return GetClientVouchersObject(forceRefresh).VoucherUnderConstruction;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same as VoucherUnderConstruction: null when the voucher object could not be loaded.
        /// </summary>
        public List<ClientVoucher> GetClientVouchers(bool forceRefresh = false)
        {
            try
            {
                return GetClientVouchersObject(forceRefresh).Vouchers;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// True when the post does not throw; clearing _vouchersObject makes the next read refetch,
        /// even within 30 seconds.
        /// </summary>
        public bool ActiveVoucher(long codVoucher)
        {
            try
            {
                var userClient = Manager.GetUserProfile();

                http.postRestResponse($"Vouchers/ActiveVoucher?codVale={codVoucher.ToString()}", null, false);

                _vouchersObject = null;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null reply gives an empty list, while a failure gives null.
        /// </summary>
        public List<LoyaltyChallenge> GetClientChallenges()
        {
            try
            {
                var resp = http.getRestResponse($"Challenges/ChallengesV2")
                    .Deserialize<List<LoyaltyChallenge>>();

                if (resp == null)
                    return new List<LoyaltyChallenge>();

                return resp;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the trophy ids as a JSON array; same empty-list and null contract as
        /// GetClientChallenges.
        /// </summary>
        public List<LoyaltyChallenge> GetClientChallengesByTrophies(List<long> listTrophies)
        {
            try
            {
                HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(listTrophies), Encoding.UTF8, "application/json");

                var resp = http.postRestResponse($"Challenges/GetChallengeByTrophieId", httpContent, false)
                    .Deserialize<List<LoyaltyChallenge>>();


                if (resp == null)
                    return new List<LoyaltyChallenge>();

                return resp;
            }
            catch
            {
                return null;
            }
        }
        public class RegisterUserResponse
        {
            public KeyValuePair<string, object>[] Values { get; set; }
        }


        /// <summary>
        /// True only when the reply's StatusCode is 0; a null reply throws and gives false.
        /// qrCodeId goes in unencoded.
        /// </summary>
        public bool RegisterTransactionQRCode(string qrCodeId)
        {
            try
            {
                return http.postRestResponse($"Transactions?id={qrCodeId}", null, false)
                    .Deserialize<RegisterTransactionResponse>().StatusCode == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Never returns null: a missing reply and a failure both give an empty list.
        /// </summary>
        public List<PrizeResponse> GetAvailablePrizes()
        {
            try
            {
                var list = http.getRestResponse($"Prizes/ListAll")
                    .Deserialize<List<PrizeResponse>>();

                if (list == null)
                    return new List<PrizeResponse>();

                return list;
            }
            catch
            {
                return new List<PrizeResponse>();
            }
        }

        /// <summary>
        /// Keeps only prizes with an ExternalReference. Those not sold off come first and sold-off
        /// ones after, each group ordered by Date_Start. For example, A (sold off, start 1), B
        /// (available, start 3), C (available, start 2) and D (no reference) give C, B, A.
        /// </summary>
        public List<PrizeResponse> GetReferenceAvailablePrizes()
        {
            var list = GetAvailablePrizes();

            if (list != null && list.Any())
            {
                var available = list.Where(x => !string.IsNullOrEmpty(x.ExternalReference) && x.isSoldOff)?.OrderBy(x => x.Date_Start)?.ToList();

                list = list.Where(x => !string.IsNullOrEmpty(x.ExternalReference) && !x.isSoldOff)?.OrderBy(x => x.Date_Start)?.ToList();
                list.AddRange(available);

                return list;
            }
            return new List<PrizeResponse>();
        }

        /// <summary>
        /// Builds the order from Manager.LoyaltyPrizesSelect, keys converted with Convert.ToInt32
        /// as prize codes and values as quantities, skipping quantities of zero or less. For
        /// example, entries 12→2 and 15→0 send one line, prize 12 with quantity 2. It returns false
        /// when nothing is selected. Null name and address fields are sent as empty strings.
        /// </summary>
        public bool RedeemPrizes(string nome, string morada, string codPostal, string localidade, string codLoja = null)
        {
            try
            {
                if (Manager?.LoyaltyPrizesSelect?.Any() != true)
                    return false;

                var prizes = new PrizesModel()
                {
                    Prizes = new List<PrizeModel>(),
                    Nome = nome ?? "",
                    Morada = morada ?? "",
                    CodPostal = codPostal ?? "",
                    Localidade = localidade ?? "",
                    CodLoja = codLoja
                };

                foreach (var p in Manager.LoyaltyPrizesSelect)
                {
                    // When every selected quantity is zero or less, the order is still posted with
                    // an empty Prizes list.
                    if (p.Value > 0)
                    {
                        prizes.Prizes.Add(new PrizeModel
                        {
                            CodPremio = Convert.ToInt32(p.Key),
                            Quantidade = p.Value,
                        });
                    }
                }

                HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(prizes), Encoding.UTF8, "application/json");

                http.postRestResponse("Prizes/RedeemPrizes", httpContent, false);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

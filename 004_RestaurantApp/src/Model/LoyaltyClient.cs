/*
 * Holds a loyalty card holder's profile, consent flags and social handles as settable properties
 * with no logic of their own, so each field stays null or false until something sets it.
 */
using System;

namespace RestaurantApp.Model.Loyalty
{
    /// <summary>
    /// The loyalty card holder: profile, consents and, on registration, the password.
    /// </summary>
    public class LoyaltyClient
    {
        public string CodCartao { get; set; }
        public string AccessToken { get; set; }
        public string Contribuinte { get; set; }
        /// <summary>
        /// Nullable, so an unknown birth date stays null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? Dn { get; set; }
        public string Email { get; set; }
        public string Nome { get; set; }
        public string Sexo { get; set; }
        public string Telemovel { get; set; }
        public string INDICATIVO_PAIS { get; set; }
        public string CP { get; set; }
        public string Localidade { get; set; }
        public string Rua { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// The consent flags are plain bool, unlike the bool? ones in LoyaltyClientInfo, so an
        /// unanswered consent reads here as false and cannot be told apart from a refusal.
        /// </summary>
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
        public bool APLICAR_RGPD { get; set; }
        public bool LinkEmailAccount { get; set; }
        public string Facebook { get; set; }
        public string Instagram { get; set; }
        public string Twitter { get; set; }
        /// <summary>
        /// Null until a value is set.
        /// </summary>
        public DateTime? DateImported { get; set; }
    }
}

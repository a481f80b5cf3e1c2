using System;

namespace RestaurantApp
{
    /// <summary>
    /// One purchase on the loyalty card: when, where, the purchase amount and the amount paid.
    /// </summary>
    public class LoyaltyTransaction
    {
        public DateTime DATAHORA { get; set; }
        public string LOJA { get; set; }
        public decimal Valor_compra { get; set; }
        public decimal Valor_pago { get; set; }
    }
}

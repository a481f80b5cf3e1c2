using System;
using System.Collections.Generic;

namespace RestaurantApp
{
    /// <summary>
    /// One purchase on the loyalty card: when, where, the purchase amount and the amount paid; its
    /// item lines when they were asked for.
    /// </summary>
    public class LoyaltyTransaction
    {
        public DateTime DATAHORA { get; set; }
        public string LOJA { get; set; }
        public decimal Valor_compra { get; set; }
        public decimal Valor_pago { get; set; }
        public List<LoyaltyTransactionItem> LINHAS { get; set; }
    }

    /// <summary>
    /// One item line of a purchase.
    /// </summary>
    public class LoyaltyTransactionItem
    {
        public string DESCRICAO { get; set; }
        public decimal QUANTIDADE { get; set; }
        public decimal VALOR { get; set; }
    }
}

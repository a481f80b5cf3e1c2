using System;

namespace RestaurantApp
{
    /// <summary>
    /// A voucher on the loyalty card, as listed by the loyalty API. COD_TIPOVALE 1 is a money
    /// voucher; any other type is a percentage.
    /// </summary>
    public class ClientVoucher
    {
        public long COD_VALE { get; set; }
        public decimal VALOR { get; set; }
        public int COD_TIPOVALE { get; set; }
        public DateTime DATA { get; set; }
        public DateTime DATA_VALIDADE { get; set; }
        public DateTime? DATA_RESGATE { get; set; }
    }

    /// <summary>
    /// A promotion voucher the card can activate; passed through to the app as listed.
    /// </summary>
    public class PromotionVoucher
    {
        public long COD_VALE { get; set; }
        public int COD_TIPOVALE { get; set; }
        public decimal VALOR { get; set; }
        public string DESCRICAO { get; set; }
        public DateTime DATA { get; set; }
        public DateTime DATA_VALIDADE { get; set; }
    }
}

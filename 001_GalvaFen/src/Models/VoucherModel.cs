/*
 * View model whose display values are fixed: Value is zero in pt-PT currency and all three dates
 * are today's date. The wrapped source is never read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

using Xamarin.Forms;

using RestaurantApp;
using GalvaFen.Core;

namespace GalvaFen.Models
{
    public class VoucherModel
    {
        object Source { get; }
        public string Value => new decimal(0.00).ToString("C", new CultureInfo("pt-PT"));
        public string CreationDate => DateTime.Now.ToString("dd/MM/yyyy");
        public string ExpirationDate => DateTime.Now.ToString("dd/MM/yyyy");
        public string UtilizationDate => DateTime.Now.ToString("dd/MM/yyyy");

        public static async Task<IEnumerable<VoucherModel>> GetVoucherModelsAsync()
        {
            IEnumerable<VoucherModel> vouchers = null;
            try
            {
                await Task.Yield();
            }
            catch (Exception exp)
            {
                ExceptionsHandler.HandleException(exp);
            }
            // vouchers is never assigned, so this returns null after yielding and callers must
            // handle null.
            return vouchers;
        }

        public VoucherModel(object source)
        {
            Source = source;
        }
    }
}

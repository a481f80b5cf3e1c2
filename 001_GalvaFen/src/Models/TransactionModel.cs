/*
 * View model formatting loyalty transactions for display, with placeholders when the source is
 * missing. GetTransactionModelsAsync wraps the transactions returned by the shared Manager's
 * LoyaltyManager.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using RestaurantApp;
using GalvaFen.Core;

namespace GalvaFen.Models
{
    public class TransactionModel
    {
        LoyaltyTransaction Source { get; }
        public string Date => Source?.DATAHORA.ToString("dd/MM/yyyy")??"--/--/----";
        public string Location => Source?.LOJA;
        /// <summary>
        /// Formats as pt-PT currency. With no source, zero is formatted and every '0' is replaced
        /// by '-', so the digits show as dashes.
        /// </summary>
        public string Value => Source?.Valor_compra.ToString("C", new CultureInfo("pt-PT")) ?? ((decimal)0.00).ToString("C", new CultureInfo("pt-PT")).Replace("0","-");

        public static async Task<IEnumerable<TransactionModel>> GetTransactionModelsAsync()
        {
            IEnumerable<TransactionModel> items = null;
            try
            {
                await Task.Yield();

                // This call is synchronous; on failure the error is reported and null is returned.
                var resume = ApplicationManager.Instance.LoyaltyManager.GetTransactionsTopDays(10);
                items = resume.Transactions.Select(query => new TransactionModel(query));
            }
            catch (Exception exp)
            {
                ExceptionsHandler.HandleException(exp);
            }
            return items;
        }

        public TransactionModel(LoyaltyTransaction source)
        {
            Source = source;
        }
    }
}

using RestaurantApp.Model;
using System;
using System.Threading.Tasks;
using GalvaFen.Core;

namespace GalvaFen.Models
{
    /// <summary>
    /// Read-only view over a legal text, a loyalty content page; Content is HTML.
    /// </summary>
    public class LegalContentModel
    {
        /// <summary>
        /// The loyalty content page id of each legal text.
        /// </summary>
        public enum LegalEnum
        {
            GRPD = 2,
            UsageTerms = 3
        }

        Cms Source { get; }
        public string Content => Source?.Content;

        public LegalContentModel(Cms source)
        {
            Source = source;
        }

        public static async Task<LegalContentModel> GetLegalContentModelAsync(LegalEnum legal)
        {
            LegalContentModel item = null;
            try
            {
                await Task.Yield();

                var page = ApplicationManager.Instance.LoyaltyManager.GetCMSByID((int)legal);
                item = new LegalContentModel(page);
            }
            catch (Exception exp)
            {
                ExceptionsHandler.HandleException(exp);
            }
            // Returns null when the fetch fails, after reporting the exception.
            return item;
        }
    }
}

using RestaurantApp.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalvaFen.Core;

namespace GalvaFen.Models
{
    /// <summary>
    /// Read-only view over a loyalty content page shown as news; Content is HTML.
    /// </summary>
    public class NewsModel
    {
        /// <summary>
        /// Content pages under this parent are the news.
        /// </summary>
        const int iNewsParentId = 1;

        Cms Source { get; }
        public string ImageUrl => MediaManager.GetCompleteUrl(Source?.Image);
        public string Title => Source?.Title;
        public string Summary => Source?.Summary;
        public string Content => Source?.Content;

        public NewsModel(Cms source)
        {
            Source = source;
        }

        public static async Task<IEnumerable<NewsModel>> GetNewsModelsAsync()
        {
            IEnumerable<NewsModel> items = null;
            try
            {
                await Task.Yield();

                var pages = ApplicationManager.Instance.LoyaltyManager.GetCMS(iNewsParentId);
                items = pages.Select(query => new NewsModel(query));
            }
            catch (Exception exp)
            {
                ExceptionsHandler.HandleException(exp);
            }
            // Returns null when the fetch fails, after reporting the exception.
            return items;
        }
    }
}

using RestaurantApp.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalvaFen.Core;

namespace GalvaFen.Models
{
    /// <summary>
    /// Read-only view over a message sent to the signed-in user.
    /// </summary>
    public class NotificationModel
    {
        InboxMessage Source { get; }
        public string MessageTitle => Source?.Title;
        public string Message => Source?.Message;

        public NotificationModel(InboxMessage source)
        {
            Source = source;
        }

        public static async Task<IEnumerable<NotificationModel>> GetNotificationModelsAsync()
        {
            IEnumerable<NotificationModel> items = null;
            try
            {
                await Task.Yield();

                // Fetched anew on each call, so the list follows the messages the user receives.
                var messages = ApplicationManager.Instance.GetInboxMessages(true);
                items = messages.Select(query => new NotificationModel(query));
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

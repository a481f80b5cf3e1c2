/*
 * Read-only view model over a store record. Each property reads from the wrapped StoreObject
 * through null-conditional access, so a missing piece yields null rather than throwing.
 * GetRestaurantModelsAsync fetches all stores from the shared Manager and wraps them. Location,
 * open status and today's hours are derived anew on each read.
 */
using RestaurantApp.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Essentials;
using GalvaFen.Core;
using GalvaFen.Resources;

namespace GalvaFen.Models
{
    public class RestaurantModel
    {
        /// <summary>
        /// CharacteristicId values matched in StoreCharacteristicsFreeText for the booking and menu
        /// URLs.
        /// </summary>
        const int iUrlBooking = 50;
        const int iUrlMenu = 51;

        StoreObject Source { get; }
        public string ImageUrl => MediaManager.GetCompleteUrl(Source?.SectionContentImages?.FirstOrDefault()?.ImagePath);
        public string Name => Source?.entity?.Name;
        public string Description => Source?.translation?.Description;
        /// <summary>
        /// Takes the first phone whose PhoneTypeID is 1; CellPhoneNumber uses type 2.
        /// </summary>
        public string PhoneNumber => Source?.Phones?.Where(x => x.PhoneTypeID == 1)?.FirstOrDefault()?.PhoneNumber.ToString();
        public string CellPhoneNumber => Source?.Phones?.Where(x => x.PhoneTypeID == 2)?.FirstOrDefault()?.PhoneNumber.ToString();
        public string Address => Source?.address?.Street;
        public string Site => Source?.entity?.Url;
        public string UrlBooking => Source?.StoreCharacteristicsFreeText?.Where(x => x.CharacteristicId == iUrlBooking)?.FirstOrDefault()?.Value;
        public string UrlMenu => Source?.StoreCharacteristicsFreeText?.Where(x => x.CharacteristicId == iUrlMenu)?.FirstOrDefault()?.Value;
        public Location Location => GetLocation();
        /// <summary>
        /// A null isOpen counts as closed.
        /// </summary>
        public string Status => ((Source?.isOpen != true) ? AppResources.StoreClose : AppResources.StoreOpen);
        public string CurrentSchedule => GetCurrentSchedule();
        public int? Position => Source?.store?.Position;
        public string CMSContent { get; set; }
        public long? StoreID => Source?.store?.StoreID;

        public RestaurantModel(StoreObject source)
        {
            Source = source;
        }

        public static async Task<IEnumerable<RestaurantModel>> GetRestaurantModelsAsync()
        {
            IEnumerable<RestaurantModel> items = null;
            try
            {
                // Yielding first makes the remaining work run after control returns to the caller.
                await Task.Yield();

                var stores = await ApplicationManager.Instance.GetAllStores(true);
                // Sorting on the nullable Position places stores without one first. If fetching
                // throws, the error is reported and null is returned instead of a list.
                items = stores.Select(query => new RestaurantModel(query)).OrderBy(x => x.Position);
            }
            catch (Exception exp)
            {
                ExceptionsHandler.HandleException(exp);
            }
            return items;
        }
        
        private Location GetLocation()
        {
            var latitude = Source?.address?.Latitude;
            var longitude = Source?.address?.Longitude;

            // Both coordinates must be present; otherwise no Location is returned.
            if (latitude.HasValue && longitude.HasValue)
            {
                return new Location((double)latitude.Value, (double)longitude.Value);
            }

            return null;
        }

        private string GetCurrentSchedule()
        {
            string scheduleStr = string.Empty;

            // Matches on the integer value of today's DayOfWeek, where Sunday is 0.
            var storeBusinessHours = Source?.StoreBusinessHour?.Where(x => x.DayOfWeek == ((int)DateTime.Now.DayOfWeek));
            if (storeBusinessHours != null && storeBusinessHours.Count() > 0)
            {
                foreach (StoreBusinessHour item in storeBusinessHours)
                {
                    TimeSpan timeOpen = item.GetTimeOpen();
                    TimeSpan timeClose = timeOpen.Add(TimeSpan.FromMinutes(item.WorkingTime));

                    // Example: open 09:30 with WorkingTime 150 gives "09h30" and "12h", since
                    // minutes are appended only when non-zero. "hh" shows just the hours part, so
                    // a close past midnight, such as 20:00 plus 300 minutes, shows "01h".
                    string strTimeOpen = timeOpen.ToString(@"hh\h");
                    string strTimeClose = timeClose.ToString(@"hh\h");

                    if (timeOpen.Minutes > 0)
                    {
                        strTimeOpen += timeOpen.ToString(@"mm");
                    }

                    if (timeClose.Minutes > 0)
                    {
                        strTimeClose += timeClose.ToString(@"mm");
                    }

                    // Several periods on one day are joined with " - "; a day with none yields an
                    // empty string.
                    scheduleStr += (string.IsNullOrEmpty(scheduleStr) ? "" : " - "); 
                    scheduleStr += strTimeOpen + " " + AppResources.LabelTo + " " + strTimeClose;
                }
            }

            return scheduleStr;
        }
    }
}

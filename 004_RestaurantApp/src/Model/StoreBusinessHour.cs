/*
 * Models one opening window of a store on one weekday, and turns a store's windows into display
 * text or an open-now answer. A window starts at TimeOpen, which is text, and lasts WorkingTime
 * minutes, so it can run past midnight into the next weekday. getString sorts the windows and
 * merges consecutive days that have equal hours into ranges. isOpen checks a moment against every
 * window, including the spill-over from the day before. GetNextOpenBusinessHour builds on isOpen
 * to find the current or the next window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp.Model
{
    public class StoreBusinessHour : GenericObject
    {
        public long Id { get; set; }
        public long StoreID { get; set; }
        /// <summary>
        /// 0 - Sunday
        /// 1 - Monday
        /// 2 - Tuesday
        /// 3 - Wednesday
        /// 4 - Thursday
        /// 5 - Friday
        /// 6 - Saturday
        /// </summary>
        public int DayOfWeek { get; set; }
        /// <summary>
        /// Expected as hours:minutes:seconds text, because GetTimeOpen reads exactly three
        /// colon-separated parts.
        /// </summary>
        public string TimeOpen { get; set; }
        /// <summary>
        /// Length of the window in minutes, added to the opening time to get the closing time.
        /// </summary>
        public short WorkingTime { get; set; }

        /// <summary>
        /// Parses TimeOpen into a TimeSpan. A null value, fewer than three parts or a non-numeric
        /// part all give TimeSpan.Zero, so callers treat such a window as opening at 00:00.
        /// </summary>
        public TimeSpan GetTimeOpen()
        {
            try
            {
                var split = TimeOpen.Split(':');
                return new TimeSpan(int.Parse(split[0]), int.Parse(split[1]), int.Parse(split[2]));
            }
            catch (Exception)
            {
                return default(TimeSpan);
            }
        }

        public string GetString()
        {
            var timeOpen = GetTimeOpen();
            // The closing time can pass 24 hours: 22:00 plus 240 minutes is 1.02:00, which the hh
            // format prints as 02:00.
            var timeFinish = timeOpen.Add(new TimeSpan(0, this.WorkingTime, 0));
            return timeOpen.ToString(@"hh\:mm") + "-" + timeFinish.ToString(@"hh\:mm");
        }

        /// <summary>
        /// Builds one display line per run of consecutive weekdays that share the same TimeOpen and
        /// WorkingTime, for example "Mon a Fri : 09:00 - 19:00", with weekday names from getDayof.
        /// Returns an empty list for null or empty input, and null if anything throws.
        /// </summary>
        public static List<string> getString(List<StoreBusinessHour> list, string language)
        {
            StoreBusinessHour runStart = null;
            TimeSpan timeFinish;
            var dayRangeFormat = "{0} a {1} : {2} - {3}";
            var singleDayFormat = "{0} : {1} - {2}";
            string day;
            var result = new List<string>();
            // Index in the sorted list where the current run began; runStart holds that same
            // element.
            var currentIndex = 0;
            if (list == null || list.Count == 0)
            {
                return result;
            }
            try
            {
                // Sorting puts consecutive days next to each other. The parameter is reassigned to
                // a sorted copy, so the caller's list keeps its order.
                list = list.OrderBy(x => x.DayOfWeek).ToList();
                for (int i = 0; i < list.Count; i++)
                {
                    if (runStart == null)
                    {
                        runStart = list[i];
                        // The first element only opens a run, so nothing is emitted yet.
                        continue;
                    }
                    // A change in hours, or a closed day in between, closes the run that began at
                    // currentIndex and ended at i - 1.
                    if (runStart.TimeOpen != list[i].TimeOpen || runStart.WorkingTime != list[i].WorkingTime || list[i].DayOfWeek > list[i - 1].DayOfWeek + 1)
                    {
                        // A run of one day prints as a single day; a longer run prints as a
                        // first-to-last range.
                        timeFinish = new TimeSpan(0, runStart.WorkingTime, 0);
                        if (currentIndex == i - 1)
                        {
                            result.Add(string.Format(singleDayFormat, getDayof(runStart.DayOfWeek, language), runStart.GetTimeOpen().ToString(@"hh\:mm"), runStart.GetTimeOpen().Add(timeFinish).ToString(@"hh\:mm")));
                        }
                        else
                        {
                            // list[i - 1] has the same hours as runStart here, because any
                            // difference would have closed the run earlier.
                            result.Add(string.Format(dayRangeFormat, getDayof(list[currentIndex].DayOfWeek, language), getDayof(list[i - 1].DayOfWeek, language), list[i - 1].GetTimeOpen().ToString(@"hh\:mm"), list[i - 1].GetTimeOpen().Add(timeFinish).ToString(@"hh\:mm")));
                        }
                        runStart = list[i];
                        currentIndex = i;
                    }
                }
                // The last run is never closed inside the loop, so it is emitted here.
                timeFinish = new TimeSpan(0, runStart.WorkingTime, 0);
                // Trace: Mon to Fri at 09:00 for 600 minutes plus Sat at 10:00 emits the Mon–Fri
                // range at i = 5. Then currentIndex = 5 = Count - 1, so Sat is printed as a single
                // day.
                if ((currentIndex == 0 && list.Count == 1) || currentIndex == list.Count - 1)
                {
                    day = getDayof(runStart.DayOfWeek, language);

                    result.Add(string.Format(singleDayFormat, day, runStart.GetTimeOpen().ToString(@"hh\:mm"), runStart.GetTimeOpen().Add(timeFinish).ToString(@"hh\:mm")));
                }
                else
                {
                    result.Add(string.Format(dayRangeFormat, getDayof(list[currentIndex].DayOfWeek, language), getDayof(list[list.Count - 1].DayOfWeek, language), runStart.GetTimeOpen().ToString(@"hh\:mm"), runStart.GetTimeOpen().Add(timeFinish).ToString(@"hh\:mm")));
                }
            }
            catch (Exception)
            {
                // Null, unlike the empty list above, signals that formatting failed.
                return null;
            }
            return result;
        }

        /// <summary>
        /// Checks the current local time; a null list counts as closed.
        /// </summary>
        public static bool isOpen(List<StoreBusinessHour> businessHours)
        {
            if (businessHours == null)
            {
                return false;
            }
            return isOpen(businessHours, DateTime.Now) != null;
        }

        /// <summary>
        /// Returns the first window in list order that contains the given moment, or null. The list
        /// must not be null; the one-argument overload checks that first.
        /// </summary>
        public static StoreBusinessHour isOpen(List<StoreBusinessHour> businessHours, DateTime date)
        {
            var timeOfDay = date.TimeOfDay;
            int dayOfWeek = (int)date.DayOfWeek;
            foreach (var businessHour in businessHours)
            {
                // Same-day match with both ends inclusive: a window opening at 09:00 for 60
                // minutes contains both 09:00 and 10:00.
                if (timeOfDay >= businessHour.GetTimeOpen() && timeOfDay <= businessHour.GetTimeOpen().Add(new TimeSpan(0, businessHour.WorkingTime, 0)) && dayOfWeek == businessHour.DayOfWeek)
                {
                    return businessHour;
                }
                // Covers a window that runs past midnight from the previous day. For example,
                // Friday 22:00 for 240 minutes ends at 26:00, so Saturday 01:00 matches because
                // 01:00 + 24h = 25:00 <= 26:00. Saturday (6) wraps to Sunday (0).
                if (timeOfDay > new TimeSpan(0, 0, 0) && timeOfDay.Add(new TimeSpan(24, 0, 0)) <= businessHour.GetTimeOpen().Add(new TimeSpan(0, businessHour.WorkingTime, 0)) && dayOfWeek == (businessHour.DayOfWeek + 1) % 7)
                {
                    return businessHour;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the window open now. Failing that, it returns the first later window today by
        /// opening time. Failing that, it returns the earliest window on the nearest following day
        /// that has one. Returns null for a null or empty list.
        /// </summary>
        public static StoreBusinessHour GetNextOpenBusinessHour(List<StoreBusinessHour> businessHours)
        {
            // One reading of the clock serves every check below, so the open test and the day
            // search agree.
            var dayOfNow = DateTime.Now;
            int dayOfWeek = (int)dayOfNow.DayOfWeek;
            var timeOfDay = dayOfNow.TimeOfDay;
            if (businessHours == null)
            {
                return null;
            }
            var businessHour = isOpen(businessHours, dayOfNow);
            if (businessHour != null)
            {
                return businessHour;
            }
            // Sorted by day, then by opening time, so the scan of today and FirstOrDefault below
            // both pick the earliest window.
            var queryOrdered = businessHours.OrderBy(q => q.DayOfWeek).ThenBy(q => q.GetTimeOpen()).ToList();
            var allMatchingDaysArray = queryOrdered.Where(query => query.DayOfWeek == dayOfWeek).ToList();

            foreach (var item in allMatchingDaysArray)
            {
                var currentBusinessHourStart = item.GetTimeOpen();

                if (timeOfDay < currentBusinessHourStart)
                {
                    return item;
                }
            }

            int nextDay = dayOfWeek == 6 ? 0 : dayOfWeek + 1;
            // Seven steps reach today last: from Wednesday (3) the days tried are 4, 5, 6, 0, 1,
            // 2, 3. A store open only on Wednesdays, whose windows today have passed, therefore
            // gets its earliest Wednesday window.
            for (int i = 0; i < 7; i++)
            {
                int currentDay = (nextDay + i) % 7;

                businessHour = queryOrdered.Where(query => query.DayOfWeek == currentDay).FirstOrDefault();
                if (businessHour != null)
                {
                    return businessHour;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns an abbreviated weekday name in the current culture by formatting a fixed
        /// calendar date whose day of month is day + 1. Days above 7 give null.
        /// </summary>
        private static string getDayof(int day, string language)
        {
            if (day > 7)
            {
                return null;
            }
            var weekStart = new DateTime(2016, 5, day + 1);

            return weekStart.ToString("ddd");

        }
    }
}

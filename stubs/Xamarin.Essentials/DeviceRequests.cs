// Stand-in for the part of Xamarin.Essentials that hands a request to the phone's system (open a
// link, dial, share, show a map): with no phone here, each request is kept in order and printed.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class DeviceRequests
    {
        static readonly List<string> made = new List<string>();

        /// <summary>
        /// The requests made so far, oldest first, e.g. "PhoneDialer.Open 210000000".
        /// </summary>
        public static IReadOnlyList<string> Made
        {
            get { lock (made) return made.ToArray(); }
        }

        public static void Clear()
        {
            lock (made) made.Clear();
        }

        internal static void Record(string request)
        {
            lock (made) made.Add(request);
            Console.WriteLine(request);
        }
    }
}

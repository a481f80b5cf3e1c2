// Stand-in for Xamarin.Essentials.PhoneDialer: the number is handed to the system dialer, which
// here records it.
using System;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            DeviceRequests.Record("PhoneDialer.Open " + number);
        }
    }
}

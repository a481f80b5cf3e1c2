/*
 * Small holders for contact channels, an email and a cellphone, and for a PIN reply with a blocked
 * flag.
 */
namespace RestaurantApp
{
    public class ZalrenoChannels
    {
        public string email { get; set; }

        public string cellphone { get; set; }
 
    }

    public class PinResponse
    {
        public bool Response { get; set; }

        public bool Blocked { get; set; }
    }
    }

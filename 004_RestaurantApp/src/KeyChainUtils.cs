using KeyChain.Net;
using System.Collections.Generic;

namespace RestaurantApp
{
    /// <summary>
    /// The app's key store. Keys live in memory until Migrate hands over the platform key chain;
    /// from then on they are read and written there.
    /// </summary>
    public static class KeyChainUtils
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, string> memory = new Dictionary<string, string>();
        private static IKeyChainHelper helper;

        /// <summary>
        /// Keys written before the key chain was known are moved into it.
        /// </summary>
        public static void Migrate(IKeyChainHelper keyChainHelper)
        {
            lock (sync)
            {
                helper = keyChainHelper;
                foreach (var key in memory)
                    helper.SetKey(key.Key, key.Value);
                memory.Clear();
            }
        }

        /// <summary>
        /// The stored value, or null when the key is absent.
        /// </summary>
        public static string GetKey(string key)
        {
            lock (sync)
            {
                if (helper != null)
                    return helper.GetKey(key);
                string value;
                return memory.TryGetValue(key, out value) ? value : null;
            }
        }

        public static bool SetKey(string key, string value)
        {
            lock (sync)
            {
                if (helper != null)
                    return helper.SetKey(key, value);
                memory[key] = value;
                return true;
            }
        }

        public static bool DeleteKey(string key)
        {
            lock (sync)
            {
                if (helper != null)
                    return helper.DeleteKey(key);
                return memory.Remove(key);
            }
        }
    }
}

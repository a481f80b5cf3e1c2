// Stand-in for KeyChain.Net's IKeyChainHelper: the platform key store that RestaurantApp.KeyChainUtils
// reads and writes. Each platform head hands in its own implementation.
namespace KeyChain.Net
{
    public interface IKeyChainHelper
    {
        /// <summary>The stored value, or null when the key is absent.</summary>
        string GetKey(string key);

        bool SetKey(string key, string value);

        bool DeleteKey(string key);
    }
}

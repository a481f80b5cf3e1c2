// Stands in for KeyChain.Net.XamarinAndroid's KeyChainHelper: the app's key store, kept as one file
// in the Context's files folder (ANDROID_FILES_DIR), so the keys outlive the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.Content;
using KeyChain.Net;

namespace KeyChain.Net.XamarinAndroid
{
    public class KeyChainHelper : IKeyChainHelper
    {
        const string FileName = "keychain.json";

        static readonly object sync = new object();

        readonly Func<Context> context;

        /// <summary>
        /// The password protects the key store on a phone; this file is not protected.
        /// </summary>
        public KeyChainHelper(Func<Context> context, string keyStoreFileProtectionPassword)
        {
            this.context = context;
        }

        public string GetKey(string key)
        {
            lock (sync)
                return Read().TryGetValue(key, out var value) ? value : null;
        }

        public bool SetKey(string key, string value)
        {
            lock (sync)
            {
                var keys = Read();
                keys[key] = value;
                return Write(keys);
            }
        }

        public bool DeleteKey(string key)
        {
            lock (sync)
            {
                var keys = Read();
                return keys.Remove(key) && Write(keys);
            }
        }

        string FilePath => Path.Combine(context().FilesPath, FileName);

        Dictionary<string, string> Read() =>
            File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();

        bool Write(Dictionary<string, string> keys)
        {
            try
            {
                File.WriteAllText(FilePath, JsonSerializer.Serialize(keys));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}

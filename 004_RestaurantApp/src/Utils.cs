/*
 * Shared helpers: JSON serialization with both DataContractJsonSerializer and Newtonsoft, a
 * blocking image download, a string compressor and its inverse, two ways of masking a
 * nine-character card code, and an exception message flattener. Zip and UnZip share one format,
 * base64 text of a four-byte original length followed by gzip data, so UnZip reads what Zip
 * writes. UserException is an exception type that carries only a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization.Json;
using System.IO;
using RestaurantApp.Model;
using System.Net.Http;

namespace RestaurantApp
{
    public class UserException : Exception
    {
        public UserException(string message) : base(message)
        {
        }
    }


    public static class Utils
    {
        /// <summary>
        /// Uses the runtime type rather than T, so the members of a derived object are written; a
        /// null obj throws before anything is serialized. The output is the stream's bytes read as
        /// UTF-8.
        /// </summary>
        public static string Serialize<T>(T obj)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            MemoryStream ms = new MemoryStream();
            serializer.WriteObject(ms, obj);
            return Encoding.UTF8.GetString(ms.ToArray(), 0, (int)ms.Length);
        }

        /// <summary>
        /// Reads JSON with DataContractJsonSerializer from the string's UTF-16 bytes; unlike
        /// Deserialize, failures propagate to the caller.
        /// </summary>
        public static T Deserialize3<T>(string json)
        {
            MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json));
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof (T));
            return (T)serializer.ReadObject(ms);
        }

        /// <summary>
        /// Uses Newtonsoft; null input and any parse or conversion error both give default(T), so a
        /// caller cannot tell bad JSON from missing JSON.
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            try
            {
                if (json == null) return default(T);
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {

                return default (T);
            }
        }

        /// <summary>
        /// Waits on the async download by reading Result, so the calling thread blocks; any
        /// failure, including a malformed url, returns null.
        /// </summary>
        public static byte[] downloadImage(string url)
        {
            byte[] bytes = null;
            try
            {
                using (HttpClient client = new HttpClient())
                    bytes = client.GetByteArrayAsync(new Uri(url)).Result;
            }
            catch(Exception ex)
            {

            }
            return bytes;
        }

        /// <summary>
        /// Trims surrounding double quotes, so a JSON-quoted string taken from a reply can be
        /// passed as is.
        /// </summary>
        public static string UnZip(string value)
        {
            //Transform string into byte[]  
            byte[] byteArray = Convert.FromBase64String(value.Trim(new char[] { '"' }));
            using (var ms = new MemoryStream())
            {
                // The first four bytes give the uncompressed length in BitConverter's byte order;
                // the rest, from offset 4, is the gzip stream.
                int dataLength = BitConverter.ToInt32(byteArray, 0);
                ms.Write(byteArray, 4, byteArray.Length - 4);

                byte[] buffer = new byte[dataLength];

                ms.Position = 0;
                using (var zip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress))
                {
                    int offset = 0;
                    int read;
                    // Read may return fewer bytes than asked, so the loop keeps filling until
                    // dataLength bytes arrive or the stream ends; a short stream leaves zero bytes
                    // at the end of the buffer.
                    while (offset < buffer.Length && (read = zip.Read(buffer, offset, buffer.Length - offset)) > 0)
                    {
                        offset += read;
                    }
                }

                return Encoding.UTF8.GetString(buffer, 0, dataLength);
            }
        }

        public static string Zip(string value)
        {
            //Transform string into byte[]
            byte[] byteArray = Encoding.UTF8.GetBytes(value);

            //Prepare for compress
            var ms = new System.IO.MemoryStream();
            // leaveOpen is true so the MemoryStream outlives the gzip stream, whose disposal
            // writes the final gzip block that must be in ms before it is read back.
            using (var zip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress, true))
            {
                zip.Write(byteArray, 0, byteArray.Length);
            }

            //Reset variable to collect compressed data
            ms.Position = 0;
            byte[] compressedData = new byte[ms.Length];
            ms.Read(compressedData, 0, compressedData.Length);

            // Layout: four length bytes, then the compressed data. The length counts UTF-8 bytes,
            // not string characters, so "é" records 2.
            byte[] gzBuffer = new byte[compressedData.Length + 4];
            System.Buffer.BlockCopy(compressedData, 0, gzBuffer, 4, compressedData.Length);
            System.Buffer.BlockCopy(BitConverter.GetBytes(byteArray.Length), 0, gzBuffer, 0, 4);
            return Convert.ToBase64String(gzBuffer);
        }

        /// <summary>
        /// Only a nine-character code is masked: two series characters followed by seven digits.
        /// Series 99 always uses key 0; any other series draws a random key, so the same code can
        /// mask differently on each call. Any failure, such as an unknown series or a non-digit,
        /// returns the input unchanged.
        /// </summary>
        public static string MaskCardCode(string cardCode, string perfix)
        {
            try
            {
                if (cardCode != null && cardCode.Length == 9)
                {
                    Dictionary<int, int[]> matrizKeys = new Dictionary<int, int[]>();

                    matrizKeys.Add(99, new int[] { 16 });

                    matrizKeys.Add(91, new int[] { 82, 34, 56, 73, 21, 88, 15, 40, 3, 65 });
                    matrizKeys.Add(92, new int[] { 32, 41, 52, 37, 86, 54, 12, 1, 24, 35 });
                    matrizKeys.Add(93, new int[] { 14, 6, 30, 84, 18, 29, 31, 49, 51, 10 });
                    matrizKeys.Add(96, new int[] { 11, 28, 39, 45, 68, 59, 70, 75, 7, 85 });

                    Dictionary<int, int[]> matrizOrder = new Dictionary<int, int[]>();

                    matrizOrder.Add(0, new int[] { 3, 2, 7, 6, 0, 9, 4, 8, 5, 1 });
                    matrizOrder.Add(1, new int[] { 2, 5, 3, 8, 0, 7, 4, 9, 6, 1 });
                    matrizOrder.Add(2, new int[] { 7, 6, 9, 0, 1, 4, 3, 8, 5, 2 });
                    matrizOrder.Add(3, new int[] { 5, 6, 2, 3, 0, 9, 4, 1, 8, 7 });
                    matrizOrder.Add(4, new int[] { 6, 7, 3, 0, 4, 8, 2, 9, 1, 5 });
                    matrizOrder.Add(5, new int[] { 7, 6, 8, 5, 9, 1, 2, 3, 4, 0 });
                    matrizOrder.Add(6, new int[] { 1, 2, 7, 8, 3, 6, 9, 4, 0, 5 });
                    matrizOrder.Add(7, new int[] { 4, 1, 6, 9, 7, 0, 8, 2, 5, 3 });
                    matrizOrder.Add(8, new int[] { 5, 4, 8, 2, 3, 7, 6, 9, 1, 0 });
                    matrizOrder.Add(9, new int[] { 7, 8, 9, 0, 3, 4, 1, 2, 6, 5 });

                    string series = cardCode.Substring(0, 2);
                    string number = cardCode.Substring(2, 7);
                    int key = 0;

                    if (series != "99")
                    {
                        Random rnd = new Random();
                        key = rnd.Next(0, 9);
                    }

                    int[] mKeys;
                    matrizKeys.TryGetValue(int.Parse(series), out mKeys);
                    if (mKeys == null)
                    {
                        return cardCode;
                    }

                    // The result starts with a value from the series table chosen by key, as two
                    // digits (3 gives "03"), followed by one digit for each of the 7 digits.
                    string codeCard = mKeys[key].ToString("00");
                    
                    for (int i = 0; i < number.Length; i++)
                    {
                        string n = number[i].ToString();
                        int[] mOrder;
                        // The same order row, chosen by key, replaces every digit d with that
                        // row's entry at index d.
                        matrizOrder.TryGetValue(key, out mOrder);
                        if (mOrder == null)
                        {
                            return cardCode;
                        }
                        codeCard += mOrder[int.Parse(n)].ToString();
                    }

                    // Only a 9-character result is accepted.
                    return codeCard.Length == 9 ? perfix + codeCard : cardCode;
                }
                else
                {
                    return cardCode;
                }
              
            }
            catch (Exception)
            {
                return cardCode;
            }
        }

        /// <summary>
        /// Applies a fixed permutation to the nine characters using 1-based positions: 123456789
        /// becomes 957218364, then perfix goes in front. Other lengths and null come back
        /// unchanged.
        /// </summary>
        public static string MaskCardCodeSimple(string cardCode, string perfix)
        {
            try
            {
                if (cardCode != null && cardCode.Length == 9)
                {
                    int[] order = { 9,5,7,2,1,8,3,6,4 };

                    string codeCard = "";

                    for (int i = 0; i < order.Length; i++)
                    {
                        codeCard += cardCode[order[i] - 1].ToString();
                    }

                    return codeCard.Length == 9 ? perfix + codeCard : cardCode;
                }
                else
                {
                    return cardCode;
                }
            }
            catch (Exception ex)
            {
                return cardCode;
            }
        }

        /// <summary>
        /// Extension that walks the InnerException chain, one line per level: an outer A wrapping B
        /// gives "&gt;&gt; A", a newline, then "&gt;&gt; B".
        /// </summary>
        public static string GetFullMessage(this Exception exception)
        {
            string message = ">> " + exception.Message;
            exception = exception.InnerException;
            while (exception != null)
            {
                message += "\n>> " + exception.Message;
                exception = exception.InnerException;
            }
            return message;
        }
    }
}

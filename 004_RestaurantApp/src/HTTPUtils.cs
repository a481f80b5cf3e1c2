using Newtonsoft.Json;
using PCLStorage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace RestaurantApp
{
    /// <summary>
    /// Calls one REST server: paths are relative to the base address, every request carries the
    /// headers set with AddHeader and the bearer token set with Reset. A 2xx answer gives its body
    /// (null when empty); any other status throws HTTPException with the body and the status.
    /// </summary>
    public class HTTPUtils
    {
        public enum HTTPMETHOD { GET, POST, PUT, DELETE }

        private static readonly HttpClientHandler handler = new HttpClientHandler();
        private static readonly object logLock = new object();

        // The platform API instance, which UploadPhoto sends through.
        private static HTTPUtils platformApi;

        private readonly string baseAddress;
        private readonly string apiKey;
        private readonly string apiSecret;
        private readonly bool saveDataOffline;
        private readonly bool logHttpErros;
        private readonly string logPath;
        private readonly string offlineDataPath;

        private HttpClient client;
        private Dictionary<string, string> headers = new Dictionary<string, string>();
        private string accessToken;

        public HTTPUtils(string baseAddress)
        {
            this.baseAddress = baseAddress.EndsWith("/") ? baseAddress : baseAddress + "/";
            this.client = new HttpClient(handler, false) { BaseAddress = new Uri(this.baseAddress) };
        }

        public HTTPUtils(string baseAddress, string apiKey, string apiSecret, bool saveDataOffline, bool logHttpErros, string logPath, string offlineDataPath)
            : this(baseAddress)
        {
            this.apiKey = apiKey;
            this.apiSecret = apiSecret;
            this.saveDataOffline = saveDataOffline;
            this.logHttpErros = logHttpErros;
            this.logPath = logPath;
            this.offlineDataPath = offlineDataPath;
            platformApi = this;
        }

        /// <summary>
        /// Sets a header sent with every request, replacing the value it had.
        /// </summary>
        public void AddHeader(string name, string value)
        {
            lock (headers)
                headers[name] = value;
        }

        public void RemoveHeader(string name)
        {
            lock (headers)
                headers.Remove(name);
        }

        /// <summary>
        /// Sets the user's bearer token, or drops it when accessToken is null.
        /// </summary>
        public void Reset(string accessToken)
        {
            this.accessToken = accessToken;
        }

        /// <summary>
        /// Same address, headers and token, with its own timeout.
        /// </summary>
        public HTTPUtils Clone(int timeoutSeconds)
        {
            var clone = (HTTPUtils)MemberwiseClone();
            lock (headers)
                clone.headers = new Dictionary<string, string>(headers);
            clone.client = new HttpClient(handler, false) { BaseAddress = client.BaseAddress, Timeout = TimeSpan.FromSeconds(timeoutSeconds) };
            return clone;
        }

        // The last argument of the synchronous calls is passed as false by every caller; nothing
        // shows what true would change, so it is not used.
        public string getRestResponse(string url)
        {
            return restResponse(HTTPMETHOD.GET, url, null, false);
        }

        public string postRestResponse(string url, HttpContent content, bool flag = false)
        {
            return restResponse(HTTPMETHOD.POST, url, content, flag);
        }

        public string putRestResponse(string url, HttpContent content, bool flag = false)
        {
            return restResponse(HTTPMETHOD.PUT, url, content, flag);
        }

        public string deleteRestResponse(string url, HttpContent content, bool flag = false)
        {
            return restResponse(HTTPMETHOD.DELETE, url, content, flag);
        }

        /// <summary>
        /// Runs the request on the thread pool and waits for it, so a caller on a UI thread does
        /// not block the continuation it waits for.
        /// </summary>
        public string restResponse(HTTPMETHOD method, string url, HttpContent content, bool flag = false)
        {
            return Task.Run(() => restResponseAsync(method, url, content)).GetAwaiter().GetResult();
        }

        public async Task<T> GetRestResponseAsync<T>(string url)
        {
            var body = await restResponseAsync(HTTPMETHOD.GET, url, null).ConfigureAwait(false);
            return body == null ? default(T) : JsonConvert.DeserializeObject<T>(body);
        }

        public async Task<string> restResponseAsync(HTTPMETHOD method, string url, HttpContent content)
        {
            var request = new HttpRequestMessage(new HttpMethod(method.ToString()), url) { Content = content };
            lock (headers)
                foreach (var header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            var token = accessToken;
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw new HTTPException(body, response.StatusCode);
                    return string.IsNullOrEmpty(body) ? null : body;
                }
            }
            catch (Exception ex)
            {
                var http = ex as HTTPException;
                Log(method, url, http != null ? (int)http.Code + " " + http.MessageException : ex.Message);
                throw;
            }
        }

        /// <summary>
        /// The folder that holds HTTP_LOGS: logPath, or the app's local data folder when none was
        /// given.
        /// </summary>
        public IFolder GetRootFolder()
        {
            return new FileSystemFolder(RootPath);
        }

        private string RootPath
        {
            get { return string.IsNullOrEmpty(logPath) ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) : logPath; }
        }

        // With logHttpErros, each failed call adds a line to the day's file in HTTP_LOGS, which
        // Manager.SendLogFiles uploads.
        private void Log(HTTPMETHOD method, string url, string error)
        {
            if (!logHttpErros)
                return;
            try
            {
                var folder = Path.Combine(RootPath, "HTTP_LOGS");
                lock (logLock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        string.Format("{0:O} {1} {2} {3}{4}", DateTime.Now, method, url, error, Environment.NewLine));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uploads the photo for the client through the platform API and gives the stored image's
        /// path.
        /// </summary>
        public static string UploadPhoto(byte[] photo, long clientId)
        {
            using (var content = new MultipartFormDataContent())
            {
                content.Add(new ByteArrayContent(photo), "photo", clientId + ".jpg");
                return Utils.Deserialize<string>(platformApi.postRestResponse("api/client/UploadPhoto?clientID=" + clientId, content, false));
            }
        }
    }
}

// Stand-in for UnityEngine.Networking.UnityWebRequest: the request really goes out, through
// HttpClient on a background task; SendWebRequest's operation is done when the answer is in.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Imitates UnityWebRequest by sending the request for real through one shared HttpClient on a
    /// pool thread. SendWebRequest returns at once, and the operation's done flag is set only after
    /// the status, text, result and error are filled in.
    /// </summary>
    public class UploadHandler
    {
        internal byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Unity's Result also has InProgress and DataProcessingError, and it reads InProgress
        /// until the request ends. Here it reads Success until the background task sets it.
        /// </summary>
        public enum Result { Success, ConnectionError, ProtocolError }

        static readonly HttpClient client = new HttpClient();
        readonly string url, method;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public Result result { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string url) =>
            new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Delete(string url) =>
            new UnityWebRequest(url, "DELETE") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest PostWwwForm(string url, string form)
        {
            var request = new UnityWebRequest(url, "POST")
            {
                uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(form)),
                downloadHandler = new DownloadHandlerBuffer()
            };
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return request;
        }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>Unity frees the native request and its handlers here; the handlers are dropped.</summary>
        public void Dispose()
        {
            uploadHandler = null;
            downloadHandler = null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    var message = new HttpRequestMessage(new HttpMethod(method), url);
                    if (uploadHandler != null) message.Content = new ByteArrayContent(uploadHandler.data);
                    foreach (var h in headers)
                        if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                            message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using HttpResponseMessage response = await client.SendAsync(message);
                    responseCode = (long)response.StatusCode;
                    if (downloadHandler != null) downloadHandler.text = await response.Content.ReadAsStringAsync();
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = e.Message;
                }
                operation.done = true;
            });
            return operation;
        }
    }
}

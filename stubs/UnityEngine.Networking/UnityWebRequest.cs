// Stands in for UnityEngine.Networking (UnityWebRequest, download/upload handlers,
// UnityWebRequestAsyncOperation) over HttpClient, with file:// URLs read from disk, and for
// UnityEngine.Ping. The request runs in the background; the operation's isDone turns true when it ends,
// so it can be yielded in a coroutine or polled from async code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public virtual byte[] data => m_Data;
        public virtual string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private const string kHttpVerbGET = "GET";
        private const string kHttpVerbPOST = "POST";
        private const string kHttpVerbPUT = "PUT";

        private static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        private CancellationTokenSource m_Cancel;
        private volatile bool m_Done;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone => m_Done;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Post(string uri, string postData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData ?? ""))) { contentType = "application/x-www-form-urlencoded" });
            return r;
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
            => new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });

        public static UnityWebRequest Put(string uri, byte[] bodyData)
            => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });

        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));

        /// <summary>
        /// Here a header set after SendWebRequest is stored without complaint, and the worker may
        /// or may not send it. Unity throws InvalidOperationException once the request has been
        /// sent.
        /// </summary>
        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;

        /// <summary>
        /// Calling this again on the same request starts it a second time here, unlike Unity, which
        /// throws InvalidOperationException once a request has been sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            m_Cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            // completion is raised on the main loop when there is one (the engine's SynchronizationContext)
            var loop = SynchronizationContext.Current;
            Task.Run(() => RunAsync(m_Cancel.Token)).ContinueWith(_ =>
            {
                if (loop != null) loop.Post(o => ((AsyncOperation)o).Complete(), op);
                else op.Complete();
            });
            return op;
        }

        private async Task RunAsync(CancellationToken token)
        {
            try
            {
                var u = new Uri(url);
                if (u.IsFile)
                {
                    if (File.Exists(u.LocalPath))
                    {
                        SetData(await File.ReadAllBytesAsync(u.LocalPath, token));
                        responseCode = 200;
                        result = Result.Success;
                    }
                    else
                    {
                        responseCode = 404;
                        Fail(Result.ConnectionError, "Cannot connect to destination host");
                    }
                    return;
                }

                using var msg = new HttpRequestMessage(new HttpMethod(method), u);
                if (uploadHandler?.data != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data);
                    if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in m_Headers)
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        msg.Content ??= new ByteArrayContent(new byte[0]);
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }

                using var resp = await s_Client.SendAsync(msg, token);
                responseCode = (long)resp.StatusCode;
                SetData(await resp.Content.ReadAsByteArrayAsync(token));
                if (responseCode >= 400) Fail(Result.ProtocolError, $"HTTP/1.1 {responseCode} {resp.ReasonPhrase}");
                else result = Result.Success;
            }
            catch (OperationCanceledException)
            {
                Fail(Result.ConnectionError, "Request timeout");
            }
            catch (HttpRequestException e) when (e.StatusCode == null)
            {
                Fail(Result.ConnectionError, "Cannot connect to destination host");
            }
            catch (Exception e)
            {
                Fail(Result.ConnectionError, e.Message);
            }
            finally
            {
                m_Done = true;
            }
        }

        private void SetData(byte[] bytes) { if (downloadHandler != null) downloadHandler.m_Data = bytes; }
        private void Fail(Result r, string message) { result = r; error = message; }

        public void Dispose()
        {
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
            m_Cancel?.Dispose();
        }
    }
}

namespace UnityEngine
{
    public sealed class Ping
    {
        private volatile bool m_Done;

        // The code names a fixed address (PrivacyViewManager: "203.0.113.10"); it is never contacted.
        // The real target is the setting BRARONIA_PING_HOST, else 127.0.0.1.
        public Ping(string address)
        {
            ip = address;
            string target = Environment.GetEnvironmentVariable("BRARONIA_PING_HOST");
            if (string.IsNullOrEmpty(target)) target = "127.0.0.1";
            Task.Run(async () =>
            {
                try
                {
                    using var p = new System.Net.NetworkInformation.Ping();
                    var reply = await p.SendPingAsync(target, 3000);
                    time = reply.Status == System.Net.NetworkInformation.IPStatus.Success ? (int)reply.RoundtripTime : -1;
                }
                catch (Exception) { time = -1; }
                m_Done = true;
            });
        }

        public string ip { get; }
        public int time { get; private set; } = -1;
        public bool isDone => m_Done;
    }
}

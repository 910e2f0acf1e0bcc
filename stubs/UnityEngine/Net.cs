// Stand-in for the Unity engine (UnityEngine.Networking and the legacy WWW): only the types and members the project calls.
// A request runs on a background task, over HttpClient or, for a file:// URL, from the disk; a coroutine
// that yields it waits, frame after frame, until the task has finished.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient Http = new HttpClient();
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        Task _task;

        UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };

        internal string url { get; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        /// <summary>Null unless the request failed.</summary>
        public string error { get; private set; }
        public long responseCode { get; private set; }
        internal bool isDone => _task != null && _task.IsCompleted;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; create a new one.");
            _task = Task.Run(Run);
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task Run()
        {
            byte[] body;
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    body = File.ReadAllBytes(uri.LocalPath);
                }
                else
                {
                    using (var response = await Http.GetAsync(uri, _cancel.Token).ConfigureAwait(false))
                    {
                        responseCode = (long)response.StatusCode;
                        body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (responseCode >= 400) error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                    }
                }
            }
            catch (Exception e)
            {
                Fail(Result.ConnectionError, e);
                return;
            }

            try { downloadHandler?.Receive(body); }
            catch (Exception e)
            {
                Fail(Result.DataProcessingError, e);
                return;
            }
            result = error == null ? Result.Success : Result.ProtocolError;
        }

        void Fail(Result failure, Exception e)
        {
            error = _cancel.IsCancellationRequested ? "Request aborted" : e.GetBaseException().Message;
            result = failure;
        }

        /// <summary>Aborts the request if it is still running.</summary>
        public void Dispose() => _cancel.Cancel();
    }

    /// <summary>What SendWebRequest returns: a coroutine yields it until the request is done.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        internal UnityWebRequest webRequest { get; }
        public override bool isDone => webRequest.isDone;
    }

    public abstract class DownloadHandler
    {
        byte[] _data;

        internal virtual void Receive(byte[] body) => _data = body;

        /// <summary>The received body read as text (UTF-8 unless a byte-order mark says otherwise).</summary>
        public virtual string text
        {
            get
            {
                if (_data == null) return "";
                using (var reader = new StreamReader(new MemoryStream(_data), Encoding.UTF8, true)) return reader.ReadToEnd();
            }
        }

        internal byte[] data => _data;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>Writes the received body to a file instead of keeping it.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string _path;

        public DownloadHandlerFile(string path) { _path = path; }

        internal override void Receive(byte[] body)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(_path));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(_path, body);
        }

        public override string text => throw new NotSupportedException("DownloadHandlerFile writes to disk: read the file instead.");
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    /// <summary>The legacy download object: the request starts when it is created; a coroutine yields it until done.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest _request;

        public WWW(string url)
        {
            _request = UnityWebRequest.Get(url);
            _request.SendWebRequest();
        }

        public string url => _request.url;
        public bool isDone => _request.isDone;

        /// <summary>Null on success; "404 Not Found" style for an HTTP error; the failure's message otherwise.</summary>
        public string error
        {
            get
            {
                if (!isDone) return null;
                switch (_request.result)
                {
                    case UnityWebRequest.Result.Success: return null;
                    case UnityWebRequest.Result.ProtocolError: return _request.error.Substring("HTTP/1.1 ".Length);
                    default: return _request.error;
                }
            }
        }

        public byte[] bytes => isDone ? _request.downloadHandler.data ?? new byte[0] : new byte[0];
        public string text => isDone ? _request.downloadHandler.text : "";

        /// <summary>Loads the downloaded image (PNG or JPEG) into the texture, resizing it.</summary>
        public void LoadImageIntoTexture(Texture2D texture) => texture.LoadImage(bytes);

        public override bool keepWaiting => !isDone;

        public void Dispose() => _request.Dispose();
    }
}

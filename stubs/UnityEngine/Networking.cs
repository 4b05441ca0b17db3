// Stand-in for Unity's UnityWebRequest: real HTTP with HttpClient on a worker thread, so a request
// finishes without frames; an address without a scheme, or file://, reads the local file.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient http = new HttpClient();
        private readonly CancellationTokenSource mCancel = new CancellationTokenSource();
        private long mDownloadedBytes;
        private volatile bool mDone;
        internal Task completion = Task.CompletedTask;

        public string url { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        /// <summary>
        /// Private here, while UnityWebRequest exposes responseCode as a public property.
        /// </summary>
        private long responseCode;

        public string error { get; private set; }

        public Result result { get; private set; } = Result.InProgress;

        public bool isDone => mDone;

        public bool isHttpError => responseCode >= 400;

        public bool isNetworkError => result == Result.ConnectionError;

        public ulong downloadedBytes => (ulong)Interlocked.Read(ref mDownloadedBytes);

        public static UnityWebRequest Get(string url) => new UnityWebRequest { url = url, downloadHandler = new DownloadHandlerBuffer() };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            completion = Task.Run(async () =>
            {
                try
                {
                    await Receive().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    error = mCancel.IsCancellationRequested ? "Request aborted" : e.Message;
                    result = Result.ConnectionError;
                }
                finally
                {
                    downloadHandler?.Close();
                    mDone = true;
                    op.done = true;
                }
            });
            return op;
        }

        private async Task Receive()
        {
            Stream body;
            var uri = new Uri(url, UriKind.RelativeOrAbsolute);
            HttpResponseMessage response = null;
            if (!uri.IsAbsoluteUri || uri.IsFile)
            {
                body = File.OpenRead(uri.IsAbsoluteUri ? uri.LocalPath : url);
                responseCode = 200;
            }
            else
            {
                response = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, mCancel.Token).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                body = await response.Content.ReadAsStreamAsync(mCancel.Token).ConfigureAwait(false);
            }
            using (response)
            using (body)
            {
                var buffer = new byte[16384];
                int n;
                while ((n = await body.ReadAsync(buffer, mCancel.Token).ConfigureAwait(false)) > 0)
                {
                    downloadHandler?.Receive(buffer, n);
                    Interlocked.Add(ref mDownloadedBytes, n);
                }
            }
            result = isHttpError ? Result.ProtocolError : Result.Success;
            // This message carries only the status code. Unity's error text also ends with the
            // reason phrase, for example "HTTP/1.1 404 Not Found".
            if (isHttpError) error = "HTTP/1.1 " + responseCode;
        }

        public void Abort()
        {
            if (mDone) return;
            mCancel.Cancel();
            completion.Wait();
        }

        /// <summary>Aborts a request still running and frees its cancellation source.</summary>
        public void Dispose()
        {
            Abort();
            mCancel.Dispose();
        }

    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public abstract class DownloadHandler
    {
        public virtual byte[] data => null;

        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);

        internal abstract void Receive(byte[] buffer, int count);

        internal virtual void Close() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream mData = new MemoryStream();

        public override byte[] data => mData.ToArray();

        internal override void Receive(byte[] buffer, int count) => mData.Write(buffer, 0, count);
    }

    /// <summary>Writes what arrives to the file at path, appending or from the start.</summary>
    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string mPath;
        private readonly bool mAppend;
        private FileStream mFile;

        public DownloadHandlerFile(string path, bool append)
        {
            mPath = path;
            mAppend = append;
        }

        internal override void Receive(byte[] buffer, int count)
        {
            if (mFile == null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(mPath));
                mFile = new FileStream(mPath, mAppend ? FileMode.Append : FileMode.Create, FileAccess.Write);
            }
            mFile.Write(buffer, 0, count);
        }

        internal override void Close()
        {
            if (mFile == null) Receive(Array.Empty<byte>(), 0);
            mFile?.Dispose();
            mFile = null;
        }
    }
}

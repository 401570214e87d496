// Stand-in for UnityEngine.Networking: file:// (and bare paths) read from disk, http(s):// through one shared HttpClient.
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
        private class Response
        {
            public byte[] data;
            public string error;
            public bool networkError;
        }

        private static readonly HttpClient sClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private Task<Response> mTask;
        private float mSentAt;
        private bool mDone;

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        // The request finishes on the frame after the one that sent it, with its data: that frame waits
        // for the transfer, so a run does not depend on how fast the frames go by.
        public bool isDone
        {
            get
            {
                if (!mDone && mTask != null && Time.time > mSentAt)
                {
                    Response lResponse = mTask.Result;
                    downloadHandler.data = lResponse.data;
                    error = lResponse.error;
                    isNetworkError = lResponse.networkError;
                    isHttpError = lResponse.error != null && !lResponse.networkError;
                    mDone = true;
                }
                return mDone;
            }
        }

        // Unity releases the request's native buffers and its download handler here; the stand-in holds none.
        public void Dispose()
        {
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri, downloadHandler = new DownloadHandler() };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            mSentAt = Time.time;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                mTask = Fetch(url, timeout);
            }
            else if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || !url.Contains("://"))
            {
                mTask = Task.FromResult(ReadFile(url));
            }
            else
            {
                mTask = Task.FromResult(new Response { error = "Unsupported Protocol", networkError = true });
            }
            return new UnityWebRequestAsyncOperation(this);
        }

        // "file:///C:/x" gives "C:/x", "file:///home/x" gives "/home/x"; a backslash stays a plain character.
        private static Response ReadFile(string pUrl)
        {
            string lPath = pUrl;
            if (lPath.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                lPath = lPath.Substring(7);
                if (lPath.Length > 3 && lPath[0] == '/' && lPath[2] == ':' && char.IsLetter(lPath[1]))
                {
                    lPath = lPath.Substring(1);
                }
            }
            try
            {
                return new Response { data = File.ReadAllBytes(lPath) };
            }
            catch (Exception)
            {
                return new Response { error = "Cannot connect to destination host", networkError = true };
            }
        }

        private static async Task<Response> Fetch(string pUrl, int pTimeout)
        {
            // int.MaxValue (DataManager's "wait indefinitely") is beyond what a CancellationTokenSource takes: no timeout.
            using CancellationTokenSource lCancel = pTimeout > 0 && pTimeout < int.MaxValue ? new CancellationTokenSource(TimeSpan.FromSeconds(pTimeout)) : new CancellationTokenSource();
            try
            {
                using HttpResponseMessage lMsg = await sClient.GetAsync(pUrl, lCancel.Token).ConfigureAwait(false);
                Response lResponse = new Response { data = await lMsg.Content.ReadAsByteArrayAsync(lCancel.Token).ConfigureAwait(false) };
                if ((int)lMsg.StatusCode >= 400)
                {
                    lResponse.error = "HTTP/1.1 " + (int)lMsg.StatusCode + " " + lMsg.ReasonPhrase;
                }
                return lResponse;
            }
            catch (OperationCanceledException)
            {
                return new Response { error = "Request timeout", networkError = true };
            }
            catch (Exception)
            {
                return new Response { error = "Cannot connect to destination host", networkError = true };
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private UnityWebRequest mRequest;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            mRequest = request;
        }

        public override bool isDone
        {
            get { return mRequest.isDone; }
        }

        public override float progress
        {
            get { return mRequest.isDone ? 1f : 0f; }
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        public string text
        {
            get { return data == null ? "" : Encoding.UTF8.GetString(data); }
        }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D mTexture;

        // Undecodable data gives Unity's 8x8 placeholder texture; no data (a failed request) gives null.
        public Texture2D texture
        {
            get
            {
                if (mTexture == null && data != null && data.Length > 0)
                {
                    mTexture = new Texture2D(8, 8);
                    mTexture.LoadImage(data);
                }
                return mTexture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerTexture)www.downloadHandler).texture;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest { url = uri, downloadHandler = new DownloadHandlerTexture() };
        }
    }
}

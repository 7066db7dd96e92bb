// Stands in for the Unity engine's WWW: fetches an http(s) or file:// URL on a worker thread, so the frame
// is not blocked, and is done at the earliest one frame after it was made.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient http = new HttpClient();

        readonly Task<byte[]> download;
        readonly int frame = Host.frame;
        string failure;

        public string url { get; private set; }

        public WWW(string url)
        {
            this.url = url;
            download = Task.Run(() => Fetch(url));
        }

        async Task<byte[]> Fetch(string url)
        {
            try
            {
                if (url.StartsWith("file://"))
                    return await File.ReadAllBytesAsync(new Uri(url).LocalPath);
                using (HttpResponseMessage response = await http.GetAsync(url))
                {
                    if (!response.IsSuccessStatusCode)
                        failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                    return await response.Content.ReadAsByteArrayAsync();
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
                return new byte[0];
            }
        }

        public bool isDone
        {
            get { return download.IsCompleted && Host.frame > frame; }
        }

        public float progress
        {
            get { return isDone ? 1 : 0; }
        }

        public string error
        {
            get { return isDone ? failure : null; }
        }

        public byte[] bytes
        {
            get { return isDone ? download.Result : new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        /// <summary>A new texture of the image's size; data that is no image gives Unity's 8×8 one.</summary>
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(8, 8, TextureFormat.RGB24, false);
                t.LoadImage(bytes);
                return t;
            }
        }

        public int size
        {
            get { return bytes.Length; }
        }

        public int bytesDownloaded
        {
            get { return bytes.Length; }
        }

        public void Dispose()
        {
        }
    }
}

// Stands in for UnityEngine.WWW: a real HTTP GET/POST through HttpClient; isDone once the answer (or an error) is in.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.ConvertAll(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task task;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        public string url { get; }
        public WWW(string url) : this(url, (byte[])null) { }
        public WWW(string url, WWWForm form) : this(url, form?.data) { }
        public WWW(string url, byte[] postData)
        {
            this.url = url;
            task = Task.Run(async () =>
            {
                try
                {
                    // The form's Content-Type header is not sent with the POST body, unlike
                    // Unity's WWW given a WWWForm.
                    HttpResponseMessage r = postData == null ? await client.GetAsync(url).ConfigureAwait(false)
                        : await client.PostAsync(url, new ByteArrayContent(postData)).ConfigureAwait(false);
                    m_Bytes = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!r.IsSuccessStatusCode) m_Error = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
                catch (Exception e) { m_Error = e.InnerException?.Message ?? e.Message; }
            });
        }
        public bool isDone => task.IsCompleted;
        public float progress => isDone ? 1f : 0f;
        public string error => isDone ? m_Error : null;
        public string text => isDone ? Encoding.UTF8.GetString(m_Bytes) : "";
        public byte[] bytes => isDone ? m_Bytes : new byte[0];
        public int bytesDownloaded => bytes.Length;
        /// <summary>
        /// Always a fresh 4x4 texture that ignores the downloaded bytes, which Unity would decode
        /// as an image.
        /// </summary>
        public Texture2D texture => new Texture2D(4, 4);
        public override bool keepWaiting => !isDone;
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");
        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s ?? "");
        public void Dispose() { }
    }
}

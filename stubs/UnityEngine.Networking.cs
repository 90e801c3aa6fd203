// Stand-in for Unity's web requests (WWW, UnityEngine.Networking): real GETs through HttpClient, done before the coroutine yields.
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Http;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : YieldInstruction
    {
        public string text, error;

        public WWW(string url)
        {
            var request = UnityWebRequest.Get(url);
            request.SendWebRequest();
            text = request.downloadHandler.text;
            error = request.error;
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient http = new HttpClient();
        string url;
        public Result result = Result.InProgress;
        public string error;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public YieldInstruction SendWebRequest()
        {
            try
            {
                using var response = http.Send(new HttpRequestMessage(HttpMethod.Get, url));
                downloadHandler.data = response.Content.ReadAsByteArrayAsync().Result;
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (result == Result.ProtocolError) error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            return new YieldInstruction();
        }

        // The response is already released; a disposed request keeps no download.
        public void Dispose() => downloadHandler = null;
    }

    public class DownloadHandler
    {
        internal byte[] data = Array.Empty<byte>();
        public string text => Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        // A PNG's width and height stand big-endian at bytes 16 and 20.
        public Texture2D texture => new Texture2D { width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16)), height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20)) };
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            var request = UnityWebRequest.Get(uri);
            request.downloadHandler = new DownloadHandlerTexture();
            return request;
        }
    }
}

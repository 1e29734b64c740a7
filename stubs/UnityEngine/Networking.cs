// Stand-in for Unity's web requests: a real HTTP GET through System.Net.Http. Written from what the
// scripts call.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        private static readonly HttpClient _client = new HttpClient();
        private string _url;

        public Result result { get; private set; }

        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { _url = uri };
        }

        public AsyncOperation SendWebRequest()
        {
            return new AsyncOperation(Fetch());
        }

        // As in Unity, a failed request does not throw: it is printed, leaves no data and sets result.
        private async Task Fetch()
        {
            try
            {
                // On an HTTP error status nothing is received here and data stays null, unlike
                // Unity, whose handler still gets the error response body.
                downloadHandler.Receive(await _client.GetByteArrayAsync(_url));
                result = Result.Success;
            }
            catch (Exception e)
            {
                result = e is HttpRequestException { StatusCode: not null } ? Result.ProtocolError : Result.ConnectionError;
                Console.WriteLine("UnityWebRequest " + _url + ": " + e.Message);
            }
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; private set; }

        internal virtual void Receive(byte[] body)
        {
            data = body;
        }
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string _path;

        public DownloadHandlerFile(string path)
        {
            _path = path;
        }

        internal override void Receive(byte[] body)
        {
            File.WriteAllBytes(_path, body);
        }
    }
}

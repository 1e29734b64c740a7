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
        private static readonly HttpClient _client = new HttpClient();
        private string _url;

        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { _url = uri };
        }

        public AsyncOperation SendWebRequest()
        {
            return new AsyncOperation(Fetch());
        }

        // As in Unity, a failed request does not throw: it is printed and leaves no data.
        private async Task Fetch()
        {
            try
            {
                downloadHandler.Receive(await _client.GetByteArrayAsync(_url));
            }
            catch (Exception e)
            {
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

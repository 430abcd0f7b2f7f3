// Stand-in for Unity's WWW (UnityEngine): a real HTTP GET with HttpClient, which honours http_proxy. A coroutine that
// yields it resumes on the next frame once the response is in, however long that takes in real time.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly Task _request;
        byte[] _bytes = Array.Empty<byte>();
        string _error;

        public WWW(string url)
        {
            _request = Get(url);
        }

        async Task Get(string url)
        {
            try
            {
                using var response = await _client.GetAsync(url);
                _bytes = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
        }

        public override bool keepWaiting
        {
            get
            {
                _request.Wait();
                return false;
            }
        }

        public bool isDone => _request.IsCompleted;
        public byte[] bytes => _bytes;
        public string text => Encoding.UTF8.GetString(_bytes);
        public string error => _error;
    }
}

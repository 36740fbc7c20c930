/*
 * Tests WWWLoader against a local HttpListener whose reply each test chooses. The tests check the
 * returned bytes, the query string the loader adds, how often an empty body is fetched, and the
 * exceptions raised for a 404, for no server and for a server that never answers. Server records
 * the query of each request under a lock, because its listening loop runs on a pool thread while
 * the test reads the list.
 */
using System.Net;
using System.Net.Sockets;
using GeneratedCommon.Api;
using UnityEngine;
using WelneLio;
using WelneLio.Loader;
using WelneLio.Loader.Unity;
using Xunit;

public class WWWLoaderTests
{
    record Info(string Url) : IResourceInfo;

    /// <summary>
    /// Plays the server on a free port of this machine, keeping the query of each request.
    /// </summary>
    sealed class Server : IDisposable
    {
        private readonly HttpListener _listener = new();
        public readonly List<string> Queries = new();

        public Server(Action<HttpListenerResponse> respond)
        {
            // HttpListener prefixes must end with a slash, so Url does too, and the tests append
            // paths to it.
            Url = $"http://127.0.0.1:{FreePort()}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await _listener.GetContextAsync();
                    // Locked because the listening loop adds to the list while a test may read it.
                    lock (Queries) Queries.Add(context.Request.Url.Query);
                    respond(context.Response);
                }
            });
        }

        public string Url { get; }

        public void Dispose() => _listener.Close();
    }

    static int FreePort()
    {
        // Port 0 lets the operating system pick a free port, which is then released. The port is
        // reused either for the Server or as an address where nothing listens.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static Task<byte[]> Load(string url, TimeSpan timeout = default) =>
        Frames.Run(() => new WWWLoader(new Info(url)) { Timeout = timeout }.LoadAsync());

    [Fact]
    public void LoadAsyncReturnsTheBodyOfARequestWithATimeQuery()
    {
        using var server = new Server(response => response.Close(new byte[] { 1, 2, 3 }, false));
        Assert.Equal(new byte[] { 1, 2, 3 }, Load(server.Url + "data?x=1").Result);
        // The loader keeps the existing query and appends a time parameter made of digits.
        Assert.Matches(@"^\?x=1&time=\d+$", server.Queries.Single());
    }

    [Fact]
    public void AnEmptyBodyIsFetchedFiveTimes()
    {
        using var server = new Server(response => response.Close());
        Assert.Empty(Load(server.Url).Result);
        // An empty body leads to five requests, each carrying a time query, before the loader
        // returns the empty array.
        Assert.Equal(5, server.Queries.Count);
        Assert.All(server.Queries, query => Assert.Matches(@"^\?time=\d+$", query));
    }

    [Fact]
    public void NotFoundIsAResponseFormatException()
    {
        using var server = new Server(response =>
        {
            response.StatusCode = 404;
            response.Close();
        });
        var error = Assert.IsType<HttpClientException>(Load(server.Url).Exception.InnerException);
        // A 404 surfaces as an HttpClientException of type ResponseFormatException.
        Assert.Equal(HttpClientExceptionType.ResponseFormatException, error.Type);
    }

    [Fact]
    public void NoServerIsATimeoutThatMayBeRetried()
    {
        var error = Assert.IsType<HttpClientException>(Load($"http://127.0.0.1:{FreePort()}/").Exception.InnerException);
        // With nothing listening on a freshly released port, the failure is a retryable
        // HttpClientException of type TimeoutException.
        Assert.Equal((HttpClientExceptionType.TimeoutException, true), (error.Type, error.CanRetry));
    }

    [Fact]
    public void ASilentServerTimesOut()
    {
        using var server = new Server(response => { });
        // The server never closes its responses, so the 300 ms timeout raises a plain
        // TimeoutException rather than an HttpClientException.
        Assert.IsType<TimeoutException>(Load(server.Url, TimeSpan.FromMilliseconds(300)).Exception.InnerException);
    }

    [Fact]
    public void AwaitingAWwwEndsWhenItIsDone()
    {
        using var server = new Server(response => response.Close(new byte[] { 7 }, false));
        var www = new WWW(server.Url);
        // Awaiting the WWW itself ends once the download is done, and its bytes then hold the
        // body.
        Assert.True(Frames.Run(async () => await www).IsCompletedSuccessfully);
        Assert.Equal(new byte[] { 7 }, www.bytes);
    }
}

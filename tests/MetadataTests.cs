/*
 * Checks the metadata download of a first launch by pointing the player's http_proxy at a local
 * TCP listener. The listener records each request line and answers with a fixed status and body. A
 * good JSON answer is kept in the save and marked downloaded, and a later run asks for it no more.
 * A failed or non-JSON answer leaves the default values and the flag false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class MetadataTests
{
    static readonly string[] FirstLaunch = { "wait 3", "down English", "up English", "wait 2" };

    [Fact]
    public void TheFirstLaunchDownloadsTheTerritorysMetadataAndKeepsIt()
    {
        using var server = new MetadataServer("200 OK", "{\"allowInstallForVehicle\":false,\"requireInstallForVehicle\":true,\"showShellAppNotification\":true}");
        var player = new Player { Environment = { ["http_proxy"] = server.Url } };
        player.Run(FirstLaunch);
        // This second run must send no request, since the single recorded request line is the
        // first run's.
        player.Run("wait 3");

        Assert.Equal(new[] { "GET http://www.metadata.example/racer/metadata_Europe_android.json HTTP/1.1" }, server.Requests);
        var metadata = player.Save["_metadataManagerSaveData"];
        Assert.True((bool)metadata["_hasDownloaded"]);
        // showExploreMoreButton is absent from the served body and comes back false, while it
        // defaults to true when nothing was downloaded.
        Assert.Equal((false, true, true, false), ((bool)metadata["_metadata"]["allowInstallForVehicle"], (bool)metadata["_metadata"]["requireInstallForVehicle"],
            (bool)metadata["_metadata"]["showShellAppNotification"], (bool)metadata["_metadata"]["showExploreMoreButton"]));
    }

    [Theory]
    [InlineData("404 Not Found", "{}")]
    [InlineData("200 OK", "<html>metadata</html>")]
    public void AFailedOrNonJsonAnswerKeepsTheDefaults(string status, string body)
    {
        using var server = new MetadataServer(status, body);
        var player = new Player { Environment = { ["http_proxy"] = server.Url } };
        var output = player.Run(FirstLaunch);

        // Exactly one request is made even when the answer fails.
        Assert.Single(server.Requests);
        Assert.DoesNotContain("Exception", output);
        var metadata = player.Save["_metadataManagerSaveData"];
        Assert.False((bool)metadata["_hasDownloaded"]);
        Assert.True((bool)metadata["_metadata"]["allowInstallForVehicle"]);
        Assert.True((bool)metadata["_metadata"]["showExploreMoreButton"]);
    }

    // The metadata server, reached as the player's http proxy: answers every request with one status and body.
    sealed class MetadataServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, and Url reads it back once the listener has
        /// started.
        /// </summary>
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Requests = new List<string>();

        public MetadataServer(string status, string body)
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    using var client = await _listener.AcceptTcpClientAsync();
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    Requests.Add(await reader.ReadLineAsync());
                    // Only the request line is kept. The rest of the headers are read up to the
                    // blank line before the answer goes out, and disposing the client closes the
                    // connection that "Connection: close" announces.
                    while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                    await stream.WriteAsync(Encoding.UTF8.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}"));
                }
            });
        }

        public string Url => "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Dispose() => _listener.Stop();
    }
}

using System.Net;
using System.Net.Sockets;
using lanbenia.pnds.service.files;
using lanbenia.stubs.cloud;

namespace lanbenia.pnds.tests.files;

/// <summary>
/// The stubs/cloud replacement server on a free loopback port, answering from a temporary folder;
/// the cloud address setting points the program's clients at it.
/// </summary>
public sealed class CloudFixture : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly CloudServer _server;

    public CloudFixture()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _server = new CloudServer(_folder, port);
        _server.Start();
        CloudApiConstants.BaseAddress = _server.BaseAddress;
    }

    /// <summary>
    /// A file the server answers from, at the path of the real cloud address.
    /// </summary>
    public void Write(string path, string content)
    {
        string file = Path.Combine(_folder, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, content);
    }

    public void Write(string path, byte[] content)
    {
        Write(path, string.Empty);
        File.WriteAllBytes(Path.Combine(_folder, path), content);
    }

    public static HttpClient DataStoreClient() =>
        CloudApiConstants.CreateHttpClient(CloudApiConstants.DataStoreUrl + "/", TimeSpan.FromSeconds(10), 1 << 20);

    public void Dispose()
    {
        _server.Dispose();
        CloudApiConstants.BaseAddress = null;
        Directory.Delete(_folder, true);
    }
}

[CollectionDefinition("cloud")]
public class CloudCollection : ICollectionFixture<CloudFixture>
{
}

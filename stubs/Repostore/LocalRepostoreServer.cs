/*
 * Stand-in for the Repostore sources server, which cannot run here: a gRPC server on this machine that answers
 * GetSourcesForScan / GetSCABinariesForScan with a URL of its own, where it serves the scan's folder
 * (<root>/<scanId>, or <root>/<scanId>-binaries) zipped. A scan without such a folder gets an empty URL.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using Google.Protobuf;
using Grpc.Core;

namespace GrpcRepostoreSourcesFetcher;

public sealed class LocalRepostoreServer : IDisposable
{
    private readonly string _root;
    private readonly Server _server;
    private readonly HttpListener _files = new();
    private readonly string _filesAddress = $"http://localhost:{FreePort()}/";

    public LocalRepostoreServer(string root)
    {
        _root = root;
        var requestMarshaller = Marshallers.Create(m => m.ToByteArray(), GetSourcesForScanRequest.Parser.ParseFrom);
        var responseMarshaller = Marshallers.Create(m => m.ToByteArray(), GetSourcesForScanResponse.Parser.ParseFrom);
        Method<GetSourcesForScanRequest, GetSourcesForScanResponse> Method(string name) =>
            new(MethodType.Unary, "v1.RepostoreSourcesFetcherService", name, requestMarshaller, responseMarshaller);

        _server = new Server
        {
            Services =
            {
                ServerServiceDefinition.CreateBuilder()
                    .AddMethod(Method("GetSourcesForScan"), (request, _) => Task.FromResult(Answer(request.ScanId)))
                    .AddMethod(Method("GetSCABinariesForScan"), (request, _) => Task.FromResult(Answer(request.ScanId + "-binaries")))
                    .Build()
            },
            Ports = { new ServerPort("localhost", ServerPort.PickUnused, ServerCredentials.Insecure) }
        };
        _server.Start();
        _files.Prefixes.Add(_filesAddress);
        _files.Start();
        _ = ServeFiles();
    }

    /// <summary>The address to set as the RepostoreGrpc setting.</summary>
    public string Address => $"http://localhost:{_server.Ports.Single().BoundPort}";

    private GetSourcesForScanResponse Answer(string folder) => new()
    {
        PresignedURL = Directory.Exists(Path.Combine(_root, folder)) ? _filesAddress + folder : string.Empty
    };

    private async Task ServeFiles()
    {
        while (_files.IsListening)
        {
            var context = await _files.GetContextAsync();
            using var zip = new MemoryStream();
            ZipFile.CreateFromDirectory(Path.Combine(_root, context.Request.Url!.AbsolutePath.Trim('/')), zip);
            context.Response.ContentLength64 = zip.Length;
            await context.Response.OutputStream.WriteAsync(zip.ToArray());
            context.Response.Close();
        }
    }

    /// <summary>A loopback port no one listens on now; the results API stand-in and the tests take their ports here too.</summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        _files.Close();
        _server.ShutdownAsync().Wait();
    }
}

/*
 * Stand-in for the scan results API, a remote service that cannot run here: an HTTP server on this machine
 * (set the ScanResultsApi setting to its Address) that keeps each JSON array POSTed to .../<scanId>/<kind>
 * (manifests, fingerprints, warnings, dependencies; also under v2/) as one chunk of that scan's kind, and on
 * POST .../copy-evidences-delta-scan copies what the source scan holds to the target scan.
 */
using System.Net;
using Newtonsoft.Json.Linq;

namespace ScanResultsApi;

public sealed class LocalScanResultsServer : IDisposable
{
    private const string CopyResource = "copy-evidences-delta-scan";
    private readonly HttpListener _listener = new();
    private readonly Dictionary<(Guid ScanId, string Kind), List<JArray>> _chunks = new();

    public LocalScanResultsServer()
    {
        Address = $"http://localhost:{GrpcRepostoreSourcesFetcher.LocalRepostoreServer.FreePort()}/";
        _listener.Prefixes.Add(Address);
        _listener.Start();
        _ = Serve();
    }

    /// <summary>The address to set as the ScanResultsApi setting.</summary>
    public string Address { get; }

    /// <summary>The bodies posted for a scan's kind, one array per request, in the order received.</summary>
    public IReadOnlyList<JArray> Chunks(Guid scanId, string kind)
    {
        lock (_chunks)
        {
            return _chunks.TryGetValue((scanId, kind), out var chunks) ? chunks.ToList() : [];
        }
    }

    /// <summary>Writes every kept chunk, by scan and kind, one line per item.</summary>
    public void Print(TextWriter writer)
    {
        lock (_chunks)
        {
            foreach (var ((scanId, kind), chunks) in _chunks.OrderBy(entry => entry.Key.ScanId).ThenBy(entry => entry.Key.Kind))
            {
                for (var index = 0; index < chunks.Count; index++)
                {
                    writer.WriteLine($"scan {scanId} {kind} chunk {index + 1}/{chunks.Count}:");
                    foreach (var item in chunks[index])
                    {
                        writer.WriteLine($"  {item.ToString(Newtonsoft.Json.Formatting.None)}");
                    }
                }
            }
        }
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            try
            {
                using var reader = new StreamReader(context.Request.InputStream);
                Receive(context.Request.HttpMethod, context.Request.Url!.AbsolutePath, await reader.ReadToEndAsync());
                context.Response.StatusCode = (int)HttpStatusCode.OK;
            }
            catch (Exception exception)
            {
                context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                await using var writer = new StreamWriter(context.Response.OutputStream);
                await writer.WriteAsync(exception.Message);
            }

            context.Response.Close();
        }
    }

    private void Receive(string method, string path, string body)
    {
        if (method != "POST") throw new InvalidOperationException($"{method} is not served");
        var segments = path.Trim('/').Split('/');
        lock (_chunks)
        {
            if (segments[^1] == CopyResource)
            {
                var request = JObject.Parse(body);
                var source = Guid.Parse(request.Value<string>("sourceScanId")!);
                var target = Guid.Parse(request.Value<string>("targetScanId")!);
                foreach (var (key, chunks) in _chunks.Where(entry => entry.Key.ScanId == source).ToList())
                {
                    _chunks[(target, key.Kind)] = chunks.Select(chunk => (JArray)chunk.DeepClone()).ToList();
                }

                return;
            }

            if (segments.Length < 2 || !Guid.TryParse(segments[^2], out var scanId))
                throw new InvalidOperationException($"{path} names no scan");
            var scanKind = (scanId, segments[^1]);
            if (!_chunks.TryGetValue(scanKind, out var kept)) _chunks[scanKind] = kept = [];
            kept.Add(JArray.Parse(body));
        }
    }

    public void Dispose() => _listener.Close();
}

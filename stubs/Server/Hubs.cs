// Stand-in for the app's backend servers: the SignalR 2 hubs the call status pages open
// (/{host}/signalr: LlamandoAlDoctorHub CallDoctor/AbortCall on calling-doctor.example and
// llamandoaldoctor.example, VeterinarioHub CallVet/AbortCall on vet-calls.example), speaking the
// ASP.NET SignalR 2 wire protocol that Microsoft.AspNet.SignalR.Client 2.4.2 uses, over the
// serverSentEvents transport (negotiate says TryWebSockets false, and longPolling is refused).
// HubConnection appends "/signalr" to the url it is given, so a url ending in /signalr makes the
// client request /{host}/signalr/signalr/negotiate etc.; both that and /{host}/signalr/... are served.
// The doctor or vet called answers as the seed says: confirm (confirmCall with a new call id, kept
// for rating on the backend of the hub that issued it), decline (declineCall), fail (connectionFailure) or none (silence).
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Threading.Channels;
using Microsoft.AspNetCore.Http.Features;

namespace GaldeRix.Server;

public class HubClient
{
    public int Number { get; init; }
    public string Id { get; init; }
    public string Token { get; init; }
    public CallHost Host { get; init; }
    public Channel<string> Outbox { get; } = Channel.CreateUnbounded<string>();
    public ConcurrentDictionary<long, CancellationTokenSource> Pending { get; } = new();
    public volatile bool Closed;
    private long _messages;

    public string NextCursor() => $"d-{Number}-{Interlocked.Increment(ref _messages)}";
}

public class HubServer
{
    private const int KeepAliveSeconds = 10;
    private readonly Store _store;
    private readonly ConcurrentDictionary<string, HubClient> _clients = new();
    private readonly CancellationToken _stopping;
    private int _connections;

    /// <param name="stopping">Ends open streams when the server shuts down.</param>
    public HubServer(Store store, CancellationToken stopping)
    {
        _store = store;
        _stopping = stopping;
    }

    /// <summary>Serves /{hubHost}/signalr[/signalr]/{command}; false when the path is no hub's.</summary>
    public async Task<bool> TryHandle(HttpContext ctx, string host, string rest)
    {
        var segments = rest.ToLowerInvariant().Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length < 2 || segments[..^1].Any(s => s != "signalr"))
            return false;
        CallHost callHost;
        lock (_store.Lock)
            callHost = _store.CallHostByHub(host);
        if (callHost == null)
            return false;

        var q = new Query(ctx.Request.QueryString.Value);
        var command = segments[^1];
        var prefix = $"{ctx.Request.Method} {host} signalr/{command}";
        HubClient client = null;
        if (command != "negotiate")
        {
            client = q["connectionToken"] is { } token && _clients.TryGetValue(token, out var c) ? c : null;
            if (client == null)
            {
                await Write(ctx, 400, null, $"{prefix}: refused, unknown connection token", "Unrecognized user identity. The user identity cannot change during an active SignalR connection.");
                return true;
            }
            prefix += $" conn={client.Number}";
        }

        switch (command)
        {
            case "negotiate":
                await Negotiate(ctx, callHost, q, prefix);
                break;
            case "connect":
            case "reconnect":
                await Stream(ctx, client, q, prefix, command == "connect");
                break;
            case "start":
                await Write(ctx, 200, new { Response = "started" }, $"{prefix}: started");
                break;
            case "send":
                await Send(ctx, client);
                break;
            case "abort":
                Close(client);
                await Write(ctx, 200, null, $"{prefix}: connection {client.Number} closed");
                break;
            default:
                await Write(ctx, 400, null, $"{prefix}: refused, transport command not offered (serverSentEvents only)", "Protocol error: Unknown transport.");
                break;
        }
        return true;
    }

    private static async Task Write(HttpContext ctx, int status, object body, string logLine, string text = null)
    {
        Log.Line(logLine);
        ctx.Response.StatusCode = status;
        if (body != null)
        {
            ctx.Response.ContentType = "application/json; charset=UTF-8";
            await ctx.Response.WriteAsync(Json.Write(body));
        }
        else if (text != null)
        {
            ctx.Response.ContentType = "text/plain; charset=UTF-8";
            await ctx.Response.WriteAsync(text);
        }
    }

    private async Task Negotiate(HttpContext ctx, CallHost callHost, Query q, string prefix)
    {
        var hubs = new List<string>();
        try
        {
            using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(q["connectionData"]) ? "[]" : q["connectionData"]);
            foreach (var item in doc.RootElement.EnumerateArray())
                foreach (var p in item.EnumerateObject())
                    if (p.Name.Equals("name", StringComparison.OrdinalIgnoreCase))
                        hubs.Add(p.Value.GetString());
        }
        catch (JsonException) { }
        var describe = $"{prefix} userId={q["userId"]} appId={q["appId"]} hubs={string.Join(",", hubs)}";
        var unknown = hubs.FirstOrDefault(h => !h.Equals(callHost.hub, StringComparison.OrdinalIgnoreCase));
        if (unknown != null || hubs.Count == 0)
        {
            await Write(ctx, 500, null, $"{describe}: refused, hub '{unknown}' could not be resolved (this host has {callHost.hub})", $"'{unknown}' Hub could not be resolved.");
            return;
        }

        var n = Interlocked.Increment(ref _connections);
        var id = Guid.NewGuid().ToString();
        var client = new HubClient
        {
            Number = n,
            Id = id,
            Token = $"{n}:{Guid.NewGuid():N}",
            Host = callHost,
        };
        _clients[client.Token] = client;
        // Echoes whatever clientProtocol the client names, or 1.5 when it names none, whereas the
        // ASP.NET SignalR server answers with a protocol version it supports.
        var protocol = string.IsNullOrWhiteSpace(q["clientProtocol"]) ? "1.5" : q["clientProtocol"];
        var url = ctx.Request.Path.Value![..^"/negotiate".Length];
        await Write(ctx, 200, new
        {
            Url = url,
            ConnectionToken = client.Token,
            ConnectionId = client.Id,
            KeepAliveTimeout = 2.0 * KeepAliveSeconds,
            DisconnectTimeout = 30.0,
            ConnectionTimeout = 110.0,
            TryWebSockets = false,
            ProtocolVersion = protocol,
            TransportConnectTimeout = 5.0,
            LongPollDelay = 0.0
        }, $"{describe}: connection {n} protocol {protocol}");
    }

    /// <summary>The serverSentEvents stream: init message, then pushed hub calls and keep-alives until abort.</summary>
    private async Task Stream(HttpContext ctx, HubClient client, Query q, string prefix, bool first)
    {
        if (!string.Equals(q["transport"], "serverSentEvents", StringComparison.OrdinalIgnoreCase))
        {
            await Write(ctx, 400, null, $"{prefix} transport={q["transport"]}: refused, transport not offered (serverSentEvents only)", "Protocol error: Unknown transport.");
            return;
        }
        if (client.Closed)
        {
            await Write(ctx, 400, null, $"{prefix}: refused, connection {client.Number} already closed", "Connection closed.");
            return;
        }
        Log.Line($"{prefix} transport=serverSentEvents: stream open");
        ctx.Features.Get<IHttpResponseBodyFeature>()?.DisableBuffering();
        ctx.Response.StatusCode = 200;
        ctx.Response.ContentType = "text/event-stream";
        ctx.Response.Headers.CacheControl = "no-cache";
        using var streamEnd = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted, _stopping);
        var aborted = streamEnd.Token;
        try
        {
            await Event(ctx, "initialized");
            await Event(ctx, first ? Json.Write(new { C = client.NextCursor(), S = 1, M = Array.Empty<object>() })
                                   : Json.Write(new { C = client.NextCursor(), M = Array.Empty<object>() }));
            // The messageId the client sends on reconnect is never read: the ASP.NET SignalR
            // server resumes from that cursor, but this stream only delivers what is still in the
            // Outbox, so a message already written to a dropped stream is not sent again.
            var reader = client.Outbox.Reader;
            while (!aborted.IsCancellationRequested)
            {
                using var wait = CancellationTokenSource.CreateLinkedTokenSource(aborted);
                wait.CancelAfter(TimeSpan.FromSeconds(KeepAliveSeconds));
                try
                {
                    if (!await reader.WaitToReadAsync(wait.Token))
                        break; // aborted by the client: the stream ends, which completes its Stop()
                }
                catch (OperationCanceledException) when (!aborted.IsCancellationRequested)
                {
                    await Event(ctx, "{}");
                    continue;
                }
                while (reader.TryRead(out var message))
                    await Event(ctx, message);
            }
        }
        catch (OperationCanceledException) { }
        catch (IOException) { }
    }

    private static async Task Event(HttpContext ctx, string data)
    {
        await ctx.Response.WriteAsync("data: " + data + "\n\n", ctx.RequestAborted);
        await ctx.Response.Body.FlushAsync(ctx.RequestAborted);
    }

    private void Close(HubClient client)
    {
        client.Closed = true;
        foreach (var pending in client.Pending.Values)
            pending.Cancel();
        client.Pending.Clear();
        client.Outbox.Writer.TryComplete();
        _clients.TryRemove(client.Token, out _);
    }

    // ---------------------------------------------------------------- hub invocations

    private async Task Send(HttpContext ctx, HubClient client)
    {
        var prefix = $"{ctx.Request.Method} {client.Host.hubHost}";
        // The 2.4.2 client posts "data=<url-encoded invocation>" without a Content-Type header.
        var data = new Query(await new StreamReader(ctx.Request.Body).ReadToEndAsync())["data"];
        string callbackId = null;
        try
        {
            using var doc = JsonDocument.Parse(data ?? "");
            var root = doc.RootElement;
            callbackId = root.TryGetProperty("I", out var i) ? (i.ValueKind == JsonValueKind.String ? i.GetString() : i.GetRawText()) : null;
            var hub = root.TryGetProperty("H", out var h) ? h.GetString() : "";
            var method = root.TryGetProperty("M", out var m) ? m.GetString() : "";
            var args = root.TryGetProperty("A", out var a) && a.ValueKind == JsonValueKind.Array ? a.EnumerateArray().Select(Text).ToList() : new List<string>();
            var name = $"{prefix} {hub}.{method}";

            string error;
            string line;
            if (!hub.Equals(client.Host.hub, StringComparison.OrdinalIgnoreCase))
                (error, line) = ($"'{hub}' Hub could not be resolved.", $"{name} conn={client.Number}: refused, unknown hub");
            else if (method.Equals(client.Host.callMethod, StringComparison.OrdinalIgnoreCase))
                (error, line) = Call(client, name, args);
            else if (method.Equals("AbortCall", StringComparison.OrdinalIgnoreCase))
                (error, line) = Abort(client, name, args);
            else
                (error, line) = ($"'{method}' method could not be resolved.", $"{name} conn={client.Number}: refused, unknown method");

            await Write(ctx, 200, error == null ? new { I = callbackId } : new { I = callbackId, E = error }, line);
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException)
        {
            await Write(ctx, 400, null, $"{prefix} signalr/send conn={client.Number}: refused, bad invocation {Query.Fmt(data)} ({e.Message})", "Bad invocation.");
        }
    }

    private static string Text(JsonElement e) => e.ValueKind switch
    {
        JsonValueKind.String => e.GetString(),
        JsonValueKind.Null => null,
        _ => e.GetRawText()
    };

    private static long ParseId(string s) => long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;

    /// <summary>CallDoctor / CallVet (doctorId, sessionId, token, idcliente, nombre, apellido, reason, appId, documento, telefono[, petId, petBreed]).</summary>
    private (string error, string line) Call(HubClient client, string name, List<string> args)
    {
        string Arg(int i) => i < args.Count ? args[i] : null;
        var doctorId = ParseId(Arg(0));
        var memberId = ParseId(Arg(3));
        var vet = client.Host.callMethod.Equals("CallVet", StringComparison.OrdinalIgnoreCase);
        name += $" idmedico={Arg(0)} idcliente={Arg(3)} reason={Query.Fmt(Arg(6))} session={Arg(1)}" +
                (vet ? $" idmascota={Arg(10)} raza={Query.Fmt(Arg(11))}" : "") + $" conn={client.Number}";
        if (args.Count < (vet ? 12 : 10))
            return ($"'{client.Host.callMethod}' method could not be resolved: {args.Count} arguments.", $"{name}: refused, {args.Count} arguments");

        Doctor doctor;
        int delay;
        lock (_store.Lock)
        {
            doctor = client.Host.doctors.FirstOrDefault(d => d.idmedico == doctorId);
            delay = _store.Data.answerDelayMs;
        }
        if (doctor == null)
            return ($"El profesional {Arg(0)} no está conectado.", $"{name}: refused, unknown doctor");

        var answer = (doctor.answer ?? "none").ToLowerInvariant();
        if (answer == "none")
            return (null, $"{name}: calling {doctor.idmedico} ({doctor.apellido}), answers none (silence)");

        var cts = new CancellationTokenSource();
        if (client.Pending.TryRemove(doctorId, out var older))
            older.Cancel();
        client.Pending[doctorId] = cts;
        _ = AnswerLater(client, doctor, memberId, answer, delay, cts);
        return (null, $"{name}: calling {doctor.idmedico} ({doctor.apellido}), answers {answer} in {delay} ms");
    }

    private async Task AnswerLater(HubClient client, Doctor doctor, long memberId, string answer, int delay, CancellationTokenSource cts)
    {
        try
        {
            await Task.Delay(delay, cts.Token);
        }
        catch (OperationCanceledException)
        {
            return; // aborted: AbortCall or the connection's abort already logged it
        }
        client.Pending.TryRemove(new KeyValuePair<long, CancellationTokenSource>(doctor.idmedico, cts));
        var head = $"PUSH {client.Host.hubHost} {client.Host.hub}";
        var who = $"idmedico={doctor.idmedico} idcliente={memberId} conn={client.Number}";
        if (client.Closed)
        {
            Log.Line($"{head}.{answer} {who}: not sent, connection closed");
            return;
        }
        switch (answer)
        {
            case "confirm":
                CallRecord call;
                lock (_store.Lock)
                    call = _store.NewCall(client.Host.hubHost, doctor.idmedico, memberId);
                Push(client, "confirmCall", call.IdLlamada.ToString(CultureInfo.InvariantCulture));
                Log.Line($"{head}.confirmCall idllamada={call.IdLlamada} {who}: sent");
                break;
            case "decline":
                Push(client, "declineCall", doctor.idmedico.ToString(CultureInfo.InvariantCulture));
                Log.Line($"{head}.declineCall {who}: sent");
                break;
            case "fail":
                Push(client, "connectionFailure", doctor.idmedico.ToString(CultureInfo.InvariantCulture));
                Log.Line($"{head}.connectionFailure {who}: sent");
                break;
            default:
                Log.Line($"{head}.{answer} {who}: not sent, unknown answer kind in seed");
                break;
        }
    }

    private void Push(HubClient client, string method, params object[] args)
    {
        var message = Json.Write(new
        {
            C = client.NextCursor(),
            M = new[] { new { H = client.Host.hub, M = method, A = args } }
        });
        client.Outbox.Writer.TryWrite(message);
    }

    /// <summary>AbortCall(doctorId): the member hung up while the doctor was being called.</summary>
    private (string error, string line) Abort(HubClient client, string name, List<string> args)
    {
        var doctorId = ParseId(args.FirstOrDefault());
        name += $" idmedico={args.FirstOrDefault()} conn={client.Number}";
        var cancelled = client.Pending.TryRemove(doctorId, out var cts);
        cts?.Cancel();
        return (null, $"{name}: aborted call to {doctorId}" + (cancelled ? ", pending answer cancelled" : ", no answer pending"));
    }
}

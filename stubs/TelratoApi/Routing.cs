// Stand-in for the vendor's service (REST API, routing service and devices), written for this
// project: the routing service and the device side of its routes. A client opens
// ws://HOST:PORT/routing/?device=SERIAL with its token, asks for its identity, then opens routes
// with POST devices/{serial}/ports/. Every message is one binary frame: a code byte, then for the
// route messages a 4-byte big-endian route port, then the data. The "devices" are this machine:
// a terminal route runs a shell under a pseudo-terminal, a redirect-port route connects to
// 127.0.0.1:<port>, an echo route answers with what it gets, a remote-file route stays idle.
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace TelratoApi;

public enum M2MCode : byte
{
    RequestIdentity = 1, Identity = 2, PortOpened = 3, RequestSend = 4,
    RequestSendControl = 5, RouteData = 6, Error = 7, RouteClosed = 8,
}

public sealed class RouteHub(Store store)
{
    static readonly string[] Services = { "terminal", "redirect-port", "remote-file", "echo" };
    readonly ConcurrentDictionary<string, Session> sessions = new();
    int lastPort;

    /// <summary>The WebSocket endpoint: a valid token whose account owns the device, or 401/404.</summary>
    public async Task Serve(HttpContext ctx)
    {
        var account = store.Authenticate(ctx.Request);
        Device device;
        lock (store.Sync) device = Store.FindDevice(account, ctx.Request.Query["device"]);
        var refusal = !ctx.WebSockets.IsWebSocketRequest ? Reply.Error(400, "detail", "WebSocket upgrade expected.")
            : account == null ? Reply.Error(401, "detail", "Invalid token.")
            : device == null ? Reply.Error(404, "detail", "Not found.") : null;
        if (refusal != null)
        {
            await refusal.ExecuteAsync(ctx);
            return;
        }

        using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
        var session = new Session(socket, account, device.Serial);
        sessions[session.Identity] = session;
        Console.WriteLine($"Routing socket {session.Identity} for {device.Serial} of {account.Email}");
        try { await session.Receive(); }
        finally
        {
            sessions.TryRemove(session.Identity, out _);
            session.Dispose();
            Console.WriteLine($"Routing socket {session.Identity} closed");
        }
    }

    /// <summary>
    /// The ports call, for an online device of the account. The route starts before the answer so
    /// input may follow at once; PORT_OPENED goes out once the answer is sent, and the service's
    /// output waits for it.
    /// </summary>
    public IResult OpenRoute(HttpContext ctx, Account account, Device device, JsonObject body)
    {
        var identity = Reply.Str(body["m2m_identity"]);
        if (identity == null || !sessions.TryGetValue(identity, out var session)
            || session.Account != account || session.Serial != device.Serial)
            return Reply.Error(400, "m2m_identity", "Unknown identity.");
        var service = Reply.Str(body["service"]);
        if (!Services.Contains(service))
            return Reply.Error(400, "service", $"\"{service}\" is not a valid choice.");
        int remotePort = 0;
        if (service == "redirect-port" && !(int.TryParse(Reply.Str(body["port"]), out remotePort) && remotePort is > 0 and < 65536))
            return Reply.Error(400, "port", "A valid port number is required.");

        var port = Interlocked.Increment(ref lastPort);
        Route route = service switch
        {
            "terminal" => new TerminalRoute(session, port),
            "redirect-port" => new TcpRoute(session, port, remotePort),
            "remote-file" => new Route(session, port),
            _ => new EchoRoute(session, port),
        };
        Console.WriteLine($"Route {port}: {service}{(remotePort > 0 ? $" to port {remotePort}" : "")} on {device.Serial}");
        session.Add(route);
        ctx.Response.OnCompleted(() =>
        {
            _ = session.Opened(route);
            return Task.CompletedTask;
        });
        return Results.Json(new { port, service });
    }

    /// <summary>Ends every routing socket of a device, e.g. when it reboots.</summary>
    public void EndDevice(string serial, string message)
    {
        foreach (var session in sessions.Values.Where(s => s.Serial == serial))
            _ = session.Fail(message);
    }
}

/// <summary>One routing socket: its identity and routes. One lock serialises what it sends.</summary>
public sealed class Session(WebSocket socket, Account account, string serial) : IDisposable
{
    const int MaxMessage = 1 << 20;
    public readonly string Identity = Guid.NewGuid().ToString("N");
    public readonly Account Account = account;
    public readonly string Serial = serial;
    readonly CancellationTokenSource closing = new();
    readonly SemaphoreSlim sendLock = new(1, 1);
    readonly ConcurrentDictionary<int, Route> routes = new();
    int ended, disposed;

    /// <summary>Reads whole messages until the socket closes, or for 5 s more once this side ended.</summary>
    public async Task Receive()
    {
        var buffer = new byte[64 * 1024];
        var message = new MemoryStream();
        try
        {
            while (true)
            {
                var received = await socket.ReceiveAsync(buffer.AsMemory(), closing.Token);
                if (received.MessageType == WebSocketMessageType.Close)
                {
                    await Locked(() => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default));
                    return;
                }
                message.Write(buffer, 0, received.Count);
                if (message.Length > MaxMessage)
                {
                    await Fail("Message too large.");
                    return;
                }
                if (!received.EndOfMessage)
                    continue;
                var frame = message.ToArray();
                message.SetLength(0);
                if (Volatile.Read(ref ended) == 0)
                    await Handle(received.MessageType, frame);
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException) { }
    }

    async Task Handle(WebSocketMessageType type, byte[] frame)
    {
        var code = frame.Length > 0 ? (M2MCode)frame[0] : 0;
        if (type != WebSocketMessageType.Binary || code == 0)
            await Fail("Expected a binary frame that starts with a message code.");
        else if (code == M2MCode.RequestIdentity)
            await Send(M2MCode.Identity, null, Encoding.UTF8.GetBytes(Identity));
        else if (code is not (M2MCode.RequestSend or M2MCode.RequestSendControl))
            await Fail($"Unexpected message code {frame[0]}.");
        else if (frame.Length < 5)
            await Fail("Message without a route port.");
        else if (!routes.TryGetValue(BinaryPrimitives.ReadInt32BigEndian(frame.AsSpan(1)), out var route))
            await Fail($"Unknown route {BinaryPrimitives.ReadInt32BigEndian(frame.AsSpan(1))}.");
        else if (code == M2MCode.RequestSend)
            await route.Input(frame.AsMemory(5));
        else
            route.Control(Encoding.UTF8.GetString(frame, 5, frame.Length - 5));
    }

    public void Add(Route route)
    {
        routes[route.Port] = route;
        route.Start();
        if (Volatile.Read(ref disposed) == 1)
            route.Close();
    }

    public async Task Opened(Route route)
    {
        await Send(M2MCode.PortOpened, route.Port, default);
        route.MarkOpened();
    }

    public Task Send(M2MCode code, int? port, ReadOnlyMemory<byte> data)
    {
        var head = port.HasValue ? 5 : 1;
        var frame = new byte[head + data.Length];
        frame[0] = (byte)code;
        if (port.HasValue)
            BinaryPrimitives.WriteInt32BigEndian(frame.AsSpan(1), port.Value);
        data.CopyTo(frame.AsMemory(head));
        return Locked(() => socket.SendAsync(frame, WebSocketMessageType.Binary, true, default));
    }

    /// <summary>Sends the last message (ERROR or ROUTE_CLOSED) and closes; later calls do nothing.</summary>
    public async Task End(M2MCode code, int? port, ReadOnlyMemory<byte> data)
    {
        if (Interlocked.Exchange(ref ended, 1) == 1)
            return;
        await Send(code, port, data);
        await Locked(() => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default));
        closing.CancelAfter(TimeSpan.FromSeconds(5));
    }

    public Task Fail(string message) => End(M2MCode.Error, null, Encoding.UTF8.GetBytes(message));

    /// <summary>Runs one send or close at a time, and only while the socket may still send.</summary>
    async Task Locked(Func<Task> action)
    {
        await sendLock.WaitAsync();
        try
        {
            if (socket.State is WebSocketState.Open or WebSocketState.CloseReceived)
                await action();
        }
        catch (Exception e) when (e is WebSocketException or ObjectDisposedException or IOException) { }
        finally { sendLock.Release(); }
    }

    public void Dispose()
    {
        Volatile.Write(ref disposed, 1);
        foreach (var route in routes.Values)
            route.Close();
    }
}

/// <summary>
/// The device side of one route; as it is, the remote-file service, whose stand-in devices send
/// no data. Output waits until PORT_OPENED has gone out.
/// </summary>
public class Route(Session session, int port)
{
    public readonly int Port = port;
    protected readonly Session Session = session;
    readonly TaskCompletionSource opened = new(TaskCreationOptions.RunContinuationsAsynchronously);

    protected Task WhenOpened => opened.Task;
    public void MarkOpened() => opened.TrySetResult();

    public virtual void Start() { }
    public virtual Task Input(ReadOnlyMemory<byte> data) => Task.CompletedTask;
    public virtual void Control(string json) { }

    /// <summary>Ends the service; output still waiting is let go and finds no socket.</summary>
    public virtual void Close() => MarkOpened();

    /// <summary>
    /// Sends what from yields as ROUTE_DATA, a line a frame when byLine (as a device's terminal
    /// sends it); at its end ROUTE_CLOSED when closeAtEnd.
    /// </summary>
    protected async Task Pump(Stream from, bool closeAtEnd, bool byLine = false)
    {
        var buffer = new byte[16 * 1024];
        var burst = new MemoryStream();
        await WhenOpened;
        try
        {
            var read = from.ReadAsync(buffer).AsTask();
            int count;
            while ((count = await read) > 0)
            {
                burst.Write(buffer, 0, count);
                read = from.ReadAsync(buffer).AsTask();
                // A device's terminal is reached over a network, where what its shell writes in
                // quick succession travels together: output is held until the shell has been
                // quiet for 50 ms (or 16 KiB have gathered), so that an echoed line and its line
                // end are not sent apart, as a single read on loopback can leave them.
                if (byLine && burst.Length < buffer.Length && await Task.WhenAny(read, Task.Delay(50)) == read && await read > 0)
                    continue;
                var data = burst.ToArray();
                burst.SetLength(0);
                int start = 0;
                for (int i = 0; byLine && i < data.Length - 1; i++)
                {
                    if (data[i] != (byte)'\n') continue;
                    await Session.Send(M2MCode.RouteData, Port, data.AsMemory(start, i + 1 - start));
                    start = i + 1;
                }
                await Session.Send(M2MCode.RouteData, Port, data.AsMemory(start));
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or SocketException) { }
        if (closeAtEnd)
            await Session.End(M2MCode.RouteClosed, Port, default);
    }
}

public sealed class EchoRoute(Session session, int port) : Route(session, port)
{
    public override async Task Input(ReadOnlyMemory<byte> data)
    {
        await WhenOpened;
        await Session.Send(M2MCode.RouteData, Port, data);
    }
}

public sealed class TcpRoute(Session session, int port, int remotePort) : Route(session, port)
{
    readonly TcpClient client = new();
    Task connected;

    public override void Start()
    {
        connected = client.ConnectAsync(IPAddress.Loopback, remotePort);
        _ = Run();
    }

    async Task Run()
    {
        try { await connected; }
        catch (Exception e)
        {
            await WhenOpened;
            await Session.Fail($"Cannot connect to port {remotePort} on the device: {e.Message}");
            return;
        }
        await Pump(client.GetStream(), true);
    }

    public override async Task Input(ReadOnlyMemory<byte> data)
    {
        try
        {
            await connected;
            await client.GetStream().WriteAsync(data);
        }
        catch (Exception e) when (e is SocketException or IOException or ObjectDisposedException or InvalidOperationException) { }
    }

    public override void Close()
    {
        base.Close();
        client.Dispose();
    }
}

/// <summary>A bash shell under a pseudo-terminal made by util-linux script, in a fresh home.</summary>
public sealed class TerminalRoute(Session session, int port) : Route(session, port)
{
    const string Prompt = "user@device:~$ ";
    Process process;
    string home;
    Task writing = Task.CompletedTask;

    public override void Start()
    {
        home = Directory.CreateTempSubdirectory("device-home-").FullName;
        var info = new ProcessStartInfo("script")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            UseShellExecute = false, WorkingDirectory = home,
        };
        // script runs the command with $SHELL -c; a non-interactive bash there drops PS1 from the
        // environment, so the command sets it again for the interactive shell.
        foreach (var arg in new[] { "-qfc", $"exec env PS1='{Prompt}' bash --norc -i", "/dev/null" })
            info.ArgumentList.Add(arg);
        info.Environment["PS1"] = Prompt;
        info.Environment["TERM"] = "xterm";
        info.Environment["HOME"] = home;
        try { process = Process.Start(info); }
        catch (Exception e)
        {
            _ = WhenOpened.ContinueWith(_ => Session.Fail($"Cannot start a shell: {e.Message}"));
            return;
        }
        _ = Pump(process.StandardError.BaseStream, false);
        _ = Run();
    }

    async Task Run()
    {
        await Pump(process.StandardOutput.BaseStream, true, true);
        await process.WaitForExitAsync();
        try { Directory.Delete(home, true); } catch (IOException) { }
    }

    /// <summary>
    /// Input reaches the shell 100 ms after it arrives, in order, as it reaches a device across a
    /// network: a command sent on the echo of the one before finds the shell back at its prompt,
    /// where on loopback it could come while that one still runs and be echoed early as typeahead.
    /// </summary>
    public override Task Input(ReadOnlyMemory<byte> data)
    {
        if (process != null)
            writing = Write(writing, Task.Delay(100), data);
        return Task.CompletedTask;
    }

    async Task Write(Task before, Task due, ReadOnlyMemory<byte> data)
    {
        await before;
        await due;
        try
        {
            await process.StandardInput.BaseStream.WriteAsync(data);
            await process.StandardInput.BaseStream.FlushAsync();
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException) { }
    }

    /// <summary>window_resize {"size": [rows, cols]} sets the size of the shell's terminal.</summary>
    public override void Control(string json)
    {
        try
        {
            var message = JsonNode.Parse(json);
            if ((string)message?["type"] != "window_resize" || message["size"] is not JsonArray { Count: 2 } size)
                return;
            // The shell is script's child; its stdin is the pseudo-terminal that script made.
            var shell = File.ReadAllText($"/proc/{process.Id}/task/{process.Id}/children").Split(' ', StringSplitOptions.RemoveEmptyEntries)[0];
            using var stty = Process.Start("stty", new[] { "-F", $"/proc/{shell}/fd/0", "rows", $"{(int)size[0]}", "cols", $"{(int)size[1]}" });
            stty.WaitForExit(2000);
        }
        catch (Exception e)
        {
            Console.WriteLine($"Route {Port}: control message not applied: {e.Message}");
        }
    }

    public override void Close()
    {
        base.Close();
        try { process?.Kill(entireProcessTree: true); }
        catch (InvalidOperationException) { }
    }
}

// Stand-in for the speech server (REST API and STOMP over websocket) and for the UNI-Login and WAYF
// sign-in services, which can't be had here. It serves every route on localhost:8081 (API) and
// localhost:80 (website, socket). The accounts it accepts are given as user:password arguments.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;

const string Website = "http://localhost/";
var accounts = args.Select(a => a.Split(':', 2)).ToDictionary(a => a[0], a => a[1]);
var tokens = new ConcurrentDictionary<string, string>();        // pairing token -> user
var codes = new ConcurrentDictionary<string, string>();         // 6-digit code -> pairing token
var signedIn = new ConcurrentDictionary<string, bool>();        // "unilogin:user" or "wayf:user", validated
var wayfTokens = new ConcurrentDictionary<string, string>();    // WAYF token -> user
var subscribers = new ConcurrentDictionary<StompSession, bool>();
var secret = RandomNumberGenerator.GetHexString(32);

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls("http://localhost:8081", "http://localhost:80");
var app = builder.Build();
app.UseWebSockets();

string Sign(string user, string timestamp) =>
    Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(timestamp + secret + user)));
bool PasswordIsRight(User u) => accounts.TryGetValue(u.username ?? "", out var p) && p == u.password;
IResult NewToken(string user)
{
    var token = Guid.NewGuid().ToString();
    tokens[token] = user;
    return Results.Json(new { uuid = token });
}
// Signs in any user name typed into this form with no password, unlike UNI-Login and WAYF, which
// check the user's credentials before redirecting back.
IResult Form(string service) => Results.Content(
    $"<form><p>{service} (stand-in)</p><input name=\"user\"><button>Log ind</button></form>", "text/html");

app.MapPost("/api/token", (User u) => PasswordIsRight(u) ? NewToken(u.username!) : Results.Unauthorized());
app.MapPost("/api/totp", (Token t) =>
{
    if (t.uuid == null || !tokens.ContainsKey(t.uuid)) return Results.Unauthorized();
    foreach (var old in codes.Where(c => c.Value == t.uuid)) codes.TryRemove(old.Key, out _);
    string code;
    do code = RandomNumberGenerator.GetInt32(1000000).ToString("D6"); while (!codes.TryAdd(code, t.uuid));
    return Results.Json(new { totp = code });
});

app.MapGet("/auth/unilogin", (string? user) =>
{
    if (string.IsNullOrEmpty(user)) return Form("UNI-Login");
    var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
    return Results.Redirect($"{Website}#/login?user={Uri.EscapeDataString(user)}&timestamp={timestamp}&auth={Sign(user, timestamp)}");
});
app.MapGet("/api/unilogin/validate", (string user, string timestamp, string auth) =>
{
    if (auth != Sign(user, timestamp)) return false;
    signedIn["unilogin:" + user] = true;
    return true;
});
app.MapPost("/api/unilogin/token", (User u) =>
    signedIn.ContainsKey("unilogin:" + u.username) || (!string.IsNullOrEmpty(u.password) && PasswordIsRight(u))
        ? NewToken(u.username!) : Results.Unauthorized());

app.MapGet("/auth/wayf", (string? user) =>
{
    if (string.IsNullOrEmpty(user)) return Form("WAYF");
    var token = RandomNumberGenerator.GetHexString(32);
    wayfTokens[token] = user;
    return Results.Redirect($"{Website}#/login?wayfToken={token}&wayfUsername={Uri.EscapeDataString(user)}");
});
app.MapGet("/api/wayf/validate", (string token) =>
{
    if (!wayfTokens.TryRemove(token, out var user)) return false;
    signedIn["wayf:" + user] = true;
    return true;
});
app.MapPost("/api/wayf/token", (User u) =>
    signedIn.ContainsKey("wayf:" + u.username) ? NewToken(u.username!) : Results.Unauthorized());

// The phone's side: the text goes to the client subscribed for the token that the code is bound to.
app.MapPost("/api/speech", async (Speech s) =>
{
    if (s.totp == null || !codes.TryGetValue(s.totp, out var token)) return Results.NotFound();
    int sent = 0;
    foreach (var session in subscribers.Keys.Where(c => c.Token == token))
    {
        try { await session.Send($"MESSAGE\ndestination:{session.Destination}\nsubscription:{session.SubscriptionId}\nmessage-id:{Guid.NewGuid()}\ncontent-type:text/plain;charset=utf-8\n\n{s.text}"); sent++; }
        catch (Exception) { subscribers.TryRemove(session, out _); }
    }
    return sent > 0 ? Results.Ok() : Results.NotFound();
});

app.Map("/api/speech/websocket", async (HttpContext context) =>
{
    if (!context.WebSockets.IsWebSocketRequest) { context.Response.StatusCode = 400; return; }
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    var session = new StompSession(socket);
    try
    {
        while (await session.Receive() is string frame)
        {
            var lines = frame.Split('\n');
            var headers = new Dictionary<string, string>();
            foreach (var h in lines.Skip(1).TakeWhile(l => l != "").Select(l => l.Split(':', 2)).Where(h => h.Length == 2))
                headers.TryAdd(h[0], h[1]);
            switch (lines[0])
            {
                case "CONNECT":
                case "STOMP":
                    if (!tokens.ContainsKey(headers.GetValueOrDefault("passcode", "")))
                    {
                        await session.Send("ERROR\nmessage:unknown pairing token\n\n");
                        return;
                    }
                    session.Token = headers["passcode"];
                    await session.Send("CONNECTED\nversion:1.2\n\n");
                    break;
                case "SUBSCRIBE":
                    if (session.Token == null || headers.GetValueOrDefault("destination") != "/topic/messages/queue/" + session.Token)
                    {
                        await session.Send("ERROR\nmessage:not allowed to subscribe there\n\n");
                        return;
                    }
                    session.Destination = headers["destination"];
                    session.SubscriptionId = headers.GetValueOrDefault("id", "0");
                    subscribers[session] = true;
                    break;
                case "DISCONNECT":
                    return;
            }
        }
    }
    catch (WebSocketException) { }
    finally { subscribers.TryRemove(session, out _); }
});

app.Run();

record User(string? username, string? password);
record Token(string? uuid);
record Speech(string? totp, string? text);

// One client's STOMP session: one frame per websocket message, sends one at a time.
class StompSession(WebSocket socket)
{
    private readonly SemaphoreSlim sending = new(1, 1);
    public string? Token, Destination, SubscriptionId;

    public async Task Send(string frame)
    {
        await sending.WaitAsync();
        try { await socket.SendAsync(Encoding.UTF8.GetBytes(frame + "\0"), WebSocketMessageType.Text, true, default); }
        finally { sending.Release(); }
    }

    public async Task<string?> Receive()
    {
        var buffer = new byte[4096];
        using var frame = new MemoryStream();
        ValueWebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer.AsMemory(), default);
            if (result.MessageType == WebSocketMessageType.Close) return null;
            frame.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);
        return Encoding.UTF8.GetString(frame.ToArray()).TrimEnd('\0').TrimStart('\n', '\r');
    }
}

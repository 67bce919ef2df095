// Stand-in for the game's servers (config/metadata hosts, CalmeTec API, S3, payments, websocket) on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

// Answers every host on one loopback port, taking the host name from the first path segment (for
// example /assets.example/x), so any first segment not matched below is treated as an S3 bucket.
int port = int.TryParse(Environment.GetEnvironmentVariable("ARBOR_SERVER_PORT"), out int env_port) ? env_port : 5480;
for (int i = 0; i + 1 < args.Length; i++)
{
	if (args[i] == "--port") port = int.Parse(args[i + 1]);
}
Server.config_dir = Path.GetFullPath(Environment.GetEnvironmentVariable("ARBOR_CONFIG_DIR") ?? Server.FindConfigDir());
Server.data_dir = Path.GetFullPath(Environment.GetEnvironmentVariable("ARBOR_SERVER_DATA") ?? "server_data");
Directory.CreateDirectory(Server.data_dir);
CalmeTec.Load();

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = new string[0] });
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(o => { o.Listen(IPAddress.Loopback, port); o.Limits.MaxRequestBodySize = null; });
var app = builder.Build();
app.UseWebSockets();
app.Use(async (HttpContext ctx, Func<Task> next) =>
{
	try { await next(); }
	catch (Exception e) { Console.WriteLine("error: " + e); if (!ctx.Response.HasStarted) ctx.Response.StatusCode = 500; }
	string note = ctx.Items.TryGetValue("note", out object n) ? " " + n : "";
	Console.WriteLine(ctx.Request.Method + " " + ctx.Request.Path + ctx.Request.QueryString + note + " -> " + ctx.Response.StatusCode);
});
app.Run(Server.Handle);
await app.StartAsync();
Console.WriteLine("listening on http://127.0.0.1:" + port);
Console.WriteLine("config " + Server.config_dir + (Directory.Exists(Server.config_dir) ? "" : " (missing!)") + ", data " + Server.data_dir);
await app.WaitForShutdownAsync();

static class Server
{
	public static string config_dir;
	public static string data_dir;

	public static string FindConfigDir()
	{
		for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
		{
			if (File.Exists(Path.Combine(dir.FullName, "config", "game_metadata.json"))) return Path.Combine(dir.FullName, "config");
		}
		return "config";
	}

	public static async Task Handle(HttpContext ctx)
	{
		string path = ctx.Request.Path.Value ?? "/";
		string[] parts = path.TrimStart('/').Split('/', 2);
		string host = parts[0];
		string rest = parts.Length > 1 ? parts[1] : "";
		string method = ctx.Request.Method;

		if (host == "_test")
		{
			if (method == "POST" && rest == "set_premium_currency") await Reply(ctx, CalmeTec.SetPremiumCurrency(await ReadJson(ctx)));
			else ctx.Response.StatusCode = 404;
		}
		else if (host.EndsWith(".example") && ctx.WebSockets.IsWebSocketRequest) await WebSocketSession(ctx, path);
		else if (host == "calmetec-api.example")
		{
			if (method == "POST" && rest == "default") await Reply(ctx, CalmeTec.Handle(await ReadJson(ctx)));
			else ctx.Response.StatusCode = 404;
		}
		else if (host == "metadata-cdn.example") await ServeFile(ctx, rest == "game_metadata.json" ? ConfigFile(rest) : null);
		else if (host == "assets.example") await ServeFile(ctx, SharedAsset(rest));
		else if (host == "payments.example") await Payments(ctx, rest);
		else if (host == "api.stripe.com") await Reply(ctx, CalmeTec.Stripe(method, rest));
		else if (host.EndsWith(".example"))
		{
			int at = ("/" + rest).IndexOf("/assets/");
			await ServeFile(ctx, at < 0 ? null : ConfigFile(("/" + rest).Substring(at + 8)));
		}
		else await S3(ctx, host, rest);
	}

	// A flat file name under config/, or null when it is not a plain name or does not exist.
	public static string ConfigFile(string key)
	{
		if (key == "" || key != Path.GetFileName(key) || key == "..") return null;
		string file = Path.Combine(config_dir, key);
		return File.Exists(file) ? file : null;
	}

	// /assets.example/<shortcode>/<file>: config/<file>, else the newest S3 upload of <shortcode>/<file> (the lab uploads card data there).
	static string SharedAsset(string rest)
	{
		string file = ConfigFile(Path.GetFileName(rest));
		if (file != null || !rest.Contains('/') || rest.Contains("..")) return file;
		string s3_root = Path.Combine(data_dir, "s3");
		if (!Directory.Exists(s3_root)) return null;
		DateTime newest = DateTime.MinValue;
		foreach (string bucket in Directory.GetDirectories(s3_root))
		{
			string candidate = Path.Combine(bucket, rest);
			if (File.Exists(candidate) && File.GetLastWriteTimeUtc(candidate) > newest) { file = candidate; newest = File.GetLastWriteTimeUtc(candidate); }
		}
		return file;
	}

	static async Task ServeFile(HttpContext ctx, string file)
	{
		if (file == null) { ctx.Response.StatusCode = 404; return; }
		if (ctx.Request.Method != "GET" && ctx.Request.Method != "HEAD") { ctx.Response.StatusCode = 405; return; }
		ctx.Response.ContentType = ContentType(file);
		byte[] data = await File.ReadAllBytesAsync(file);
		ctx.Response.ContentLength = data.Length;
		if (ctx.Request.Method == "GET") await ctx.Response.Body.WriteAsync(data);
	}

	static string ContentType(string file)
	{
		switch (Path.GetExtension(file).ToLowerInvariant())
		{
			case ".json": return "application/json";
			case ".png": return "image/png";
			case ".ogg": return "audio/ogg";
			case ".yarn": case ".txt": return "text/plain; charset=utf-8";
			case ".html": return "text/html; charset=utf-8";
			default: return "application/octet-stream";
		}
	}

	public static async Task<JsonNode> ReadJson(HttpContext ctx)
	{
		using var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8);
		string text = await reader.ReadToEndAsync();
		try { return JsonNode.Parse(text); } catch (Exception) { return null; }
	}

	public static async Task Reply(HttpContext ctx, (int status, string body, string note) r)
	{
		ctx.Response.StatusCode = r.status;
		if (r.note != null) ctx.Items["note"] = r.note;
		ctx.Response.ContentType = r.body.StartsWith("<") ? "text/html; charset=utf-8" : "application/json";
		await ctx.Response.WriteAsync(r.body);
	}

	// S3, path style: PUT stores /<bucket>/<key> under <data>/s3/, GET/HEAD read it back.
	static async Task S3(HttpContext ctx, string bucket, string key)
	{
		// No request signature is verified and any bucket name is accepted, while S3 rejects a
		// request whose signature does not match and answers NoSuchBucket for a bucket that does
		// not exist.
		if (bucket == "" || key == "" || bucket == ".." || Array.IndexOf(key.Split('/'), "..") >= 0)
		{
			await Reply(ctx, (400, "{\"error\":\"bad bucket or key\"}", null));
			return;
		}
		string file = Path.Combine(data_dir, "s3", bucket, key);
		if (ctx.Request.Method == "PUT")
		{
			var body = new MemoryStream();
			await ctx.Request.Body.CopyToAsync(body);
			byte[] data = body.ToArray();
			string sha = ctx.Request.Headers["x-amz-content-sha256"].ToString();
			if (sha.StartsWith("STREAMING-") || ctx.Request.Headers.ContentEncoding.ToString().Contains("aws-chunked")) data = DecodeAwsChunked(data);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			await File.WriteAllBytesAsync(file, data);
			ctx.Response.Headers.ETag = "\"" + Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant() + "\"";
			ctx.Items["note"] = data.Length + " bytes";
			ctx.Response.StatusCode = 200;
			return;
		}
		if ((ctx.Request.Method == "GET" || ctx.Request.Method == "HEAD") && File.Exists(file))
		{
			ctx.Response.Headers.ETag = "\"" + Convert.ToHexString(MD5.HashData(await File.ReadAllBytesAsync(file))).ToLowerInvariant() + "\"";
			await ServeFile(ctx, file);
			return;
		}
		// DELETE and every other method besides PUT, GET and HEAD fall through to this NoSuchKey
		// 404, whereas S3 answers a DELETE with 204 even when the key is absent.
		ctx.Response.StatusCode = 404;
		ctx.Response.ContentType = "application/xml";
		await ctx.Response.WriteAsync("<Error><Code>NoSuchKey</Code><Message>The specified key does not exist.</Message></Error>");
	}

	// The AWS SDK's aws-chunked body: "<hex size>[;chunk-signature=...]\r\n<data>\r\n" ... "0;...\r\n" then optional trailers.
	static byte[] DecodeAwsChunked(byte[] b)
	{
		var output = new MemoryStream();
		int i = 0;
		while (i < b.Length)
		{
			int eol = i;
			while (eol + 1 < b.Length && !(b[eol] == '\r' && b[eol + 1] == '\n')) eol++;
			if (eol + 1 >= b.Length) break;
			// Chunk signatures and any trailing checksums are skipped without being checked,
			// unlike S3, which verifies each chunk signature of a streaming upload.
			int size = Convert.ToInt32(Encoding.ASCII.GetString(b, i, eol - i).Split(';')[0].Trim(), 16);
			i = eol + 2;
			if (size == 0) break;
			output.Write(b, i, Math.Min(size, b.Length - i));
			i += size + 2;
		}
		return output.ToArray();
	}

	// payments.example: the payment page never takes money; anything else answers unpaid.
	static async Task Payments(HttpContext ctx, string rest)
	{
		if (ctx.Request.Method == "GET" && rest.EndsWith(".html"))
		{
			string price = WebUtility.HtmlEncode(ctx.Request.Query["price_id"].ToString());
			await Reply(ctx, (200, "<html><body><h1>Payment not completed</h1><p>Billing is disabled on this server; nothing was charged for " + price + ".</p><p>status: unpaid</p></body></html>", "unpaid"));
			return;
		}
		await Reply(ctx, (402, "{\"status\":\"requires_payment_method\",\"paid\":false}", "unpaid"));
	}

	// Websocket on /<host>.example/...: a JSON welcome, then every text message is echoed.
	static async Task WebSocketSession(HttpContext ctx, string path)
	{
		using WebSocket ws = await ctx.WebSockets.AcceptWebSocketAsync();
		Console.WriteLine("WS open " + path);
		var welcome = new JsonObject { ["type"] = "welcome", ["server"] = "arbor stand-in", ["path"] = path, ["time"] = DateTime.UtcNow.ToString("o") };
		await ws.SendAsync(Encoding.UTF8.GetBytes(welcome.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
		var buffer = new byte[16384];
		var message = new MemoryStream();
		while (ws.State == WebSocketState.Open)
		{
			WebSocketReceiveResult r;
			try { r = await ws.ReceiveAsync(buffer, CancellationToken.None); }
			catch (WebSocketException) { break; }
			if (r.MessageType == WebSocketMessageType.Close)
			{
				await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
				break;
			}
			message.Write(buffer, 0, r.Count);
			if (!r.EndOfMessage) continue;
			if (r.MessageType == WebSocketMessageType.Text)
			{
				Console.WriteLine("WS echo " + Encoding.UTF8.GetString(message.ToArray()));
				await ws.SendAsync(message.ToArray(), WebSocketMessageType.Text, true, CancellationToken.None);
			}
			message.SetLength(0);
		}
		Console.WriteLine("WS closed " + path);
	}
}

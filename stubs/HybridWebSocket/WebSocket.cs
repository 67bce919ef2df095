// Stand-in for HybridWebSocket: WebSocket over System.Net.WebSockets.ClientWebSocket, events raised from a background receive loop.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ClientWebSocket = System.Net.WebSockets.ClientWebSocket;
using NetState = System.Net.WebSockets.WebSocketState;
using WebSocketMessageType = System.Net.WebSockets.WebSocketMessageType;
using WebSocketCloseStatus = System.Net.WebSockets.WebSocketCloseStatus;

namespace HybridWebSocket
{
	public delegate void WebSocketOpenEventHandler();
	public delegate void WebSocketMessageEventHandler(byte[] data);
	public delegate void WebSocketErrorEventHandler(string errorMsg);
	public delegate void WebSocketCloseEventHandler(WebSocketCloseCode closeCode);

	public enum WebSocketState { Connecting, Open, Closing, Closed }

	public enum WebSocketCloseCode
	{
		NotSet = 0, Normal = 1000, Away = 1001, ProtocolError = 1002, UnsupportedData = 1003, Undefined = 1004,
		NoStatus = 1005, Abnormal = 1006, InvalidData = 1007, PolicyViolation = 1008, TooBig = 1009,
		MandatoryExtension = 1010, ServerError = 1011, TlsHandshakeFailure = 1015
	}

	public static class WebSocketFactory
	{
		/// <summary>
		/// Unlike HybridWebSocket's factory, which uses the address as given, this stub may reroute
		/// it through MapUrl.
		/// </summary>
		public static WebSocket CreateInstance(string url)
		{
			return new WebSocket(MapUrl(url));
		}

		// Hosts ending in ".example" go to ARBOR_SERVER (when set) as <server>/<host><path and query>, http -> ws, https -> wss.
		public static Uri MapUrl(string url)
		{
			var uri = new Uri(url);
			if (uri.Scheme != "ws" && uri.Scheme != "wss")
				throw new ArgumentException("Unsupported websocket scheme: " + url);
			string server = Environment.GetEnvironmentVariable("ARBOR_SERVER");
			if (string.IsNullOrWhiteSpace(server) || !uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
				return uri;
			var target = new UriBuilder(server.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery);
			target.Scheme = target.Scheme == "https" ? "wss" : target.Scheme == "http" ? "ws" : target.Scheme;
			return target.Uri;
		}
	}

	public class WebSocket
	{
		public event WebSocketOpenEventHandler OnOpen;
		public event WebSocketMessageEventHandler OnMessage;
		public event WebSocketErrorEventHandler OnError;
		public event WebSocketCloseEventHandler OnClose;

		readonly Uri uri;
		readonly ClientWebSocket socket = new ClientWebSocket();
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly object send_lock = new object();
		volatile WebSocketState state = WebSocketState.Connecting;
		bool started;

		public WebSocket(Uri uri)
		{
			this.uri = uri;
		}

		public WebSocketState GetState()
		{
			return state;
		}

		public void Connect()
		{
			if (started)
				throw new InvalidOperationException("WebSocket.Connect may be called once.");
			started = true;
			state = WebSocketState.Connecting;
			Task.Run(Run);
		}

		public void Close()
		{
			if (state == WebSocketState.Closed || state == WebSocketState.Closing)
				return;
			bool was_open = state == WebSocketState.Open;
			state = WebSocketState.Closing;
			if (!was_open || !started)
			{
				cancel.Cancel();
				if (!started)
					state = WebSocketState.Closed;
				return;
			}
			Task.Run(async () =>
			{
				try { await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); }
				catch (Exception) { cancel.Cancel(); }
			});
		}

		public void Send(byte[] data)
		{
			if (state != WebSocketState.Open)
				throw new InvalidOperationException("WebSocket is not open (state " + state + ").");
			lock (send_lock)
				socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, cancel.Token).GetAwaiter().GetResult();
		}

		async Task Run()
		{
			WebSocketCloseCode code = WebSocketCloseCode.Abnormal;
			try
			{
				await socket.ConnectAsync(uri, cancel.Token);
				state = WebSocketState.Open;
				OnOpen?.Invoke();
				var buffer = new byte[8192];
				var message = new MemoryStream();
				while (true)
				{
					var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel.Token);
					if (result.MessageType == WebSocketMessageType.Close)
					{
						code = socket.CloseStatus.HasValue ? (WebSocketCloseCode)(int)socket.CloseStatus.Value : WebSocketCloseCode.NoStatus;
						if (socket.State == NetState.CloseReceived)
							await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
						break;
					}
					message.Write(buffer, 0, result.Count);
					if (result.EndOfMessage)
					{
						byte[] data = message.ToArray();
						message.SetLength(0);
						OnMessage?.Invoke(data);
					}
				}
			}
			catch (Exception e)
			{
				if (!cancel.IsCancellationRequested)
					OnError?.Invoke(e.Message);
				else
					code = WebSocketCloseCode.Normal;
			}
			state = WebSocketState.Closed;
			socket.Dispose();
			OnClose?.Invoke(code);
		}
	}
}

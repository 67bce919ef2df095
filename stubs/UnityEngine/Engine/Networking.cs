// Stand-in for Unity: UnityWebRequest and WWW doing real HTTP through HttpClient; the game's hosts are mapped onto the stand-in server (Settings.MapUrl).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal byte[] bytes;
		public byte[] data { get { return bytes; } }
		public string text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }
		public void Dispose() { }
	}
	public class DownloadHandlerBuffer : DownloadHandler { }
	public class DownloadHandlerTexture : DownloadHandler
	{
		public DownloadHandlerTexture() { }
		public DownloadHandlerTexture(bool readable) { }
		public Texture2D texture
		{
			get
			{
				var tex = new Texture2D(2, 2);
				return bytes != null && tex.LoadImage(bytes) ? tex : null;
			}
		}
		public static Texture2D GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerTexture)?.texture; }
	}
	public class DownloadHandlerAudioClip : DownloadHandler
	{
		readonly string url;
		public DownloadHandlerAudioClip(string url, AudioType type) { this.url = url; }
		public AudioClip audioClip { get { return bytes == null ? null : AudioClip.FromData(System.IO.Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath), bytes); } }
		public bool streamAudio { get; set; }
		public bool compressed { get; set; }
		public static AudioClip GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip; }
	}

	public class UploadHandler : IDisposable
	{
		internal byte[] payload;
		public string contentType { get; set; }
		public void Dispose() { }
	}
	public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { payload = data; } }

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
		static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		public string url;
		public string method = "GET";
		public int timeout;
		public DownloadHandler downloadHandler;
		public UploadHandler uploadHandler;
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		volatile bool done;
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public Result result { get; private set; }
		public bool isDone { get { return done; } }
		public bool isNetworkError { get { return result == Result.ConnectionError; } }
		public bool isHttpError { get { return result == Result.ProtocolError; } }
		/// <summary>
		/// Only 0 or 1 here; Unity reports partial progress while downloading.
		/// </summary>
		public float downloadProgress { get { return done ? 1f : 0f; } }

		public UnityWebRequest(string url, string method = "GET") { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler download, UploadHandler upload) : this(url, method) { downloadHandler = download; uploadHandler = upload; }

		public static UnityWebRequest Get(string url) { return new UnityWebRequest(url, "GET", new DownloadHandlerBuffer(), null); }
		public static UnityWebRequest Post(string url, string data)
		{
			return new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(data ?? ""))) { contentType = "application/x-www-form-urlencoded" });
		}
		public static UnityWebRequest Post(string url, WWWForm form)
		{
			return new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(form.data) { contentType = "application/x-www-form-urlencoded" });
		}

		public void SetRequestHeader(string name, string value) { headers[name] = value; }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var op = new UnityWebRequestAsyncOperation { webRequest = this };
			if (downloadHandler == null) downloadHandler = new DownloadHandlerBuffer();
			// The request is sent by HttpClient on a thread-pool task rather than by Unity's web
			// request system, and isDone turns true when that task ends.
			Task.Run(() => Send()).ContinueWith(_ => { done = true; op.done = true; });
			return op;
		}

		async Task Send()
		{
			using (var cts = new CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : Timeout.InfiniteTimeSpan))
			{
				try
				{
					if (url.StartsWith("file:"))
					{
						string path = "/" + url.Substring(5).TrimStart('/');
						if (System.IO.File.Exists(path)) { downloadHandler.bytes = System.IO.File.ReadAllBytes(path); responseCode = 200; result = Result.Success; }
						else { result = Result.ConnectionError; error = "Cannot connect to destination host"; }
						return;
					}
					// Hosts are rewritten by Settings.MapUrl, so the request goes wherever that
					// mapping sends it and not always to the URL given, unlike Unity.
					var msg = new HttpRequestMessage(new HttpMethod(method), Settings.MapUrl(url));
					if (uploadHandler != null)
					{
						msg.Content = new ByteArrayContent(uploadHandler.payload ?? new byte[0]);
						string ct = uploadHandler.contentType;
						if (headers.TryGetValue("Content-Type", out var h)) ct = h;
						if (!string.IsNullOrEmpty(ct)) msg.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
					}
					foreach (var p in headers)
						if (p.Key != "Content-Type") msg.Headers.TryAddWithoutValidation(p.Key, p.Value);
					using (var resp = await client.SendAsync(msg, cts.Token))
					{
						responseCode = (long)resp.StatusCode;
						downloadHandler.bytes = await resp.Content.ReadAsByteArrayAsync(cts.Token);
						if (responseCode >= 400) { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase; }
						else result = Result.Success;
					}
				}
				catch (OperationCanceledException) { result = Result.ConnectionError; error = "Request timeout"; responseCode = 0; }
				catch (HttpRequestException) { result = Result.ConnectionError; error = "Cannot connect to destination host"; responseCode = 0; }
				catch (Exception ex) { result = Result.ConnectionError; error = ex.Message; responseCode = 0; }
			}
		}

		public void Dispose() { }
	}

	public static class UnityWebRequestMultimedia
	{
		public static UnityWebRequest GetAudioClip(string uri, AudioType type) { return new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(uri, type), null); }
	}
}

namespace UnityEngine
{
	using UnityEngine.Networking;

	public class WWWForm
	{
		readonly List<string> fields = new List<string>();
		/// <summary>
		/// This stub has no AddField, so fields stays empty and data is always an empty byte array,
		/// whereas Unity's WWWForm carries the added fields.
		/// </summary>
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly UnityWebRequest request;
		public override bool keepWaiting { get { return !request.isDone; } }
		public string text { get { return request.downloadHandler.text; } }
		public void Dispose() { }
	}
}

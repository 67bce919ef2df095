// Stand-in for Unity: assets (TextAsset, Texture2D, Sprite, AudioClip), Resources and AudioSource. Art and audio are placeholders that keep their real size and length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public string text { get { return Encoding.UTF8.GetString(data); } }
		public override string ToString() { return text; }
	}

	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
	public enum SpriteMeshType { FullRect, Tight }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		internal byte[] encoded;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		/// <summary>Reads the image's size from its PNG or JPEG header; the pixels stay a placeholder.</summary>
		public bool LoadImage(byte[] data, bool mark_non_readable = false)
		{
			if (!ImageSize(data, out int w, out int h)) return false;
			width = w; height = h; encoded = data;
			return true;
		}
		/// <summary>
		/// Unity encodes the texture's pixels. This stub returns the loaded bytes unchanged when
		/// they are a PNG, and otherwise a blank transparent PNG of the texture's size.
		/// </summary>
		public byte[] EncodeToPNG() { return encoded != null && ImageSize(encoded, out _, out _) && encoded[0] == 0x89 ? encoded : BlankPng(width, height); }

		internal static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24) return false;
			if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d[0] == 0xFF && d[1] == 0xD8)
				for (int i = 2; i + 9 < d.Length;)
				{
					if (d[i] != 0xFF) { i++; continue; }
					byte marker = d[i + 1];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6]; w = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + ((d[i + 2] << 8) | d[i + 3]);
				}
			return false;
		}

		static uint Crc(IEnumerable<byte> data)
		{
			uint c = 0xFFFFFFFF;
			foreach (byte b in data) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
			return c ^ 0xFFFFFFFF;
		}

		/// <summary>A valid, fully transparent PNG of the given size.</summary>
		internal static byte[] BlankPng(int w, int h)
		{
			w = Math.Max(1, w); h = Math.Max(1, h);
			var raw = new MemoryStream();
			using (var z = new System.IO.Compression.ZLibStream(raw, System.IO.Compression.CompressionLevel.Fastest, true))
			{
				var row = new byte[1 + w * 4];
				for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
			void Chunk(string type, byte[] body)
			{
				byte[] len = BitConverter.GetBytes(body.Length); Array.Reverse(len); png.Write(len);
				byte[] tb = Encoding.ASCII.GetBytes(type); png.Write(tb); png.Write(body);
				byte[] crc = BitConverter.GetBytes(Crc(tb.Concat(body))); Array.Reverse(crc); png.Write(crc);
			}
			byte[] ihdr = new byte[13];
			ihdr[0] = (byte)(w >> 24); ihdr[1] = (byte)(w >> 16); ihdr[2] = (byte)(w >> 8); ihdr[3] = (byte)w;
			ihdr[4] = (byte)(h >> 24); ihdr[5] = (byte)(h >> 16); ihdr[6] = (byte)(h >> 8); ihdr[7] = (byte)h;
			ihdr[8] = 8; ihdr[9] = 6;
			Chunk("IHDR", ihdr); Chunk("IDAT", raw.ToArray()); Chunk("IEND", new byte[0]);
			return png.ToArray();
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		/// <summary>
		/// Always reports success; Unity allocates the texture on the GPU here.
		/// </summary>
		public bool Create() { return true; }
		/// <summary>No GPU memory stands behind this texture, so there is nothing to free.</summary>
		public void Release() { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Bounds bounds { get { return new Bounds(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit, 0), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)); } }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixels_per_unit = 100f, uint extrude = 0, SpriteMeshType mesh_type = SpriteMeshType.Tight, Vector4 border = default(Vector4), bool generate_fallback_physics_shape = false)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixels_per_unit, name = texture == null ? "" : texture.name };
		}
	}

	public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21 }

	public class AudioClip : Object
	{
		public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }
		public int samples { get; private set; }
		public int frequency { get; private set; } = 44100;
		public int channels { get; private set; } = 1;

		/// <summary>A placeholder clip with the length that the Ogg Vorbis or WAV data says.</summary>
		internal static AudioClip FromData(string name, byte[] d)
		{
			var clip = new AudioClip { name = name };
			if (d == null) return clip;
			if (d.Length > 44 && Encoding.ASCII.GetString(d, 0, 4) == "RIFF")
			{
				clip.channels = BitConverter.ToInt16(d, 22);
				clip.frequency = BitConverter.ToInt32(d, 24);
				int bytes_per_frame = Math.Max(1, (int)BitConverter.ToInt16(d, 32));
				clip.samples = (d.Length - 44) / bytes_per_frame;
			}
			else if (d.Length > 58 && Encoding.ASCII.GetString(d, 0, 4) == "OggS")
			{
				int v = IndexOf(d, Encoding.ASCII.GetBytes("\x01vorbis"), 0);
				if (v >= 0) { clip.channels = d[v + 11]; clip.frequency = BitConverter.ToInt32(d, v + 12); }
				int last = -1;
				for (int i = IndexOf(d, Encoding.ASCII.GetBytes("OggS"), 0); i >= 0; i = IndexOf(d, Encoding.ASCII.GetBytes("OggS"), i + 4)) last = i;
				if (last >= 0 && last + 14 <= d.Length) clip.samples = (int)Math.Max(0, BitConverter.ToInt64(d, last + 6));
			}
			return clip;
		}
		static int IndexOf(byte[] d, byte[] pattern, int from)
		{
			for (int i = from; i <= d.Length - pattern.Length; i++)
			{
				int k = 0;
				while (k < pattern.Length && d[i + k] == pattern[k]) k++;
				if (k == pattern.Length) return i;
			}
			return -1;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public bool bypassEffects, bypassListenerEffects, bypassReverbZones;
		bool playing;
		float started_at;
		void Awake() { if (playOnAwake && clip != null) Play(); }
		/// <summary>
		/// No sound is produced. isPlaying and time only count Time.time since Play, and a
		/// non-looping clip stops counting as playing once its length has passed, whereas Unity
		/// reports the real playback state.
		/// </summary>
		public bool isPlaying { get { return playing && clip != null && (loop || Time.time - started_at < clip.length); } }
		public float time
		{
			get { return clip == null || clip.length <= 0f ? 0f : (Time.time - started_at) % clip.length; }
			set { started_at = Time.time - value; }
		}
		public int timeSamples { get { return clip == null ? 0 : (int)(time * clip.frequency); } }
		public void Play() { playing = true; started_at = Time.time; }
		public void Stop() { playing = false; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		/// <summary>Stand-in only: the host registers the prefabs that Resources holds.</summary>
		public static void RegisterPrefab(string path, GameObject prefab) { prefabs[path] = prefab; }

		static string FindFile(string path)
		{
			string dir = Path.Combine(Settings.resources_path, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			string stem = Path.GetFileName(path);
			return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta") && !f.EndsWith(".cs"))
				.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == stem);
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		/// <summary>
		/// Unity loads from the built Resources folders. This stub returns a registered prefab
		/// first, then reads the first matching file under Settings.resources_path from disk and
		/// caches it per path and type.
		/// </summary>
		public static Object Load(string path, Type type)
		{
			if (prefabs.TryGetValue(path, out var prefab) && type.IsInstanceOfType(prefab)) return prefab;
			string key = path + "|" + type.Name;
			if (cache.TryGetValue(key, out var hit)) return hit;
			string file = FindFile(path);
			if (file == null) return null;
			byte[] data = File.ReadAllBytes(file);
			string ext = Path.GetExtension(file).ToLowerInvariant();
			string name = Path.GetFileNameWithoutExtension(file);
			Object result = null;
			if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
			{
				var tex = new Texture2D(1, 1) { name = name };
				tex.LoadImage(data);
				if (type == typeof(Sprite)) { var s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)); s.name = name; result = s; }
				else if (type.IsAssignableFrom(typeof(Texture2D))) result = tex;
			}
			else if (ext == ".ogg" || ext == ".wav" || ext == ".mp3")
			{
				// An MP3 gives a clip of length 0 here, because FromData only reads RIFF and OggS
				// headers.
				if (type.IsAssignableFrom(typeof(AudioClip))) result = AudioClip.FromData(name, data);
			}
			else if (ext == ".mat")
			{
				// Unity loads the saved material; this stub gives an empty Material with a null
				// shader.
				if (type.IsAssignableFrom(typeof(Material))) result = new Material((Shader)null) { name = name };
			}
			else if (type.IsAssignableFrom(typeof(TextAsset))) result = new TextAsset(data) { name = name };
			if (result != null) cache[key] = result;
			return result;
		}
	}

}

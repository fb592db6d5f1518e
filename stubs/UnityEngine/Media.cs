// Plain stand-in for the Unity engine: audio, camera, rendering and particle types as plain data
// holders. Nothing is drawn or heard; Texture2D keeps its pixels and encodes PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each audio, camera, light, renderer and texture setting as plain data. AudioSource
	/// measures play from EngineHost.time against the clip's length, and a renderer copies its
	/// shared material on first access to material. Texture2D holds a Color array that it writes
	/// out as a PNG of zlib-compressed rows, highest row index first.
	/// </summary>
	public class AudioClip : Object
	{
		public int samples;
		public int frequency = 44100;
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public class AudioSource : Behaviour
	{
		bool playing;
		double startedAt;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool ignoreListenerVolume { get; set; }

		// playing until the clip's length has gone by (scaled time), unless it loops
		public bool isPlaying
		{
			get
			{
				if (!playing || clip == null) return false;
				if (!loop && (EngineHost.time - startedAt) * Mathf.Abs(pitch) >= clip.length) playing = false;
				return playing;
			}
		}

		public void Play() { Play(0UL); }
		/// <summary>
		/// The delay is ignored here, so play starts at once; Unity waits that many samples first.
		/// </summary>
		public void Play(ulong delay)
		{
			if (clip == null) return;
			playing = true;
			startedAt = EngineHost.time;
		}
		public void Stop() { playing = false; }
		public void Pause() { playing = false; }
		/// <summary>
		/// Plays nothing and leaves isPlaying unchanged here, while Unity plays the clip.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.volume = volume;
			source.Play();
			Destroy(go, clip != null ? clip.length : 0f);
		}
	}

	public class Camera : Behaviour
	{
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public float aspect { get; set; } = (float)Screen.width / Screen.height;
		public Color backgroundColor { get; set; }
		public float fov { get; set; } = 60f;
		public RenderTexture targetTexture { get; set; }

		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera c = go.GetComponent<Camera>();
					if (c != null) return c;
				}
				return null;
			}
		}

		public void Render() { }

		// a ray through the screen point (pixels, origin bottom left) from the camera's position
		public Ray ScreenPointToRay(Vector3 position)
		{
			float tan = (float)Math.Tan(fov * 0.5f * Mathf.Deg2Rad);
			float x = (position.x / Screen.width * 2f - 1f) * tan * aspect;
			float y = (position.y / Screen.height * 2f - 1f) * tan;
			// Unlike Unity, the ray starts at the camera's position rather than on its near plane,
			// and the camera's rect is not applied to the screen point.
			return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
		}
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
	}

	public class Renderer : Component
	{
		Material shared, instance;
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get { return shared; } set { shared = value; instance = null; } }
		// the renderer's own copy of its material, made on first use
		public Material material
		{
			get
			{
				if (instance == null)
				{
					instance = shared != null ? (Material)shared.CloneAsset() : new Material();
					shared = instance;
				}
				return instance;
			}
			set { shared = value; instance = value; }
		}
		internal void ClearInstance() { instance = null; }
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		readonly List<Vector3> positions = new List<Vector3>();
		float startWidth, endWidth;
		public void SetPosition(int index, Vector3 position)
		{
			while (positions.Count <= index) positions.Add(Vector3.zero);
			positions[index] = position;
		}
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
	}

	public class ParticleEmitter : Component
	{
		public bool emit { get; set; } = true;
	}

	public class ParticleSystem : Component { }

	public class Material : Object
	{
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
		public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out Color c) ? c : Color.white; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { return offsets.TryGetValue(propertyName, out Vector2 o) ? o : Vector2.zero; }

		internal override Object CloneAsset()
		{
			Material copy = (Material)base.CloneAsset();
			copy.colors = new Dictionary<string, Color>(colors);
			copy.offsets = new Dictionary<string, Vector2>(offsets);
			return copy;
		}
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = Color.gray;
		public static Material skybox { get; set; }
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

	public class Texture : Object
	{
		internal int w, h;
		public virtual int width { get { return w; } }
		public virtual int height { get { return h; } }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture { w = width, h = height, name = "TempBuffer" }; }
		public static void ReleaseTemporary(RenderTexture temp) { Destroy(temp); }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		TextureFormat format;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			w = width; h = height; this.format = format;
			pixels = new Color[width * height];
		}

		// a texture made from downloaded bytes: its size from the PNG header when it is one
		internal static Texture2D FromBytes(byte[] data)
		{
			int width = 8, height = 8;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			return new Texture2D(width, height, TextureFormat.RGBA32, false);
		}

		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color; }
		public void Apply() { }
		// nothing is rendered: the area read comes out black
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, Color.black);
		}

		internal override Object CloneAsset()
		{
			Texture2D copy = (Texture2D)base.CloneAsset();
			copy.pixels = (Color[])pixels.Clone();
			return copy;
		}

		public byte[] EncodeToPNG()
		{
			bool alpha = format == TextureFormat.RGBA32;
			int channels = alpha ? 4 : 3;
			MemoryStream raw = new MemoryStream();
			for (int y = h - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < w; x++)
				{
					Color32 c = pixels[y * w + x];
					raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b);
					if (alpha) raw.WriteByte(c.a);
				}
			}
			MemoryStream compressed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) raw.WriteTo(z);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
			byte[] header = new byte[13];
			BigEndian(header, 0, w); BigEndian(header, 4, h);
			header[8] = 8; header[9] = (byte)(alpha ? 6 : 2);
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", compressed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			BigEndian(head, 0, data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = Crc(head.Skip(4).Concat(data));
			byte[] tail = new byte[4];
			BigEndian(tail, 0, (int)crc);
			s.Write(tail, 0, 4);
		}

		static uint Crc(IEnumerable<byte> bytes)
		{
			uint c = 0xFFFFFFFF;
			foreach (byte b in bytes)
			{
				c ^= b;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
			}
			return c ^ 0xFFFFFFFF;
		}
	}
}

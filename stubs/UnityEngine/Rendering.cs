// Stand-in for the Unity engine (UnityEngine): rendering that keeps state (materials, textures, renderers, cameras, screen, quality, GUI).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

	public sealed class Shader : Object {
		/// <summary>
		/// Any name gives a new Shader, whereas Unity returns null for a shader it can't find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { mName = name }; }
	}

	public class Material : Object {
		readonly Dictionary<string, Color> mColors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> mFloats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> mOffsets = new Dictionary<string, Vector2>();

		/// <summary>
		/// The shader argument is ignored, whereas Unity builds the material from it.
		/// </summary>
		public Material(Shader shader) { }
		public Material(Material source) {
			mName = source.mName;
			mColors = new Dictionary<string, Color>(source.mColors);
			mFloats = new Dictionary<string, float>(source.mFloats);
			mTextures = new Dictionary<string, Texture>(source.mTextures);
			mOffsets = new Dictionary<string, Vector2>(source.mOffsets);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		// An unset colour reads as white, the usual default of a shader colour property.
		public Color GetColor(string name) { return mColors.TryGetValue(name, out Color c) ? c : Color.white; }
		public void SetColor(string name, Color value) { mColors[name] = value; }
		public void SetFloat(string name, float value) { mFloats[name] = value; }
		public void SetTexture(string name, Texture value) { mTextures[name] = value; }
		public Vector2 GetTextureOffset(string name) { return mOffsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero; }
		public void SetTextureOffset(string name, Vector2 value) { mOffsets[name] = value; }
	}

	public class Texture : Object {
		internal int mWidth, mHeight;
		public virtual int width { get { return mWidth; } set { mWidth = value; } }
		public virtual int height { get { return mHeight; } set { mHeight = value; } }
	}

	public sealed class RenderTexture : Texture {
		public RenderTexture(int width, int height, int depth) { mWidth = width; mHeight = height; }
	}

	public sealed class Texture2D : Texture {
		Color[] mPixels;
		public TextureFormat format { get; private set; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			mWidth = width;
			mHeight = height;
			this.format = format;
			mPixels = new Color[width * height];
		}
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < mWidth && y < mHeight) mPixels[y * mWidth + x] = c; }
		// Nothing is drawn headless, so the screen reads as black.
		public void ReadPixels(Rect source, int destX, int destY) {
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.black);
		}
		public void Apply() { }

		public byte[] EncodeToPNG() {
			bool alpha = format != TextureFormat.RGB24;
			int bpp = alpha ? 4 : 3;
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true)) {
				byte[] row = new byte[1 + mWidth * bpp];
				for (int y = mHeight - 1; y >= 0; y--) {
					for (int x = 0; x < mWidth; x++) {
						Color32 c = mPixels[y * mWidth + x];
						int o = 1 + x * bpp;
						row[o] = c.r; row[o + 1] = c.g; row[o + 2] = c.b;
						if (alpha) row[o + 3] = c.a;
					}
					z.Write(row, 0, row.Length);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			BigEndian(header, 0, (uint)mWidth);
			BigEndian(header, 4, (uint)mHeight);
			header[8] = 8;
			header[9] = (byte)(alpha ? 6 : 2);
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
		static void Chunk(Stream s, string type, byte[] data) {
			byte[] head = new byte[8];
			BigEndian(head, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = Crc(0xFFFFFFFFu, head, 4, 4);
			crc = Crc(crc, data, 0, data.Length) ^ 0xFFFFFFFFu;
			byte[] tail = new byte[4];
			BigEndian(tail, 0, crc);
			s.Write(tail, 0, 4);
		}
		static uint Crc(uint crc, byte[] data, int start, int count) {
			for (int i = start; i < start + count; i++) {
				crc ^= data[i];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			}
			return crc;
		}
	}

	public static class Graphics {
		public static Material lastBlitMaterial { get; private set; }
		/// <summary>
		/// Nothing is drawn: only dest's size is set to source's and the material is recorded,
		/// whereas Unity renders source through mat into dest, or to the screen when dest is null.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat) {
			if (dest != null && source != null) { dest.mWidth = source.width; dest.mHeight = source.height; }
			lastBlitMaterial = mat;
		}
		internal static void Reset() { lastBlitMaterial = null; }
	}

	public class Renderer : Component {
		public bool enabled = true;
		Material[] mShared = new Material[0];
		[NonSerialized] Material[] mOwned = new Material[0];

		public Material sharedMaterial {
			get { return mShared.Length > 0 ? mShared[0] : null; }
			set { if (mShared.Length == 0) mShared = new Material[1]; mShared[0] = value; }
		}
		public Material material {
			get { return mShared.Length > 0 ? Own(0) : null; }
			set { sharedMaterial = value; Own(0); }
		}
		Material Own(int i) {
			if (mOwned.Length != mShared.Length) Array.Resize(ref mOwned, mShared.Length);
			Material m = mShared[i];
			if (m != null && !ReferenceEquals(mOwned[i], m)) {
				mShared[i] = mOwned[i] = new Material(m) { name = m.name + " (Instance)" };
			}
			return mShared[i];
		}
	}

	public class MeshRenderer : Renderer { }

	public class Projector : Behaviour {
		public Material material;
	}

	public class Camera : Behaviour {
		public float fieldOfView = 60f;
		float mAspect = -1f;
		public float aspect { get { return mAspect > 0f ? mAspect : Screen.width / (float)Screen.height; } set { mAspect = value; } }
		public static Camera main {
			get {
				foreach (Camera c in Engine.cameras)
					if (c.mEnabled && !c.mDestroyed && c.mGameObject.tag == "MainCamera" && c.mGameObject.activeInHierarchy) return c;
				return null;
			}
		}
	}

	public class TextMesh : Component {
		public string text = "";
	}

	public class ParticleSystem : Component {
	}

	public static class RenderSettings {
		public static bool fog;
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		internal static void Reset() { fog = false; fogColor = new Color(0.5f, 0.5f, 0.5f, 1f); }
	}

	public static class QualitySettings {
		public static float shadowDistance = 150f;
		public static int vSyncCount = 1;
		static int sLevel = 5;
		public static int GetQualityLevel() { return sLevel; }
		internal static void Reset() { shadowDistance = 150f; vSyncCount = 1; sLevel = 5; }
	}

	public struct Resolution {
		public int width, height;
	}

	public static class Screen {
		static int sWidth = 1920, sHeight = 1080;
		public static bool fullScreen = true;
		public static int width { get { return sWidth; } }
		public static int height { get { return sHeight; } }
		public static Resolution currentResolution { get { return new Resolution { width = sWidth, height = sHeight }; } }
		/// <summary>
		/// The new size shows at once, whereas Unity applies a resolution change only after the
		/// current frame ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { sWidth = width; sHeight = height; fullScreen = fullscreen; }
		internal static void Reset() { sWidth = 1920; sHeight = 1080; fullScreen = true; }
	}

	public static class GUI {
		static string sPending, sActive;
		/// <summary>
		/// position is ignored: a button reports a click only when its text matches the one queued
		/// by Click and moved to sActive by BeginPass, and only the first such call in that pass
		/// gets it, unlike Unity, which tests the mouse against the rectangle.
		/// </summary>
		public static bool Button(Rect position, string text) {
			if (sActive == null || sActive != text) return false;
			sActive = null;
			return true;
		}
		internal static void Click(string text) { sPending = text; }
		internal static void BeginPass() { sActive = sPending; sPending = null; }
		internal static void EndPass() { sActive = null; }
		internal static void Reset() { sPending = sActive = null; }
	}
}

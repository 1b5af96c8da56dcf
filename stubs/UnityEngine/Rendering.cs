// Stand-in for the Unity engine's rendering state (Renderer, SpriteRenderer, MeshRenderer,
// MeshFilter, Material, MaterialPropertyBlock, Shader, Mesh, Sprite, Texture, Texture2D,
// RenderTexture, Graphics, Gizmos, ParticleSystem, Animation, Animator). Nothing is drawn: each keeps
// what it is given and gives it back. Texture2D keeps real pixels and encodes real PNG files;
// particle systems and animations run and finish on the game's clock (Time.time).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	// ---- material properties ----

	// Values by property id, kept in lists so that Instantiate copies them.
	[Serializable]
	internal sealed class PropertyStore
	{
		public List<int> ids = new List<int>();
		public List<object> values = new List<object>();

		public void Set(int id, object v)
		{
			int i = ids.IndexOf(id);
			if (i >= 0) values[i] = v;
			else { ids.Add(id); values.Add(v); }
		}

		public object Get(int id) { int i = ids.IndexOf(id); return i >= 0 ? values[i] : null; }

		public float GetFloat(int id) { object v = Get(id); return v is float ? (float)v : 0f; }

		public Vector4 GetVector(int id)
		{
			object v = Get(id);
			if (v is Vector4) return (Vector4)v;
			if (v is Color) return (Color)v;
			return Vector4.zero;
		}

		public void CopyTo(PropertyStore other)
		{
			other.ids.Clear();
			other.values.Clear();
			other.ids.AddRange(ids);
			other.values.AddRange(values);
		}
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

		Shader() { }

		/// <summary>The shader of that name: the same one for each call.</summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader s;
			// Any non-null name gives a shader here, made on first request and kept in s_shaders.
			// Unity's Shader.Find returns null for a name that matches no shader, so a failed
			// lookup can't be detected with this stub.
			if (!s_shaders.TryGetValue(name, out s) || !s) s_shaders[name] = s = new Shader { name = name };
			return s;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!s_ids.TryGetValue(name, out id)) s_ids[name] = id = s_ids.Count + 1;
			return id;
		}
	}

	public class Material : Object
	{
		Shader m_shader;
		PropertyStore m_props = new PropertyStore();
		List<string> m_keywords = new List<string>();

		Material() { }

		public Material(Shader shader) { m_shader = shader; name = ""; }

		public Material(Material source)
		{
			m_shader = source.m_shader;
			source.m_props.CopyTo(m_props);
			m_keywords.AddRange(source.m_keywords);
			name = source.name;
		}

		public Shader shader { get { return m_shader; } set { m_shader = value; } }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { m_props.Set(nameID, value); }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return m_props.GetFloat(nameID); }
		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { m_props.Set(nameID, value); }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID) { return m_props.GetVector(nameID); }
		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { m_props.Set(nameID, value); }
		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { m_props.Set(nameID, value); }
		public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
		public Texture GetTexture(int nameID) { return m_props.Get(nameID) as Texture; }

		public void EnableKeyword(string keyword) { if (!m_keywords.Contains(keyword)) m_keywords.Add(keyword); }
	}

	public sealed class MaterialPropertyBlock
	{
		internal PropertyStore m_props = new PropertyStore();

		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { m_props.Set(nameID, value); }
		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { m_props.Set(nameID, value); }
		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { m_props.Set(nameID, value); }
		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { m_props.Set(nameID, value); }
	}

	// ---- renderers ----

	public class Renderer : Component
	{
		bool m_enabled = true;
		Material[] m_materials = new Material[1];
		string m_sorting_layer_name = "Default";
		PropertyStore m_block = new PropertyStore();
		[NonSerialized] Material m_owned;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public string sortingLayerName { get { return m_sorting_layer_name; } set { m_sorting_layer_name = value ?? "Default"; } }

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
		}

		/// <summary>This renderer's own copy of its material, made on first use.</summary>
		public Material material
		{
			get
			{
				Material shared = sharedMaterial;
				if (shared == null) return null;
				if (!ReferenceEquals(shared, m_owned))
				{
					m_owned = new Material(shared) { name = shared.name + " (Instance)" };
					m_materials[0] = m_owned;
				}
				return m_owned;
			}
			set { sharedMaterial = value; m_owned = value; }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null) { m_block = new PropertyStore(); return; }
			properties.m_props.CopyTo(m_block);
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest) { m_block.CopyTo(dest.m_props); }

		// The box in the renderer's own space that it covers.
		internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }

		/// <summary>The world box around what it would draw.</summary>
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds();
				Vector3 mn = local.min, mx = local.max;
				Vector3 lo = Vector3.zero, hi = Vector3.zero;
				for (int i = 0; i < 8; ++i)
				{
					Vector3 p = transform.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z));
					lo = i == 0 ? p : Vector3.Min(lo, p);
					hi = i == 0 ? p : Vector3.Max(hi, p);
				}
				var b = new Bounds();
				b.SetMinMax(lo, hi);
				return b;
			}
		}

		/// <summary>Whether an enabled camera's view takes in its bounds (true when there is no camera).</summary>
		public bool isVisible
		{
			get { return m_enabled && gameObject != null && gameObject.IsRunning && Camera.AnySees(bounds, gameObject.layer); }
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		Sprite m_sprite;
		Color m_color = Color.white;

		public Sprite sprite { get { return m_sprite; } set { m_sprite = value; } }
		public Color color { get { return m_color; } set { m_color = value; } }

		internal override Bounds LocalBounds()
		{
			if (m_sprite == null) return base.LocalBounds();
			Bounds b = m_sprite.bounds;
			Vector3 c = b.center;
			return new Bounds(c, b.size);
		}
	}

	public sealed class MeshRenderer : Renderer
	{
		internal override Bounds LocalBounds()
		{
			MeshFilter f = GetComponent<MeshFilter>();
			return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : base.LocalBounds();
		}
	}

	public sealed class ParticleSystemRenderer : Renderer { }

	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;

		public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; } }

		public Mesh mesh
		{
			get { if (m_mesh == null) m_mesh = new Mesh(); return m_mesh; }
			set { m_mesh = value; }
		}
	}

	// ---- meshes and sprites ----

	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		Color[] m_colors = new Color[0];
		Vector4[][] m_uvs = new Vector4[8][];
		List<int[]> m_indices = new List<int[]> { new int[0] };
		List<MeshTopology> m_topologies = new List<MeshTopology> { MeshTopology.Triangles };
		Bounds m_bounds;
		[NonSerialized] bool m_dynamic;

		public Mesh() { }

		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
		/// <summary>
		/// The setter accepts an array of any length with no check against the vertex count. Unity
		/// reports an error when the colors array is not the same size as vertices.
		/// </summary>
		public Color[] colors { get { return (Color[])m_colors.Clone(); } set { m_colors = (Color[])(value ?? new Color[0]).Clone(); } }
		public Vector2[] uv2 { get { return UV2(1); } set { SetUVs(1, value); } }
		public Bounds bounds { get { return m_bounds; } set { m_bounds = value; } }

		public int subMeshCount
		{
			get { return m_indices.Count; }
			set
			{
				while (m_indices.Count < value) { m_indices.Add(new int[0]); m_topologies.Add(MeshTopology.Triangles); }
				while (m_indices.Count > Math.Max(value, 1)) { m_indices.RemoveAt(m_indices.Count - 1); m_topologies.RemoveAt(m_topologies.Count - 1); }
			}
		}

		Vector2[] UV2(int channel)
		{
			Vector4[] src = m_uvs[channel] ?? new Vector4[0];
			var r = new Vector2[src.Length];
			for (int i = 0; i < r.Length; ++i) r[i] = src[i];
			return r;
		}

		public void Clear() { Clear(true); }

		/// <summary>
		/// keepVertexLayout is ignored, so the channels are always emptied the same way. In Unity,
		/// passing false also resets the vertex attribute layout.
		/// </summary>
		public void Clear(bool keepVertexLayout)
		{
			m_vertices = new Vector3[0];
			m_normals = new Vector3[0];
			m_colors = new Color[0];
			m_uvs = new Vector4[8][];
			for (int i = 0; i < m_indices.Count; ++i) m_indices[i] = new int[0];
			m_bounds = new Bounds();
		}

		public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
		public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }

		public void SetUVs(int channel, List<Vector2> uvs) { SetUVs(channel, uvs.ToArray()); }
		public void SetUVs(int channel, List<Vector4> uvs) { m_uvs[channel] = uvs.ToArray(); }
		public void SetUVs(int channel, Vector2[] uvs) { m_uvs[channel] = Array.ConvertAll(uvs ?? new Vector2[0], v => (Vector4)v); }

		public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetIndices(indices, topology, submesh, true); }

		public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
		{
			// A submesh index past the end grows subMeshCount here, and the indices are never
			// checked against the vertex count. Unity reports an error for an out-of-bounds
			// submesh index and for indices that refer to vertices that don't exist.
			if (submesh >= subMeshCount) subMeshCount = submesh + 1;
			m_indices[submesh] = (int[])(indices ?? new int[0]).Clone();
			m_topologies[submesh] = topology;
			if (calculateBounds) RecalculateBounds();
		}

		public int[] GetIndices(int submesh) { return (int[])m_indices[submesh].Clone(); }

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0) { m_bounds = new Bounds(); return; }
			Vector3 lo = m_vertices[0], hi = m_vertices[0];
			foreach (Vector3 v in m_vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
			m_bounds.SetMinMax(lo, hi);
		}

		public void MarkDynamic() { m_dynamic = true; }
		/// <summary>
		/// This does nothing, and markNoLongerReadable is ignored, so vertices and indices stay
		/// readable. In Unity, passing true frees the CPU copy, so later reads of the mesh data
		/// fail.
		/// </summary>
		public void UploadMeshData(bool markNoLongerReadable) { }
	}

	public sealed class Sprite : Object
	{
		Texture2D m_texture;
		Rect m_rect;
		Vector2 m_pivot;
		float m_pixels_per_unit = 100f;
		Vector4 m_border;

		Sprite() { }

		/// <summary>A sprite of the texture's rect (in pixels); pivot is 0 to 1 across that rect.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, 0, Vector4.zero); }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, int meshType, Vector4 border)
		{
			return new Sprite { m_texture = texture, m_rect = rect, m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), m_pixels_per_unit = pixelsPerUnit, m_border = border, name = texture != null ? texture.name : "" };
		}

		public Texture2D texture { get { return m_texture; } }
		public Rect rect { get { return m_rect; } }
		public float pixelsPerUnit { get { return m_pixels_per_unit; } }

		/// <summary>In world units about the pivot.</summary>
		public Bounds bounds
		{
			get
			{
				Vector2 size = m_rect.size / m_pixels_per_unit;
				Vector2 centre = (m_rect.size * 0.5f - m_pivot) / m_pixels_per_unit;
				return new Bounds(centre, size);
			}
		}
	}

	// ---- textures ----

	public class Texture : Object
	{
		int m_width, m_height;
		FilterMode m_filter_mode = FilterMode.Bilinear;

		protected Texture() { }

		public virtual int width { get { return m_width; } set { m_width = value; } }
		public virtual int height { get { return m_height; } set { m_height = value; } }
		public FilterMode filterMode { get { return m_filter_mode; } set { m_filter_mode = value; } }

		// The pixels, bottom row first; null when there are none (a blank texture).
		internal virtual Color[] Pixels { get { return null; } }
	}

	public sealed class Texture2D : Texture
	{
		static Texture2D s_white;

		TextureFormat m_format = TextureFormat.RGBA32;
		bool m_mip_chain;
		Color[] m_pixels = new Color[0];

		Texture2D() { }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

		/// <summary>A new texture starts clear (every pixel zero).</summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			if (width <= 0 || height <= 0) throw new ArgumentException("Texture dimensions must be positive");
			base.width = width;
			base.height = height;
			m_format = textureFormat;
			m_mip_chain = mipChain;
			m_pixels = new Color[width * height];
		}

		public override int width { get { return base.width; } set { throw new InvalidOperationException("Texture2D width is read-only; use Resize"); } }
		public override int height { get { return base.height; } set { throw new InvalidOperationException("Texture2D height is read-only; use Resize"); } }

		internal override Color[] Pixels { get { return m_pixels; } }

		public static Texture2D whiteTexture { get { return s_white ?? (s_white = Filled(Color.white, "UnityWhite")); } }

		static Texture2D Filled(Color c, string n)
		{
			var t = new Texture2D(4, 4) { name = n };
			for (int i = 0; i < t.m_pixels.Length; ++i) t.m_pixels[i] = c;
			return t;
		}

		// What a pixel of this format can hold.
		Color Store(Color c)
		{
			switch (m_format)
			{
				case TextureFormat.RGBAHalf: case TextureFormat.RGBAFloat: return c;
				case TextureFormat.RHalf: case TextureFormat.RFloat: return new Color(c.r, 0f, 0f, 1f);
				case TextureFormat.RGHalf: case TextureFormat.RGFloat: return new Color(c.r, c.g, 0f, 1f);
			}
			c = new Color(Q(c.r), Q(c.g), Q(c.b), Q(c.a));
			switch (m_format)
			{
				case TextureFormat.RGB24: case TextureFormat.RGB565: case TextureFormat.DXT1: return new Color(c.r, c.g, c.b, 1f);
				case TextureFormat.Alpha8: return new Color(1f, 1f, 1f, c.a);
				case TextureFormat.R8: case TextureFormat.R16: return new Color(c.r, 0f, 0f, 1f);
			}
			return c;
		}

		static float Q(float v) { return (float)Math.Round(Mathf.Clamp01(v) * 255f) / 255f; }

		int Wrap(int v, int size)
		{
			v %= size;
			return v < 0 ? v + size : v;
		}

		public Color GetPixel(int x, int y) { return m_pixels[Wrap(y, height) * width + Wrap(x, width)]; }

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= width || y >= height) return;
			m_pixels[y * width + x] = Store(color);
		}

		public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; ++j)
				for (int i = 0; i < blockWidth; ++i)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}

		/// <summary>
		/// This is empty because SetPixel and SetPixels already write m_pixels, so Blit and
		/// EncodeToPNG see new pixels without Apply. In Unity, the GPU copy used by Blit and
		/// rendering changes only once Apply is called.
		/// </summary>
		public void Apply() { }

		/// <summary>Copies a rect of the active render texture's pixels (blank for the screen) to (destX, destY).</summary>
		public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			RenderTexture rt = RenderTexture.active;
			Color[] src = rt != null ? rt.Pixels : null;
			int sw = rt != null ? rt.width : Screen.width, sh = rt != null ? rt.height : Screen.height;
			int x0 = (int)source.x, y0 = (int)source.y, w = (int)source.width, h = (int)source.height;
			for (int j = 0; j < h; ++j)
				for (int i = 0; i < w; ++i)
				{
					int sx = x0 + i, sy = y0 + j;
					if (sx < 0 || sy < 0 || sx >= sw || sy >= sh) continue;
					SetPixel(destX + i, destY + j, src != null ? src[sy * sw + sx] : Color.black);
				}
		}

		/// <summary>The pixels as a PNG file: RGB for formats without alpha, else RGBA, 8 bits each.</summary>
		public byte[] EncodeToPNG()
		{
			bool alpha = m_format != TextureFormat.RGB24 && m_format != TextureFormat.RGB565 && m_format != TextureFormat.DXT1;
			return Png.Encode(width, height, m_pixels, alpha);
		}
	}

	// A minimal PNG writer: one IDAT of zlib-compressed unfiltered rows, top row first.
	internal static class Png
	{
		static readonly uint[] s_crc_table = MakeTable();

		static uint[] MakeTable()
		{
			var t = new uint[256];
			for (uint n = 0; n < 256; ++n)
			{
				uint c = n;
				for (int k = 0; k < 8; ++k) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				t[n] = c;
			}
			return t;
		}

		internal static uint Crc32(byte[] data, int start, int count, uint crc = 0)
		{
			uint c = crc ^ 0xFFFFFFFFu;
			for (int i = start; i < start + count; ++i) c = s_crc_table[(c ^ data[i]) & 0xFF] ^ (c >> 8);
			return c ^ 0xFFFFFFFFu;
		}

		static void BigEndian(Stream s, uint v)
		{
			s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			BigEndian(s, (uint)data.Length);
			byte[] body = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
			Buffer.BlockCopy(data, 0, body, 4, data.Length);
			s.Write(body, 0, body.Length);
			BigEndian(s, Crc32(body, 0, body.Length));
		}

		static byte B(float v) { return (byte)Math.Round(Mathf.Clamp01(v) * 255f); }

		internal static byte[] Encode(int width, int height, Color[] pixels, bool alpha)
		{
			int channels = alpha ? 4 : 3;
			byte[] raw = new byte[height * (1 + width * channels)];
			int o = 0;
			for (int y = height - 1; y >= 0; --y)
			{
				raw[o++] = 0;
				for (int x = 0; x < width; ++x)
				{
					Color c = pixels[y * width + x];
					raw[o++] = B(c.r); raw[o++] = B(c.g); raw[o++] = B(c.b);
					if (alpha) raw[o++] = B(c.a);
				}
			}
			byte[] compressed;
			using (var ms = new MemoryStream())
			{
				using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
				compressed = ms.ToArray();
			}
			using (var png = new MemoryStream())
			{
				png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
				var header = new MemoryStream();
				BigEndian(header, (uint)width);
				BigEndian(header, (uint)height);
				header.WriteByte(8);
				header.WriteByte((byte)(alpha ? 6 : 2));
				header.WriteByte(0); header.WriteByte(0); header.WriteByte(0);
				Chunk(png, "IHDR", header.ToArray());
				Chunk(png, "IDAT", compressed);
				Chunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}
	}

	public sealed class RenderTexture : Texture
	{
		static readonly List<RenderTexture> s_free_temporaries = new List<RenderTexture>();

		int m_depth;
		RenderTextureFormat m_format = RenderTextureFormat.Default;
		[NonSerialized] bool m_created;
		[NonSerialized] Color[] m_pixels;

		RenderTexture() { }

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			m_depth = depth;
			m_format = format;
		}

		/// <summary>The render texture drawn into and read by ReadPixels; null is the screen.</summary>
		public static RenderTexture active { get; set; }

		public override int width { get { return base.width; } set { if (value != base.width) { base.width = value; m_pixels = null; } } }
		public override int height { get { return base.height; } set { if (value != base.height) { base.height = value; m_pixels = null; } } }

		// Blank (clear) until something is copied in.
		internal override Color[] Pixels { get { return m_pixels ?? (m_pixels = new Color[Math.Max(0, width * height)]); } }
		internal bool HasPixels { get { return m_pixels != null; } }

		public bool Create() { m_created = true; return true; }
		public void Release() { m_created = false; m_pixels = null; }
		public void DiscardContents() { m_pixels = null; }

		/// <summary>A render texture of that kind, reused from those released if one fits.</summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			foreach (RenderTexture rt in s_free_temporaries)
				if (rt && rt.width == width && rt.height == height && rt.m_depth == depthBuffer && rt.m_format == format)
				{
					s_free_temporaries.Remove(rt);
					return rt;
				}
			var t = new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
			t.Create();
			return t;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !s_free_temporaries.Contains(temp)) s_free_temporaries.Add(temp);
		}
	}

	public static class Graphics
	{
		/// <summary>Copies the source's pixels into dest (nearest pixel when sizes differ); the shading is not done.</summary>
		public static void Blit(Texture source, RenderTexture dest)
		{
			if (dest == null || source == null || ReferenceEquals(source, dest)) return;
			RenderTexture src_rt = source as RenderTexture;
			if (src_rt != null && !src_rt.HasPixels) { dest.DiscardContents(); return; }
			Color[] src = source.Pixels;
			if (src == null) return;
			Color[] dst = dest.Pixels;
			int sw = source.width, sh = source.height, dw = dest.width, dh = dest.height;
			if (sw <= 0 || sh <= 0) return;
			for (int y = 0; y < dh; ++y)
				for (int x = 0; x < dw; ++x)
					dst[y * dw + x] = src[Math.Min(sh - 1, y * sh / dh) * sw + Math.Min(sw - 1, x * sw / dw)];
		}

		/// <summary>
		/// mat and pass are ignored, so the result is the plain nearest-pixel copy. Unity would run
		/// that material pass over the source.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat) { Blit(source, dest); }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { Blit(source, dest); }

		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }
	}

	public static class Gizmos
	{
		public static Color color = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	// ---- particles ----

	public sealed class ParticleSystem : Behaviour
	{
		public struct Burst
		{
			short m_min, m_max;

			public short minCount { get { return m_min; } set { m_min = value; } }
			public short maxCount { get { return m_max; } set { m_max = value; } }
		}

		public struct MainModule
		{
			readonly ParticleSystem m_ps;
			internal MainModule(ParticleSystem ps) { m_ps = ps; }

			public float duration { get { return m_ps.m_duration; } set { m_ps.m_duration = Mathf.Max(value, 0.05f); } }
			public bool loop { get { return m_ps.m_loop; } set { m_ps.m_loop = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_ps;
			internal EmissionModule(ParticleSystem ps) { m_ps = ps; }

			public bool enabled { get { return m_ps.m_emission_enabled; } set { m_ps.m_emission_enabled = value; } }
			public int burstCount { get { return m_ps.m_bursts.Count; } }

			public int GetBursts(Burst[] bursts)
			{
				int n = Math.Min(bursts.Length, m_ps.m_bursts.Count);
				for (int i = 0; i < n; ++i) bursts[i] = m_ps.m_bursts[i];
				return n;
			}

			public void SetBursts(Burst[] bursts) { SetBursts(bursts, bursts.Length); }
			public void SetBursts(Burst[] bursts, int size) { m_ps.m_bursts = new List<Burst>(bursts).GetRange(0, size); }
		}

		float m_duration = 5f;
		bool m_loop = true;
		bool m_play_on_awake = true;
		float m_simulation_speed = 1f;
		float m_start_lifetime = 5f;
		float m_start_speed = 5f;
		float m_start_size = 1f;
		bool m_emission_enabled = true;
		float m_rate_over_time = 10f;
		List<Burst> m_bursts = new List<Burst>();

		// The play cycle, on Time.time: started at m_start, emission stopped at m_stop (or at the end
		// of the duration when not looping), the last particle then lives out its lifetime.
		[NonSerialized] bool m_cycle;
		[NonSerialized] float m_start, m_stop = float.PositiveInfinity, m_emitted_until = float.NegativeInfinity;

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }

		public float startLifetime { get { return m_start_lifetime; } set { m_start_lifetime = value; } }
		public float startSpeed { get { return m_start_speed; } set { m_start_speed = value; } }
		public float startSize { get { return m_start_size; } set { m_start_size = value; } }

		float Speed { get { return m_simulation_speed > 0f ? m_simulation_speed : 1e-6f; } }
		float EmissionEnd { get { return Mathf.Min(m_stop, m_loop ? float.PositiveInfinity : m_start + m_duration / Speed); } }
		bool Emits { get { return m_emission_enabled && (m_rate_over_time > 0f || m_bursts.Count > 0); } }

		float ParticlesEnd
		{
			get
			{
				float end = m_cycle && Emits ? EmissionEnd + m_start_lifetime / Speed : float.NegativeInfinity;
				return Mathf.Max(end, m_emitted_until);
			}
		}

		public bool isEmitting { get { return m_cycle && Time.time < EmissionEnd; } }
		public bool isPlaying { get { return isEmitting || Time.time < ParticlesEnd; } }
		public bool isStopped { get { return !isPlaying; } }

		/// <summary>Seconds into the cycle (within the duration).</summary>
		public float time
		{
			get
			{
				if (!m_cycle) return 0f;
				float t = (Mathf.Min(Time.time, EmissionEnd) - m_start) * m_simulation_speed;
				return m_loop ? Mathf.Repeat(t, m_duration) : Mathf.Clamp(t, 0f, m_duration);
			}
			set { m_start = Time.time - value / Speed; }
		}

		List<ParticleSystem> Systems(bool withChildren)
		{
			var list = new List<ParticleSystem>();
			if (withChildren) list.AddRange(GetComponentsInChildren<ParticleSystem>(true));
			else list.Add(this);
			return list;
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) ps.PlayOne(); }

		// A new cycle, unless this one is still emitting.
		void PlayOne()
		{
			if (isEmitting) return;
			m_cycle = true;
			m_start = Time.time;
			m_stop = float.PositiveInfinity;
		}

		public void Stop() { Stop(true); }

		/// <summary>Emission ends now; the particles live out their lifetime.</summary>
		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				if (ps.m_cycle && Time.time < ps.m_stop) ps.m_stop = Time.time;
		}

		void OnEnable() { if (m_play_on_awake) PlayOne(); }

		// A deactivated system is stopped and cleared.
		void OnDisable()
		{
			m_cycle = false;
			m_emitted_until = float.NegativeInfinity;
		}
	}

	// ---- animation ----

	public sealed class AnimationClip : Object
	{
		List<AnimationCurve> m_curves = new List<AnimationCurve>();

		public AnimationClip() { }

		/// <summary>Seconds: the last key of its curves.</summary>
		public float length
		{
			get
			{
				float len = 0f;
				foreach (AnimationCurve c in m_curves)
					if (c != null && c.length > 0) len = Mathf.Max(len, c[c.length - 1].time);
				return len;
			}
		}

	}

	public sealed class AnimationState
	{
		internal AnimationClip m_clip;
		internal string m_name;
		internal bool m_playing;
		internal float m_time_base, m_set_at;
		float m_speed = 1f;

		public string name { get { return m_name; } set { m_name = value; } }
		public float length { get { return m_clip != null ? m_clip.length : 0f; } }

		public float speed
		{
			get { return m_speed; }
			set { Rebase(time); m_speed = value; }
		}

		public float time
		{
			get { return m_playing ? m_time_base + (Time.time - m_set_at) * m_speed : m_time_base; }
			set { Rebase(value); }
		}

		internal void Rebase(float t) { m_time_base = t; m_set_at = Time.time; }

		// Playing: enabled, and within the clip.
		internal bool Running
		{
			get
			{
				if (!m_playing) return false;
				float t = time;
				return m_speed >= 0f ? t < length : t > 0f;
			}
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		AnimationClip m_clip;
		bool m_play_automatically = true;
		List<AnimationClip> m_clips = new List<AnimationClip>();
		List<string> m_clip_names = new List<string>();
		[NonSerialized] Dictionary<string, AnimationState> m_states;

		public AnimationClip clip { get { return m_clip; } set { m_clip = value; } }

		Dictionary<string, AnimationState> States()
		{
			if (m_states == null) m_states = new Dictionary<string, AnimationState>();
			if (m_clip != null && !m_clip_names.Contains(m_clip.name)) { m_clips.Add(m_clip); m_clip_names.Add(m_clip.name); }
			for (int i = 0; i < m_clips.Count; ++i)
				if (!m_states.ContainsKey(m_clip_names[i]))
					m_states[m_clip_names[i]] = new AnimationState { m_clip = m_clips[i], m_name = m_clip_names[i] };
			return m_states;
		}

		public AnimationState this[string name] { get { AnimationState s; return States().TryGetValue(name, out s) ? s : null; } }

		public bool isPlaying { get { foreach (AnimationState s in States().Values) if (s.Running) return true; return false; } }

		public bool Play() { return m_clip != null && Play(m_clip.name); }

		/// <summary>Plays the clip of that name from its start, stopping the others.</summary>
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null || !isActiveAndEnabled) return false;
			foreach (AnimationState s in States().Values) s.m_playing = false;
			state.Rebase(0f);
			state.m_playing = true;
			return true;
		}

		public void Stop() { foreach (AnimationState s in States().Values) { s.m_playing = false; s.Rebase(0f); } }

		public IEnumerator GetEnumerator() { return new List<AnimationState>(States().Values).GetEnumerator(); }

		void OnEnable() { if (m_play_automatically) Play(); }
		void OnDisable() { Stop(); }
	}

	public struct AnimatorStateInfo
	{
		internal string m_name;
		internal float m_normalized_time;

		public bool IsName(string name) { return name == m_name || name == "Base Layer." + m_name; }
	}

	/// <summary>Keeps its parameters and the state last played; there is no state machine.</summary>
	public sealed class Animator : Behaviour
	{
		float m_speed = 1f;
		[NonSerialized] Dictionary<int, object> m_params = new Dictionary<int, object>();
		[NonSerialized] string m_state = "";
		[NonSerialized] float m_state_start, m_state_offset;

		/// <summary>A stable hash of the name (its CRC-32).</summary>
		public static int StringToHash(string name)
		{
			byte[] b = Encoding.UTF8.GetBytes(name ?? "");
			return (int)Png.Crc32(b, 0, b.Length);
		}

		public float speed { get { return m_speed; } set { m_speed = value; } }

		object Param(int id) { object v; return m_params.TryGetValue(id, out v) ? v : null; }

		/// <summary>
		/// Any id is stored and read back, with no parameter list to check it against. Unity's
		/// Animator warns when the parameter does not exist; GetBool then gives false, as it does
		/// here.
		/// </summary>
		public void SetBool(int id, bool value) { m_params[id] = value; }
		public bool GetBool(int id) { object v = Param(id); return v is bool && (bool)v; }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			string name = stateName ?? "";
			if (name.StartsWith("Base Layer.", StringComparison.Ordinal)) name = name.Substring("Base Layer.".Length);
			m_state = name;
			m_state_start = Time.time;
			m_state_offset = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
		}

		public bool IsInTransition(int layerIndex) { return false; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { m_name = m_state, m_normalized_time = m_state_offset + (Time.time - m_state_start) * m_speed };
		}
	}
}

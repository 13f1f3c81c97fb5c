// Stand-in for the Unity engine: Material (keeps its shader and the properties set on it)
using System.Collections.Generic;

namespace UnityEngine {
	public class Material : Object {
		internal Renderer m_Owner;
		Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();

		public Shader shader;

		public Material(Shader shader) {
			this.shader = shader;
		}

		public Material(Material source) {
			name = source.name;
			shader = source.shader;
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
			m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
		}
		/// <summary>
		/// Always the _MainTex property here; Unity instead uses the texture the shader marks with
		/// [MainTexture] when it has one.
		/// </summary>
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public Texture GetTexture(string name) {
			Texture t;
			return m_Textures.TryGetValue(name, out t) ? t : null;
		}

		public void SetTexture(string name, Texture value) { m_Textures[name] = value; }

		public Vector2 GetTextureOffset(string name) {
			Vector2 v;
			return m_Offsets.TryGetValue(name, out v) ? v : Vector2.zero;
		}

		public void SetTextureOffset(string name, Vector2 value) { m_Offsets[name] = value; }

		public Vector2 GetTextureScale(string name) {
			Vector2 v;
			return m_Scales.TryGetValue(name, out v) ? v : Vector2.one;
		}

		public void SetTextureScale(string name, Vector2 value) { m_Scales[name] = value; }
	}
}

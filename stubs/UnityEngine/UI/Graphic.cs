// Stand-in for the Unity engine: Graphic and MaskableGraphic (a UI element's colour and material)
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public abstract class Graphic : UIBehaviour {
		static Material s_DefaultMaterial;

		[SerializeField] Material m_Material;
		public Color color = Color.white;

		public static Material defaultGraphicMaterial {
			get {
				if (s_DefaultMaterial == null) {
					s_DefaultMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
				}
				return s_DefaultMaterial;
			}
		}

		// UI objects stand on a RectTransform; one takes the place of a plain Transform when missing.
		public RectTransform rectTransform {
			get { return transform as RectTransform ?? gameObject.AddComponent<RectTransform>(); }
		}

		// Set to null, the default UI material is used.
		public virtual Material material {
			get { return m_Material != null ? m_Material : defaultGraphicMaterial; }
			set { m_Material = value; }
		}
	}

	public abstract class MaskableGraphic : Graphic {
	}
}

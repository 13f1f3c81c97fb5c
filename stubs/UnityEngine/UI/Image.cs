// Stand-in for the Unity engine: UI Image
namespace UnityEngine.UI {
	public class Image : MaskableGraphic {
		public Sprite sprite;
		[SerializeField] float m_FillAmount = 1f;

		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}
}

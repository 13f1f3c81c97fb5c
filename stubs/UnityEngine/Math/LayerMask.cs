// Stand-in for the Unity engine: LayerMask, with layer names the host registers as project settings
using System;

namespace UnityEngine {
	[Serializable]
	public struct LayerMask {
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

		[SerializeField] int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static void Register(int layer, string name) {
			if (layer < 0 || layer > 31) {
				throw new ArgumentOutOfRangeException("layer", "Layers are 0 to 31");
			}
			names[layer] = name ?? "";
		}

		public static int NameToLayer(string layerName) {
			if (string.IsNullOrEmpty(layerName)) {
				return -1;
			}
			return Array.IndexOf(names, layerName);
		}

		/// <summary>
		/// Only int converts to a mask here; Unity also converts a mask back to int.
		/// </summary>
		public static implicit operator LayerMask(int intVal) {
			LayerMask mask;
			mask.m_Mask = intVal;
			return mask;
		}
	}
}

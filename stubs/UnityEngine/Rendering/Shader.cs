// Stand-in for the Unity engine: Shader (a name; every shader asked for is found)
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Shader : Object {
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		Shader(string name) {
			this.name = name;
		}

		public static Shader Find(string name) {
			Shader s;
			if (!s_Shaders.TryGetValue(name, out s) || s == null) {
				s = new Shader(name);
				s_Shaders[name] = s;
			}
			return s;
		}
	}
}

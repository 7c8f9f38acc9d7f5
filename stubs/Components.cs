// Stand-in for UnityEngine's animation, light, text and material components (the engine is not
// rebuilt here): each holds what the scripts set, and nothing is drawn or animated.
using System.Collections.Generic;

namespace UnityEngine {

	public class Animator : Component {
		Dictionary<string, bool> bools = new Dictionary<string, bool> ();

		public void SetBool (string name, bool value) { bools [name] = value; }
		public bool GetBool (string name) { return bools.ContainsKey (name) && bools [name]; }
	}

	public class Light : Component {
		public float intensity = 1f;
		public Color color = new Color (1, 1, 1);
	}

	public class TextMesh : Component {
		public string text;
	}

	public class Texture : Object { }

	public class Texture2D : Texture {
		public Texture2D (int width, int height) { }
	}

	public class Material : Object {
		Dictionary<string, Texture> textures = new Dictionary<string, Texture> ();

		public void SetTexture (string name, Texture value) { textures [name] = value; }
		public Texture GetTexture (string name) { return textures.ContainsKey (name) ? textures [name] : null; }
	}
}

namespace UnityEngine.UI {

	public class Text : Component {
		public string text;
	}
}

// Stand-in for UnityEngine's scene graph (the engine is not rebuilt here): objects, components,
// behaviours and transforms, with no renderer.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public class Object {
		public string name;

		// A copy of the original's whole hierarchy, as a new root of the scene.
		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) {
			GameObject copy = ((GameObject)original).Copy ();
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		// The object and its children leave the scene at the end of the frame.
		public static void Destroy (Object obj) {
			if (obj is GameObject go) {
				Engine.Destroy (go);
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T> () { return gameObject.GetComponent<T> (); }

		internal Component Clone () { return (Component)MemberwiseClone (); }
	}

	public class MonoBehaviour : Component {
		internal bool started;
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		public Transform transform { get; private set; }
		public bool activeSelf { get; private set; } = true;
		public bool active { get { return activeSelf; } }
		internal List<Component> components = new List<Component> ();
		internal bool destroyed;

		public GameObject (string name) {
			this.name = name;
			transform = new Transform ();
			Attach (transform);
			Engine.objects.Add (this);
		}

		// Active when it and all its parents are.
		internal bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive (bool value) { activeSelf = value; }

		public T AddComponent<T> () where T : Component, new() {
			T component = new T ();
			Attach (component);
			return component;
		}

		public T GetComponent<T> () {
			foreach (Component c in components) {
				if (c is T t) {
					return t;
				}
			}
			return default (T);
		}

		public static GameObject[] FindGameObjectsWithTag (string tag) {
			return Engine.objects.FindAll (o => o.tag == tag && o.activeInHierarchy).ToArray ();
		}

		void Attach (Component c) {
			c.gameObject = this;
			components.Add (c);
			Engine.Register (c);
		}

		// Names, tags, active states, offsets and each component with its field values.
		internal GameObject Copy () {
			GameObject copy = new GameObject (name);
			copy.tag = tag;
			copy.activeSelf = activeSelf;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.rotation = transform.rotation;
			copy.transform.localScale = transform.localScale;
			foreach (Component c in components) {
				if (c != transform) {
					copy.Attach (c.Clone ());
				}
			}
			foreach (Transform child in transform.children) {
				child.gameObject.Copy ().transform.Adopt (copy.transform);
			}
			return copy;
		}
	}

	public class Transform : Component {
		public Transform parent { get; private set; }
		internal List<Transform> children = new List<Transform> ();
		internal Vector3 localPosition;
		public Quaternion rotation = new Quaternion (0, 0, 0, 1);
		public Vector3 localScale = new Vector3 (1, 1, 1);

		internal Transform () { }

		// The rotation as angles from 0 to 360 degrees, in the order that Quaternion.Euler takes.
		public Vector3 eulerAngles {
			get {
				Quaternion q = rotation;
				double d = 180 / Math.PI;
				double x = Math.Asin (Math.Clamp (2 * (q.w * q.x - q.y * q.z), -1, 1)) * d;
				double y = Math.Atan2 (2 * (q.w * q.y + q.x * q.z), 1 - 2 * (q.x * q.x + q.y * q.y)) * d;
				double z = Math.Atan2 (2 * (q.w * q.z + q.x * q.y), 1 - 2 * (q.x * q.x + q.z * q.z)) * d;
				return new Vector3 ((float)((x + 360) % 360), (float)((y + 360) % 360), (float)((z + 360) % 360));
			}
		}

		// The parent's position plus the own offset; the parents' rotation and scale are not applied.
		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		// Keeps the world position, as the engine does.
		public void SetParent (Transform p) {
			Vector3 world = position;
			Adopt (p);
			position = world;
		}

		internal void Adopt (Transform p) {
			if (parent != null) {
				parent.children.Remove (this);
			}
			parent = p;
			p.children.Add (this);
		}

		// A child by name, or a path of names split by '/'; a leading '/' starts at the scene's roots.
		public Transform Find (string path) {
			string[] names = path.Split ('/');
			List<Transform> level = children;
			if (path.StartsWith ("/")) {
				level = Engine.objects.FindAll (o => o.transform.parent == null).ConvertAll (o => o.transform);
			}
			Transform found = null;
			foreach (string n in names) {
				if (n == "") {
					continue;
				}
				found = level.Find (t => t.gameObject.name == n);
				if (found == null) {
					return null;
				}
				level = found.children;
			}
			return found;
		}

		// Turns the position about the axis through the point, by degrees.
		public void RotateAround (Vector3 point, Vector3 axis, float angle) {
			double len = Math.Sqrt (axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
			double kx = axis.x / len, ky = axis.y / len, kz = axis.z / len;
			double a = angle * Math.PI / 180, c = Math.Cos (a), s = Math.Sin (a);
			Vector3 v = position - point;
			double dot = (kx * v.x + ky * v.y + kz * v.z) * (1 - c);
			position = point + new Vector3 ((float)(v.x * c + (ky * v.z - kz * v.y) * s + kx * dot),
			                                (float)(v.y * c + (kz * v.x - kx * v.z) * s + ky * dot),
			                                (float)(v.z * c + (kx * v.y - ky * v.x) * s + kz * dot));
		}
	}
}

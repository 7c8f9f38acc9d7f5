// Stand-in for UnityEngine's physics (the engine is not rebuilt here): bodies and colliders are
// plain boxes that do not turn; enough for standing, walls, triggers and rays.
using System.Collections.Generic;

namespace UnityEngine {

	public class Collider : Component {
		public bool isTrigger;

		internal virtual void Box (out Vector3 min, out Vector3 max) { min = max = transform.position; }

		// Touching a face is not overlapping.
		internal bool Overlaps (Collider other) {
			Vector3 min, max, omin, omax;
			Box (out min, out max);
			other.Box (out omin, out omax);
			for (int a = 0; a < 3; a++) {
				if (min [a] >= omax [a] - Physics.touch || max [a] <= omin [a] + Physics.touch) {
					return false;
				}
			}
			return true;
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = new Vector3 (1, 1, 1);

		internal override void Box (out Vector3 min, out Vector3 max) {
			Vector3 c = transform.position + center;
			min = c - size * 0.5f;
			max = c + size * 0.5f;
		}
	}

	// Its box is radius to each side on x and z, and height tall on y.
	public class CapsuleCollider : Collider {
		public Vector3 center;
		public float height = 2f;
		public float radius = 0.5f;

		internal override void Box (out Vector3 min, out Vector3 max) {
			Vector3 c = transform.position + center;
			Vector3 half = new Vector3 (radius, height / 2, radius);
			min = c - half;
			max = c + half;
		}
	}

	public class Rigidbody : Component {
		public Vector3 velocity;
		public bool isKinematic;
		public bool useGravity = true;
		internal List<Collider> triggers = new List<Collider> ();

		public Vector3 position {
			get { return transform.position; }
			set { transform.position = value; }
		}
	}

	public struct RaycastHit {
		public Vector3 point;
		public Vector3 normal;
	}

	public static class Physics {
		internal const float touch = 1e-4f;
		const float step = 0.02f;

		// Gravity, then a move along y, x and z that stops at the face of any solid box it would
		// enter, then OnTriggerEnter for each trigger box newly overlapped.
		internal static void Step () {
			int count = Engine.bodies.Count;
			for (int i = 0; i < count; i++) {
				Rigidbody rb = Engine.bodies [i];
				if (rb.isKinematic || !rb.gameObject.activeInHierarchy) {
					continue;
				}
				if (rb.useGravity) {
					rb.velocity.y -= 9.81f * step;
				}
				Collider col = rb.GetComponent<Collider> ();
				if (col == null) {
					rb.position = rb.position + rb.velocity * step;
					continue;
				}
				Move (rb, col, 1);
				Move (rb, col, 0);
				Move (rb, col, 2);
				List<Collider> now = Engine.colliders.FindAll (c => c.isTrigger && c.gameObject.activeInHierarchy && c.Overlaps (col));
				List<Collider> before = rb.triggers;
				rb.triggers = now;
				foreach (Collider trigger in now) {
					if (!before.Contains (trigger)) {
						foreach (Component c in trigger.gameObject.components) {
							if (c is MonoBehaviour b) {
								Engine.Send (b, "OnTriggerEnter", col);
							}
						}
					}
				}
			}
		}

		static void Move (Rigidbody rb, Collider col, int a) {
			float d = rb.velocity [a] * step;
			if (d == 0f) {
				return;
			}
			bool blocked = false;
			Vector3 min, max, omin, omax;
			col.Box (out min, out max);
			foreach (Collider other in Engine.colliders) {
				if (other == col || other.isTrigger || !other.gameObject.activeInHierarchy) {
					continue;
				}
				other.Box (out omin, out omax);
				bool across = true;
				for (int b = 0; b < 3; b++) {
					if (b != a && (min [b] >= omax [b] - touch || max [b] <= omin [b] + touch)) {
						across = false;
					}
				}
				if (!across) {
					continue;
				}
				if (d > 0 && max [a] <= omin [a] + touch && max [a] + d > omin [a] + touch) {
					d = omin [a] - max [a];
					blocked = true;
				}
				if (d < 0 && min [a] >= omax [a] - touch && min [a] + d < omax [a] - touch) {
					d = omax [a] - min [a];
					blocked = true;
				}
			}
			Vector3 p = rb.position;
			p [a] += d;
			rb.position = p;
			if (blocked) {
				rb.velocity [a] = 0f;
			}
		}

		// The nearest collider, triggers included, whose box the ray enters within maxDistance; a
		// box that holds the origin is passed over.
		public static bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = new RaycastHit ();
			bool found = false;
			Vector3 min, max;
			foreach (Collider c in Engine.colliders) {
				if (!c.gameObject.activeInHierarchy) {
					continue;
				}
				c.Box (out min, out max);
				float near = float.NegativeInfinity, far = float.PositiveInfinity;
				int axis = -1;
				for (int a = 0; a < 3 && near <= far; a++) {
					if (direction [a] == 0f) {
						if (origin [a] <= min [a] || origin [a] >= max [a]) {
							far = float.NegativeInfinity;
						}
						continue;
					}
					float t1 = (min [a] - origin [a]) / direction [a], t2 = (max [a] - origin [a]) / direction [a];
					if (t1 > t2) {
						float t = t1; t1 = t2; t2 = t;
					}
					if (t1 > near) {
						near = t1;
						axis = a;
					}
					if (t2 < far) {
						far = t2;
					}
				}
				if (axis < 0 || near < 0 || near > far || near > maxDistance) {
					continue;
				}
				maxDistance = near;
				found = true;
				hitInfo.point = origin + direction * near;
				hitInfo.normal = Vector3.zero;
				hitInfo.normal [axis] = direction [axis] > 0 ? -1f : 1f;
			}
			return found;
		}
	}
}

// A stand-in for the Unity engine: what the scripts in src/ call, run headless by a host through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 down => new Vector3(0, -1, 0);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static float Distance(Vector3 a, Vector3 b) => N.Vector3.Distance(a, b);
		public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
		public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
		public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
	}

	public struct Quaternion {
		internal N.Quaternion q;
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public static class Time {
		public static float time, deltaTime;
	}

	public static class Input {
		public static bool GetButtonDown(string buttonName) => Engine.buttons.Contains(buttonName);
	}

	public static class Application {
		public static int loadedLevel { get; internal set; }
		public static void LoadLevel(int index) => Engine.next = index;
	}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public class Object {
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			var source = original as GameObject ?? ((Component)original).gameObject;
			var clone = (GameObject)source.MemberwiseClone();
			clone.components = source.components.Select(part => {
				var c = (Component)part.MemberwiseClone();
				c.gameObject = clone;
				c.started = false;
				return c;
			}).ToList();
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			Engine.scene.Add(clone);
			return original is Component part ? clone.components[source.components.IndexOf(part)] : clone;
		}

		/// <summary>
		/// Unlike Unity, which can destroy a single component, this stub casts to GameObject, so
		/// passing a component throws.
		/// </summary>
		public static void Destroy(Object obj) => Engine.doomed.Add((GameObject)obj);

		public static T[] FindObjectsOfType<T>() => Engine.scene.SelectMany(g => g.components).OfType<T>().ToArray();
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		internal List<Component> components = new();

		public GameObject() => AddComponent<Transform>();

		public Transform transform => GetComponent<Transform>();

		public T AddComponent<T>() where T : Component, new() {
			var c = new T { gameObject = this };
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		/// <summary>
		/// A tag that is not defined gives an empty array here, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.scene.Where(g => g.tag == tag).ToArray();
	}

	public class Component : Object {
		internal bool started;
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component {
		public Vector3 position;
		public Quaternion rotation = new Quaternion { q = N.Quaternion.Identity };
		public Vector3 forward => N.Vector3.Transform(N.Vector3.UnitZ, rotation.q);
		public Vector3 right => N.Vector3.Transform(N.Vector3.UnitX, rotation.q);

		public void LookAt(Vector3 worldPosition) {
			var d = N.Vector3.Normalize((N.Vector3)worldPosition - position);
			rotation.q = N.Quaternion.CreateFromYawPitchRoll(MathF.Atan2(d.X, d.Z), -MathF.Asin(d.Y), 0);
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		public void StartCoroutine(IEnumerator routine) => Engine.Run(this, routine);
	}

	public class Rigidbody : Component {
		public bool useGravity = true, isKinematic;
		internal N.Vector3 velocity, spin;
		// Mass and inertia are 1; a force acts over the frame it is added in.
		public void AddForce(Vector3 force) => velocity += (N.Vector3)force * Time.deltaTime;
		public void AddTorque(Vector3 torque) => spin += (N.Vector3)torque * Time.deltaTime;
	}

	// A sphere of the given radius around its transform's position.
	public class Collider : Component {
		public float radius = 0.5f;
		public bool isTrigger;
	}

	public class Collision {
		public Collider collider;
	}

	// The host's side: the running scene, its levels, and frames.
	public static class Engine {
		public static readonly List<GameObject> scene = new();
		public static readonly Dictionary<int, Action> levels = new();
		public static readonly HashSet<string> buttons = new();
		internal static readonly HashSet<GameObject> doomed = new();
		internal static int? next;
		static readonly List<(MonoBehaviour owner, IEnumerator routine, float wake)> routines = new();
		static HashSet<(Collider, Collider)> contacts = new();

		public static void Load(int level) {
			scene.Clear(); doomed.Clear(); routines.Clear(); contacts.Clear();
			next = null;
			Application.loadedLevel = level;
			levels[level]();
		}

		public static void Step(float dt) {
			Time.deltaTime = dt;
			Time.time += dt;
			Simulate(dt);
			foreach (var c in scene.ToArray().SelectMany(g => g.components).ToArray()) {
				if (!c.started) {
					c.started = true;
					// Awake runs here on the first frame an object is in the scene, next to Start,
					// while Unity calls Awake as soon as the object is created.
					Send(c, "Awake"); Send(c, "Start");
				}
				// Update is sent even to behaviours whose enabled is false, unlike Unity, which
				// skips disabled ones.
				Send(c, "Update");
			}
			foreach (var r in routines.ToArray())
				if (r.wake <= Time.time && routines.Remove(r)) Run(r.owner, r.routine);
			scene.RemoveAll(doomed.Contains);
			doomed.Clear();
			routines.RemoveAll(r => !scene.Contains(r.owner.gameObject));
			buttons.Clear();
			if (next is int level) Load(level);
		}

		internal static void Run(MonoBehaviour owner, IEnumerator routine) {
			if (routine.MoveNext()) routines.Add((owner, routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
		}

		static void Send(Component c, string message, params object[] args) =>
			c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, args);

		static void Simulate(float dt) {
			foreach (var body in Object.FindObjectsOfType<Rigidbody>().Where(b => !b.isKinematic)) {
				if (body.useGravity) body.velocity.Y -= 9.81f * dt;
				body.transform.position += (Vector3)(body.velocity * dt);
				if (body.spin != N.Vector3.Zero)
					body.transform.rotation.q = N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(body.spin), body.spin.Length() * dt) * body.transform.rotation.q;
			}
			var colliders = Object.FindObjectsOfType<Collider>();
			var touching = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < colliders.Length; i++)
				for (int j = i + 1; j < colliders.Length; j++) {
					Collider a = colliders[i], b = colliders[j];
					// Touching spheres only get their enter messages; unlike Unity, no rigidbody
					// is needed and nothing pushes them apart.
					if (Vector3.Distance(a.transform.position, b.transform.position) >= a.radius + b.radius || !touching.Add((a, b)) || contacts.Contains((a, b)))
						continue;
					bool trigger = a.isTrigger || b.isTrigger;
					foreach (var (self, other) in new[] { (a, b), (b, a) })
						foreach (var c in self.gameObject.components.ToArray())
							Send(c, trigger ? "OnTriggerEnter" : "OnCollisionEnter", trigger ? other : new Collision { collider = other });
				}
			contacts = touching;
		}
	}
}

namespace UnityEngine.UI {
	public class Slider : Behaviour {
		public float value;
	}

	public class Graphic : Behaviour {
		public Color color = new Color(1, 1, 1, 1);
	}

	public class Text : Graphic { }

	public class Image : Graphic { }
}

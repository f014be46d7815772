// A plain stand-in for the Unity engine, written for this project: the frame loop, messages, copies of
// templates, destroys and simple box physics (axis-aligned boxes, fixed frames of 0.02 s). Engine is
// the stand-in's own: Step advances one frame and Clear empties the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const float deltaTime = 0.02f;
		public static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
		internal static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
		static readonly List<BoxCollider2D> colliders = new List<BoxCollider2D>();
		static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
		static readonly List<Routine> routines = new List<Routine>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static HashSet<(BoxCollider2D, BoxCollider2D)> contacts = new HashSet<(BoxCollider2D, BoxCollider2D)>();
		static Dictionary<int, List<BoxCollider2D>> still;
		static List<BoxCollider2D> moving;
		static int frame;
		internal static int ids;

		internal class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator steps;
			public int frame;
			public float wake;
		}

		public static void Clear()
		{
			objects.Clear(); scripts.Clear(); destroys.Clear(); colliders.Clear(); bodies.Clear(); routines.Clear(); contacts.Clear();
			still = null;
			frame = 0;
			Time.time = 0;
			Input.axes.Clear(); Input.keys.Clear(); Input.leftButton = false; Input.mousePosition = default;
			AudioSource.played.Clear();
			Networking.NetworkServer.objects.Clear();
		}

		/// <summary>
		/// Unlike Unity, each Step is one FixedUpdate and one Update over a fixed 0.02 s; Unity
		/// runs FixedUpdate zero or more times per frame of varying length.
		/// </summary>
		public static void Step()
		{
			Time.time = ++frame * deltaTime;
			List<MonoBehaviour> live = scripts.Where(Live).ToList();
			foreach (MonoBehaviour s in live.Where(s => !s.started))
			{
				s.started = true;
				Send(s, "Start");
			}
			foreach (MonoBehaviour s in live) Send(s, "FixedUpdate");
			Physics();
			foreach (MonoBehaviour s in live) Send(s, "Update");
			foreach (Routine r in routines.ToList())
				if (r.frame < frame && r.wake <= Time.time && Live(r.owner)) Advance(r);
			foreach (var due in destroys.Where(d => d.time <= Time.time).ToList())
			{
				destroys.Remove(due);
				Kill(due.obj);
			}
			objects.RemoveAll(o => o.destroyed);
			scripts.RemoveAll(s => s.destroyed);
			colliders.RemoveAll(c => c.destroyed);
			bodies.RemoveAll(b => b.destroyed);
			routines.RemoveAll(r => r.owner.destroyed);
		}

		internal static bool Live(Component c) => !c.destroyed && c.gameObject.activeInHierarchy;

		// Calls a message by name, public or private, on a live script; what it throws is printed.
		internal static void Send(Component c, string message, params object[] args)
		{
			if (!(c is MonoBehaviour) || !Live(c)) return;
			var key = (c.GetType(), message);
			if (!methods.TryGetValue(key, out MethodInfo method))
				methods[key] = method = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try { method?.Invoke(c, args); }
			catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
		}

		internal static void Advance(Routine r)
		{
			bool more;
			try { more = r.steps.MoveNext(); }
			catch (Exception e) { Console.Error.WriteLine(e); more = false; }
			routines.Remove(r);
			if (!more) return;
			r.frame = frame;
			r.wake = r.steps.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
			routines.Add(r);
		}

		internal static Component Attach(GameObject g, Component c)
		{
			c.gameObject = g;
			g.components.Add(c);
			if (c is MonoBehaviour s) scripts.Add(s);
			if (c is BoxCollider2D box) colliders.Add(box);
			if (c is Rigidbody2D body) bodies.Add(body);
			still = null;
			return c;
		}

		static void Kill(Object o)
		{
			if (o is Component c)
			{
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
			if (!(o is GameObject g)) return;
			foreach (Transform child in g.transform.children.ToList()) Kill(child.gameObject);
			g.transform.up?.children.Remove(g.transform);
			g.destroyed = true;
			foreach (Component part in g.components) part.destroyed = true;
			still = null;
		}

		// Copies a template with its children and components. A reference to anything inside the copied
		// hierarchy points at the copy's counterpart; arrays are new arrays; other references stay.
		internal static GameObject Clone(GameObject original, Transform parent)
		{
			var map = new Dictionary<Object, Object>();
			GameObject copy = Copy(original, parent, map);
			// Every field not marked NonSerialized is copied, private ones too. Unity's
			// Instantiate copies serialized fields only and leaves other private fields at their
			// defaults.
			foreach (var (from, to) in map)
				if (to is Component && !(to is Transform))
					for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
						foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
							if (!f.IsDefined(typeof(NonSerializedAttribute))) f.SetValue(to, Map(f.GetValue(from), map));
			return copy;
		}

		static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
		{
			// The copy keeps the template's name, where Unity appends (Clone) to it.
			var g = new GameObject(original.name) { tag = original.tag, self = original.self };
			map[original] = g;
			map[original.transform] = g.transform;
			g.transform.local = original.transform.local;
			g.transform.angle = original.transform.angle;
			g.transform.up = parent;
			parent?.children.Add(g.transform);
			foreach (Component c in original.components.ToList())
				if (!(c is Transform)) map[c] = Attach(g, (Component)Activator.CreateInstance(c.GetType()));
			foreach (Transform child in original.transform.children) Copy(child.gameObject, g.transform, map);
			return g;
		}

		static object Map(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o && map.TryGetValue(o, out Object copy)) return copy;
			if (!(value is Array array)) return value;
			var fresh = (Array)array.Clone();
			for (int i = 0; i < fresh.Length; i++) fresh.SetValue(Map(array.GetValue(i), map), i);
			return fresh;
		}

		internal static GameObject Wake(GameObject g)
		{
			foreach (Component c in g.components.ToList()) Send(c, "Awake");
			foreach (Transform child in g.transform.children.ToList()) Wake(child.gameObject);
			return g;
		}

		internal static (Vector2 min, Vector2 max) Bounds(BoxCollider2D box)
		{
			Vector2 centre = box.transform.position, half = box.size * 0.5f;
			return (centre - half, centre + half);
		}

		// Colliders that may touch x0..x1: those of bodies first, then those standing still, by column.
		internal static IEnumerable<BoxCollider2D> Near(float x0, float x1)
		{
			if (still == null)
			{
				still = new Dictionary<int, List<BoxCollider2D>>();
				moving = colliders.Where(c => c.GetComponent<Rigidbody2D>() != null).ToList();
				foreach (BoxCollider2D c in colliders.Except(moving))
				{
					int column = (int)Math.Floor(c.transform.position.x);
					if (!still.TryGetValue(column, out var list)) still[column] = list = new List<BoxCollider2D>();
					list.Add(c);
				}
			}
			foreach (BoxCollider2D c in moving.ToList()) yield return c;
			for (int x = (int)Math.Floor(x0) - 1; x <= (int)Math.Floor(x1) + 1; x++)
				if (still.TryGetValue(x, out var list))
					foreach (BoxCollider2D c in list) yield return c;
		}

		static IEnumerable<BoxCollider2D> Touching(BoxCollider2D box)
		{
			var (a0, a1) = Bounds(box);
			return Near(a0.x, a1.x).Where(o =>
			{
				if (o.gameObject == box.gameObject || !Live(o)) return false;
				var (b0, b1) = Bounds(o);
				return a0.x < b1.x && b0.x < a1.x && a0.y < b1.y && b0.y < a1.y;
			});
		}

		/// <summary>
		/// This is far simpler than Unity's solver. A body moves along x, then y, and a move into a
		/// solid box is undone with that velocity set to zero. There is no bounce, friction or
		/// OnCollisionEnter2D, only trigger enter and exit.
		/// </summary>
		static void Physics()
		{
			foreach (Rigidbody2D body in bodies.Where(Live).ToList())
			{
				body.velocity.y -= 9.81f * body.gravityScale * deltaTime;
				BoxCollider2D box = body.GetComponent<BoxCollider2D>();
				for (int axis = 0; axis < 2; axis++)
				{
					Vector3 was = body.transform.position, to = was;
					if (axis == 0) to.x += body.velocity.x * deltaTime;
					else to.y += body.velocity.y * deltaTime;
					body.transform.position = to;
					if (box == null || box.isTrigger || !Touching(box).Any(o => !o.isTrigger)) continue;
					body.transform.position = was;
					if (axis == 0) body.velocity.x = 0;
					else body.velocity.y = 0;
				}
			}
			var now = new HashSet<(BoxCollider2D, BoxCollider2D)>();
			foreach (BoxCollider2D box in bodies.Select(b => b.GetComponent<BoxCollider2D>()).Where(b => b != null && Live(b)).ToList())
				foreach (BoxCollider2D other in Touching(box).ToList())
					if (box.isTrigger || other.isTrigger) now.Add(box.id < other.id ? (box, other) : (other, box));
			foreach (var (a, b) in now.Except(contacts).ToList()) { Tell(a, "OnTriggerEnter2D", b); Tell(b, "OnTriggerEnter2D", a); }
			foreach (var (a, b) in contacts.Except(now).ToList()) { Tell(a, "OnTriggerExit2D", b); Tell(b, "OnTriggerExit2D", a); }
			contacts = now;
		}

		static void Tell(Collider2D to, string message, Collider2D other)
		{
			foreach (Component c in to.gameObject.components.ToList()) Send(c, message, other);
		}
	}

	public class Collider2D : Component
	{
		public bool isTrigger;
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float gravityScale = 1;
	}

	public struct RaycastHit2D
	{
		public Transform transform;
		public Vector2 point;
		public float distance;
	}

	public static class Physics2D
	{
		// Every live collider, triggers too, that the segment touches, nearest first; a box holding the origin at 0.
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
		{
			float length = Vector2.Distance(direction, default);
			if (length > 0) direction = direction * (1 / length);
			Vector2 end = origin + direction * distance;
			var hits = new List<RaycastHit2D>();
			foreach (BoxCollider2D c in Engine.Near(Math.Min(origin.x, end.x), Math.Max(origin.x, end.x)))
			{
				if (!Engine.Live(c)) continue;
				var (min, max) = Engine.Bounds(c);
				float near = 0, far = distance;
				if (Slab(origin.x, direction.x, min.x, max.x, ref near, ref far) && Slab(origin.y, direction.y, min.y, max.y, ref near, ref far))
					hits.Add(new RaycastHit2D { transform = c.transform, point = origin + direction * near, distance = near });
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}

		static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
		{
			if (direction == 0) return origin >= min && origin <= max;
			float a = (min - origin) / direction, b = (max - origin) / direction;
			near = Math.Max(near, Math.Min(a, b));
			far = Math.Min(far, Math.Max(a, b));
			return near <= far;
		}
	}
}

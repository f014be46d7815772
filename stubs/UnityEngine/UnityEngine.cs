// A plain stand-in for the Unity engine, written for this project: objects, components, transforms,
// values and devices, with only the members that the game's scripts, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class HideInInspector : Attribute { }

	public class Object
	{
		public string name;
		internal bool destroyed;
		internal readonly int id = ++Engine.ids;

		static bool Gone(Object o) => (object)o == null || o.destroyed;
		public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) && Gone(b) : (object)a == b;
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			// Only GameObjects are copied here; Unity's Instantiate also takes a component and
			// returns that component on the copy.
			GameObject copy = Engine.Clone(original as GameObject, null);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return Engine.Wake(copy) as T;
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return Engine.Wake(Engine.Clone(original as GameObject, parent)) as T;
		}

		public static void Destroy(Object obj, float seconds = 0) => Engine.destroys.Add((obj, Time.time + seconds));
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		public readonly Transform transform;
		internal bool self = true;
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = (Transform)Engine.Attach(this, new Transform());
			Engine.objects.Add(this);
		}

		public bool activeSelf => self;
		public bool activeInHierarchy => !destroyed && self && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>
		/// This only sets the flag, where Unity also sends OnEnable or OnDisable and, on first
		/// activation, Awake.
		/// </summary>
		public void SetActive(bool value) => self = value;

		public T AddComponent<T>() where T : Component, new()
		{
			T component = (T)Engine.Attach(this, new T());
			Engine.Send(component, "Awake");
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		/// <summary>
		/// This matches whole names only; Unity's Find also takes a path with slashes.
		/// </summary>
		public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		/// <summary>
		/// A tag that is not defined gives an empty array here, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		public void StartCoroutine(IEnumerator routine) => Engine.Advance(new Engine.Routine { owner = this, steps = routine });
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public class Transform : Component
	{
		internal Vector3 local;
		internal float angle;
		internal Transform up;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 position
		{
			get => up == null ? local : up.position + up.rotation * local;
			set => local = up == null ? value : new Quaternion(-up.rotation.degrees) * (value - up.position);
		}

		public Quaternion rotation
		{
			get => new Quaternion(up == null ? angle : up.rotation.degrees + angle);
			set => angle = value.degrees - (up == null ? 0 : up.rotation.degrees);
		}

		public Vector3 right => rotation * Vector3.right;

		public Transform parent
		{
			get => up;
			set
			{
				Vector3 at = position;
				Quaternion turn = rotation;
				up?.children.Remove(this);
				up = value;
				value?.children.Add(this);
				position = at;
				rotation = turn;
			}
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);
	}

	public record struct Vector2(float x, float y)
	{
		public static Vector2 down => new Vector2(0, -1);
		public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
	}

	public record struct Vector3(float x, float y, float z)
	{
		public Vector3(float x, float y) : this(x, y, 0) { }
		public static Vector3 down => new Vector3(0, -1);
		public static Vector3 right => new Vector3(1, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		/// <summary>
		/// Ignores z, unlike Unity, which measures in three dimensions.
		/// </summary>
		public static float Distance(Vector3 a, Vector3 b) => Vector2.Distance(a, b);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
		public static Vector3 operator /(Vector3 v, float f) => new Vector3(v.x / f, v.y / f, v.z / f);
	}

	// A turn about z only: the game is 2D.
	public struct Quaternion
	{
		internal readonly float degrees;
		internal Quaternion(float degrees) => this.degrees = degrees;

		public static Quaternion identity => new Quaternion(0);
		/// <summary>
		/// The axis is ignored and Euler keeps only z, unlike Unity, which turns about any axis.
		/// </summary>
		public static Quaternion AngleAxis(float angle, Vector3 axis) => new Quaternion(angle);
		public static Quaternion Euler(Vector3 euler) => new Quaternion(euler.z);
		public Vector3 eulerAngles => new Vector3(0, 0, (degrees % 360 + 360) % 360);

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			double r = q.degrees * Math.PI / 180, cos = Math.Cos(r), sin = Math.Sin(r);
			return new Vector3((float)(v.x * cos - v.y * sin), (float)(v.x * sin + v.y * cos), v.z);
		}
	}

	public static class Mathf
	{
		public const float Rad2Deg = (float)(180 / Math.PI);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);

		// Gradient noise: a hashed unit gradient at each whole point, blended smoothly between them.
		public static float PerlinNoise(float x, float y)
		{
			int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
			float fx = x - x0, fy = y - y0, u = Fade(fx), v = Fade(fy);
			float bottom = Lerp(Gradient(x0, y0, fx, fy), Gradient(x0 + 1, y0, fx - 1, fy), u);
			float top = Lerp(Gradient(x0, y0 + 1, fx, fy - 1), Gradient(x0 + 1, y0 + 1, fx - 1, fy - 1), u);
			return Math.Clamp(0.5f + Lerp(bottom, top, v) * 0.7f, 0, 1);
		}

		static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);
		static float Lerp(float a, float b, float t) => a + (b - a) * t;

		static float Gradient(int x, int y, float dx, float dy)
		{
			uint h = (uint)(x * 73856093 ^ y * 19349663);
			h = (h ^ h >> 13) * 0x5bd1e995;
			double turn = (h ^ h >> 15) % 3600 * Math.PI / 1800;
			return (float)(Math.Cos(turn) * dx + Math.Sin(turn) * dy);
		}
	}

	public static class Random
	{
		static System.Random generator = new System.Random();
		public static void InitState(int seed) => generator = new System.Random(seed);
		public static int Range(int min, int max) => min < max ? generator.Next(min, max) : min;
		/// <summary>
		/// Never returns max, unlike Unity's float Range, which includes it.
		/// </summary>
		public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
	}

	public record struct Color(float r, float g, float b, float a)
	{
		public static Color white => new Color(1, 1, 1, 1);
		public static Color blue => new Color(0, 0, 1, 1);
	}

	public static class Time
	{
		public static float time { get; internal set; }
	}

	public enum KeyCode { Delete }

	// Held by the example: nothing reads a keyboard or a mouse.
	public static class Input
	{
		public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		public static bool leftButton;
		public static Vector3 mousePosition;

		/// <summary>
		/// Gives 0 for an axis never set, unlike Unity, which throws for an axis not defined in its
		/// input settings.
		/// </summary>
		public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetMouseButton(int button) => button == 0 && leftButton;
	}

	// An orthographic view of a fixed screen: its centre at the camera's position.
	public class Camera : MonoBehaviour
	{
		public const float screenWidth = 800, screenHeight = 600, pixelsPerUnit = 32;

		/// <summary>
		/// Takes the first active camera, tagged or not, unlike Unity, which takes the first
		/// enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main => Engine.scripts.OfType<Camera>().FirstOrDefault(c => c.gameObject.activeInHierarchy);

		public Vector3 ScreenToWorldPoint(Vector3 point) =>
			transform.position + new Vector3(point.x - screenWidth / 2, point.y - screenHeight / 2) / pixelsPerUnit;
	}

	public class Sprite : Object { }
	public class AudioClip : Object { }
	public class SpriteRenderer : Component { }

	// No sound device: the clips played are counted by name.
	public class AudioSource : Component
	{
		public static readonly Dictionary<string, int> played = new Dictionary<string, int>();

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			if (clip != null)
				played[clip.name] = played.GetValueOrDefault(clip.name) + 1;
		}
	}

	public class Animator : Component
	{
		[NonSerialized] readonly Dictionary<string, int> integers = new Dictionary<string, int>();
		public void SetInteger(string name, int value) => integers[name] = value;
		public int GetInteger(string name) => integers.GetValueOrDefault(name);
	}
}

// Stand-in for Unity's engine API (not Unity): camera, physics, assets, resources, preferences, web and platform.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine;

public static class Screen {
	/// <summary>
	/// A fixed portrait size that the host can set; Unity reports the real window size, read-only.
	/// </summary>
	public static int width = 1080, height = 1920;
}

public static class Input {
	public static Vector3 mousePosition { get; set; }
}

public static class SystemInfo {
	public static string operatingSystem => RuntimeInformation.OSDescription;
}

public static class Debug {
	public static void Log(object message) => Console.Error.WriteLine(message);
}

public static class Application {
	static string path;
	public static string persistentDataPath {
		get { Directory.CreateDirectory(path ??= Path.Combine(Directory.GetCurrentDirectory(), "PersistentData")); return path; }
		set => path = value;
	}
	/// <summary>
	/// Only prints the URL; Unity opens it.
	/// </summary>
	public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
}

// Kept in memory; Save writes escaped "key=value" lines to PlayerPrefs.txt.
public static class PlayerPrefs {
	internal static Dictionary<string, string> prefs;
	static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
	static Dictionary<string, string> D => prefs ??= !File.Exists(FilePath) ? new()
		: File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(a => Uri.UnescapeDataString(a[0]), a => Uri.UnescapeDataString(a[1]));

	public static bool HasKey(string key) => D.ContainsKey(key);
	public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var v) ? v : defaultValue;
	public static void SetString(string key, string value) => D[key] = value;
	public static int GetInt(string key, int defaultValue = 0) => int.TryParse(GetString(key), out var v) ? v : defaultValue;
	public static void SetInt(string key, int value) => D[key] = value.ToString();
	public static void DeleteKey(string key) => D.Remove(key);
	public static void Save() => File.WriteAllLines(FilePath, D.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
}

public class Camera : Behaviour {
	public Rect rect;
	public float orthographicSize = 5;
	/// <summary>
	/// The enabled flag is ignored; Unity takes only an enabled camera.
	/// </summary>
	public static Camera main => PlayerLoop.All<Camera>().FirstOrDefault(c => c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera");
	// Looks straight down: screen (x, y) is the ground point (x, z).
	public Ray ScreenPointToRay(Vector3 p) => new(new Vector3(p.x, 1000, p.y), Vector3.down);
}

public struct Ray {
	public Vector3 origin, direction;
	public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
}

public struct RaycastHit {
	public Vector3 point;
	public float distance;
	public Collider collider;
	public Transform transform => collider.transform;
}

public class Collider : Component { }

public class BoxCollider : Collider {
	public Vector3 center, size = Vector3.one;
}

public static class Physics {
	// Slab test in each box's local space; a local ray point at t maps to the world ray point at t.
	public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) {
		hit = default;
		foreach (var b in PlayerLoop.All<BoxCollider>()) {
			var o = b.transform.InverseTransformPoint(ray.origin);
			var d = b.transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			var (lo, hi) = (b.center - b.size / 2, b.center + b.size / 2);
			// A ray starting inside a box hits it at distance 0 here; Unity doesn't detect
			// colliders that contain the ray's origin.
			float near = 0, far = maxDistance;
			Slab(o.x, d.x, lo.x, hi.x, ref near, ref far);
			Slab(o.y, d.y, lo.y, hi.y, ref near, ref far);
			Slab(o.z, d.z, lo.z, hi.z, ref near, ref far);
			if (b.gameObject.activeInHierarchy && near <= far && (hit.collider is null || near < hit.distance))
				hit = new RaycastHit { point = ray.origin + ray.direction * near, distance = near, collider = b };
		}
		return hit.collider is not null;
	}

	static void Slab(float o, float d, float lo, float hi, ref float near, ref float far) {
		if (d == 0) {
			if (o < lo || o > hi) near = float.MaxValue;
			return;
		}
		float a = (lo - o) / d, b = (hi - o) / d;
		near = MathF.Max(near, MathF.Min(a, b));
		far = MathF.Min(far, MathF.Max(a, b));
	}
}

public class Light : Behaviour {
	public float intensity = 1;
}

public class AudioClip : Object { }

public class AudioSource : Behaviour {
	public AudioClip clip;
	/// <summary>
	/// No sound is played in this stub.
	/// </summary>
	public void Play() { }
	public void Stop() { }
}

public class Material : Object {
	public Color color = Color.white;
}

public class Renderer : Component {
	Material m;
	public Material material { get => m ??= new Material(); set => m = value; }
}

public class Rigidbody : Component {
	public float mass = 1;
	public Vector3 velocity;
	public bool useGravity = true;
	/// <summary>
	/// The whole force goes into velocity at once, as with Unity's ForceMode.Impulse; Unity's
	/// default mode scales it by the physics time step.
	/// </summary>
	public void AddForce(Vector3 force) => velocity += force / mass;
	internal void Move(float dt) {
		// Only gravity and velocity move the body here; it passes through colliders, unlike in
		// Unity.
		if (useGravity) velocity += new Vector3(0, -9.81f, 0) * dt;
		transform.position += velocity * dt;
	}
}

public class TextAsset : Object {
	public byte[] bytes { get; internal set; }
	public string text => Encoding.UTF8.GetString(bytes);
}

public class Sprite : Object { }

public static class Resources {
	static Dictionary<string, Object> cache = new();

	public static T Load<T>(string path) where T : Object => Load(path) as T;

	public static Object Load(string path) {
		if (cache.TryGetValue(path, out var o)) return o;
		var f = Path.Combine(AppContext.BaseDirectory, "Resources", path);
		var name = Path.GetFileName(path);
		var data = new[] { ".txt", ".bytes" }.Select(e => f + e).FirstOrDefault(File.Exists);
		if (data != null) o = new TextAsset { name = name, bytes = File.ReadAllBytes(data) };
		else if (File.Exists(f + ".prefab")) o = Prefab(f + ".prefab", name);
		return o is null ? null : cache[path] = o;
	}

	// A placeholder prefab: a line a component, then its fields; a bare name is a child object and
	// name=value sets a value. The template is taken out of the scene.
	static GameObject Prefab(string file, string name) {
		var root = new GameObject(name);
		var made = new List<GameObject> { root };
		foreach (var line in File.ReadAllLines(file)) {
			var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
				.FirstOrDefault(t => t.Name == w[0] && t.IsSubclassOf(typeof(Component)))
				?? throw new InvalidDataException(file + ": no component " + w[0]);
			var c = root.Add((Component)Activator.CreateInstance(type));
			foreach (var kv in w.Skip(1).Select(s => s.Split('=', 2))) {
				var fi = type.GetField(kv[0], PlayerLoop.Any)
					?? throw new InvalidDataException(file + ": no field " + kv[0]);
				if (kv.Length == 1) {
					var g = new GameObject(kv[0]);
					made.Add(g);
					g.transform.SetParent(root.transform, false);
					fi.SetValue(c, g);
				} else if (fi.FieldType == typeof(Vector3)) {
					var v = kv[1].Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
					fi.SetValue(c, new Vector3(v[0], v[1], v[2]));
				} else fi.SetValue(c, Convert.ChangeType(kv[1], fi.FieldType, CultureInfo.InvariantCulture));
			}
		}
		PlayerLoop.objs.RemoveAll(made.Contains);
		return root;
	}

	static IEnumerable<Type> Types(Assembly a) {
		try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
	}
}

// Fetches at once (3 s timeout), so a coroutine that yields it resumes on the next frame.
public class WWW {
	static readonly HttpClient http = new() { Timeout = TimeSpan.FromSeconds(3) };
	public string text = "", error;
	public bool isDone => true;

	public WWW(string url) {
		try {
			using var r = http.GetAsync(url).GetAwaiter().GetResult();
			if (r.IsSuccessStatusCode) text = r.Content.ReadAsStringAsync().GetAwaiter().GetResult();
			else error = (int)r.StatusCode + " " + r.ReasonPhrase;
		} catch (Exception e) {
			error = e.Message;
		}
	}

	/// <summary>
	/// Spaces become %20 here; Unity's EscapeURL gives +.
	/// </summary>
	public static string EscapeURL(string s) => Uri.EscapeDataString(s);
}

// Stand-in for Unity's engine API (not Unity): objects, components, transforms, coroutines and the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object {
	internal bool dead;
	public virtual string name { get; set; }

	static bool Live(Object o) => o is not null && !o.dead;
	public static bool operator ==(Object a, Object b) => Live(a) ? ReferenceEquals(a, b) : !Live(b);
	public static bool operator !=(Object a, Object b) => !(a == b);
	public static implicit operator bool(Object o) => Live(o);
	public override bool Equals(object o) => ReferenceEquals(this, o);
	public override int GetHashCode() => base.GetHashCode();
	internal Object Clone() => (Object)MemberwiseClone();

	// As in Unity, the object goes at the end of the frame, or of the frame where Time.time reaches now + t.
	public static void Destroy(Object obj, float t = 0) {
		PlayerLoop.later.Add((obj, Time.now + t));
	}

	internal static void Gone(Object obj) {
		if (obj is GameObject g) g.Kill();
		else if (obj is Component c) { c.gameObject.comps.Remove(c); c.dead = true; }
		else if (obj is not null) obj.dead = true;
	}

	public static T FindObjectOfType<T>() where T : Object => PlayerLoop.All<T>().FirstOrDefault();
	public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

	// Copies the hierarchy, then re-points the copies' fields that pointed into the original.
	public static Object Instantiate(Object original) {
		var g = original as GameObject ?? ((Component)original).gameObject;
		var map = new Dictionary<Object, Object>();
		var copy = g.Copy(map);
		foreach (var o in map.Values) {
			for (var t = o.GetType(); t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(PlayerLoop.Any | BindingFlags.DeclaredOnly)) {
					var v = f.GetValue(o);
					if (v is Object r && map.TryGetValue(r, out var n)) f.SetValue(o, n);
					else if (v is Object[] a) {
						a = (Object[])a.Clone();
						for (int i = 0; i < a.Length; i++) if (a[i] is not null && map.TryGetValue(a[i], out var m)) a[i] = m;
						f.SetValue(o, a);
					}
				}
			if (o is MonoBehaviour b) b.started = false;
			if (o is GameObject h) PlayerLoop.objs.Add(h);
		}
		copy.transform.p = null;
		copy.name = g.name + "(Clone)";
		return original is Component ? map[original] : copy;
	}
}

public class GameObject : Object {
	internal List<Component> comps = new();
	/// <summary>
	/// Any string is taken as a tag here; Unity throws when a tag that is not defined is set.
	/// </summary>
	public string tag = "Untagged";
	public Transform transform { get; private set; }
	public bool activeSelf { get; private set; } = true;
	public bool activeInHierarchy => activeSelf && !dead && (transform.p is null || transform.p.gameObject.activeInHierarchy);

	public GameObject(string name = "New Game Object") {
		this.name = name;
		transform = (Transform)Add(new Transform());
		PlayerLoop.objs.Add(this);
	}

	/// <summary>
	/// Only the flag changes here; Unity also calls OnEnable or OnDisable on the behaviours.
	/// </summary>
	public void SetActive(bool value) => activeSelf = value;
	public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
	public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();

	public static GameObject CreatePrimitive(PrimitiveType type) {
		var g = new GameObject(type.ToString());
		// Only a Renderer is added here, so the primitive has no collider and Physics.Raycast
		// misses it; Unity's primitives come with a collider.
		g.AddComponent<Renderer>();
		return g;
	}

	internal Component Add(Component c) {
		c.gameObject = this;
		comps.Add(c);
		return c;
	}

	internal void Kill() {
		foreach (var k in transform.kids.ToArray()) k.gameObject.Kill();
		transform.p?.kids.Remove(transform);
		transform.p = null;
		dead = true;
		comps.ForEach(c => c.dead = true);
		PlayerLoop.objs.Remove(this);
	}

	internal GameObject Copy(Dictionary<Object, Object> map) {
		var g = (GameObject)Clone();
		map[this] = g;
		g.comps = comps.Select(c => (Component)(map[c] = c.Clone())).ToList();
		var t = (Transform)map[transform];
		t.kids = new();
		foreach (var k in transform.kids) {
			k.gameObject.Copy(map);
			t.kids.Add((Transform)map[k]);
		}
		return g;
	}
}

public class Component : Object {
	public GameObject gameObject { get; internal set; }
	public Transform transform => gameObject.transform;
	public override string name { get => gameObject.name; set => gameObject.name = value; }
	public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Behaviour : Component {
	public bool enabled = true;
	public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour {
	internal bool started;

	public Coroutine StartCoroutine(IEnumerator routine) {
		var c = new Coroutine { owner = this, routine = routine };
		c.Step();
		if (!c.done) PlayerLoop.cos.Add(c);
		return c;
	}
}

public class Transform : Component {
	internal Vector3 lp, ls = Vector3.one;
	internal Quaternion lr = Quaternion.identity;
	internal Transform p;
	internal List<Transform> kids = new();

	public Vector3 localPosition { get => lp; set => lp = value; }
	public Quaternion localRotation { get => lr; set => lr = value; }
	public Vector3 localScale { get => ls; set => ls = value; }
	public Vector3 position { get => TransformPoint(Vector3.zero); set => lp = p is null ? value : p.InverseTransformPoint(value); }
	public Quaternion rotation { get => p is null ? lr : p.rotation * lr; set => lr = p is null ? value : Quaternion.Inverse(p.rotation) * value; }
	Vector3 lossy => p is null ? ls : Vector3.Scale(p.lossy, ls);
	public Transform parent { get => p; set => SetParent(value, true); }
	public int childCount => kids.Count;
	public Transform GetChild(int index) => kids[index];
	public Vector3 right => rotation * Vector3.right;
	public Vector3 up => rotation * Vector3.up;

	public void SetParent(Transform parent, bool worldPositionStays = true) {
		var (wp, wr, ws) = (position, rotation, lossy);
		p?.kids.Remove(this);
		p = parent;
		p?.kids.Add(this);
		if (!worldPositionStays) return;
		position = wp;
		rotation = wr;
		var s = p is null ? Vector3.one : p.lossy;
		ls = new Vector3(ws.x / s.x, ws.y / s.y, ws.z / s.z);
	}

	public void Rotate(Vector3 axis, float angle) => lr = lr * Quaternion.AngleAxis(angle, axis);
	public void RotateAround(Vector3 point, Vector3 axis, float angle) {
		var q = Quaternion.AngleAxis(angle, axis);
		position = point + q * (position - point);
		rotation = q * rotation;
	}
	public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position, Vector3.up);

	public Vector3 TransformPoint(Vector3 v) {
		v = lp + lr * Vector3.Scale(ls, v);
		return p is null ? v : p.TransformPoint(v);
	}
	public Vector3 InverseTransformPoint(Vector3 v) {
		if (p is not null) v = p.InverseTransformPoint(v);
		v = Quaternion.Inverse(lr) * (v - lp);
		return new Vector3(v.x / ls.x, v.y / ls.y, v.z / ls.z);
	}
}

// Counted in double so that long runs do not drift.
public static class Time {
	internal static double now;
	public static float time => (float)now;
}

public class YieldInstruction { }

public class WaitForSeconds : YieldInstruction {
	internal float seconds;
	public WaitForSeconds(float seconds) => this.seconds = seconds;
}

// Resumes on a later frame than it yielded, or once its WaitForSeconds has run out.
public class Coroutine : YieldInstruction {
	internal MonoBehaviour owner;
	internal IEnumerator routine;
	internal bool done;
	object wait;
	int frame;
	double at;

	/// <summary>
	/// A yielded Coroutine waits only one frame here; Unity waits for it to finish.
	/// </summary>
	internal bool Ready => wait is WaitForSeconds w ? Time.now + 1e-4 >= at + w.seconds
		: frame < PlayerLoop.frame;

	internal void Step() {
		if (routine.MoveNext()) (wait, frame, at) = (routine.Current, PlayerLoop.frame, Time.now);
		else done = true;
	}
}

// Not Unity's API: the host drives the frames.
public static class PlayerLoop {
	internal static List<GameObject> objs = new();
	internal static List<Coroutine> cos = new();
	internal static List<(Object o, double at)> later = new();
	internal static int frame;
	internal const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
	static Dictionary<(Type, string), MethodInfo> found = new();

	internal static IEnumerable<T> All<T>() => objs.SelectMany(g => g.comps).OfType<T>();

	/// <summary>
	/// Only Start and Update are called here; Awake, OnEnable, LateUpdate and FixedUpdate never
	/// run, unlike Unity. Physics also moves once per frame by dt, not at Unity's fixed step.
	/// </summary>
	public static void Frame(float dt = 0.1f) {
		Sweep();
		frame++;
		Time.now += dt;
		var bs = All<MonoBehaviour>().ToList();
		foreach (var b in bs) if (b && b.isActiveAndEnabled && !b.started) { b.started = true; Call(b, "Start"); }
		foreach (var b in bs) if (b && b.isActiveAndEnabled && b.started) Call(b, "Update");
		foreach (var c in cos.ToArray())
			if (!c.owner || !c.owner.gameObject.activeInHierarchy) c.done = true;
			else if (c.Ready) c.Step();
		cos.RemoveAll(c => c.done);
		foreach (var r in All<Rigidbody>().ToList()) r.Move(dt);
		Sweep();
	}

	// Destroys that are due; the host's input comes between frames, so a frame first ends what it destroyed.
	static void Sweep() {
		foreach (var d in later.ToArray())
			if (Time.now + 1e-4 >= d.at) { later.Remove(d); Object.Gone(d.o); }
	}

	public static void Reset() {
		foreach (var g in objs.ToArray()) g.Kill();
		cos.Clear();
		later.Clear();
		Time.now = 0;
		PlayerPrefs.prefs = null;
	}

	public static void Quit() {
		foreach (var b in All<MonoBehaviour>().ToList()) Call(b, "OnApplicationQuit");
		PlayerPrefs.Save();
	}

	// Finds the message method, public or private, on the behaviour's class or a base of it.
	static void Call(MonoBehaviour b, string name) {
		var t = b.GetType();
		if (!found.TryGetValue((t, name), out var m)) {
			for (var s = t; m == null && s != typeof(MonoBehaviour); s = s.BaseType)
				m = s.GetMethod(name, Any | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			found[(t, name)] = m;
		}
		m?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
	}
}

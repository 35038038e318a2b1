// Stand-in for Unity's engine API (not Unity): vectors, quaternion, colour, rect and Mathf.
using System;

namespace UnityEngine;

public struct Vector2 {
	public float x, y;
	public Vector2(float x, float y) { this.x = x; this.y = y; }
	public static Vector2 zero => new(0, 0);
	public static Vector2 operator -(Vector2 a) => new(-a.x, -a.y);
	public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
	public static Vector2 operator *(Vector2 a, float f) => new(a.x * f, a.y * f);
	public static implicit operator Vector3(Vector2 v) => new(v.x, v.y);
	public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
}

public struct Vector3 {
	public float x, y, z;
	public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
	public static Vector3 zero => new(0, 0, 0);
	public static Vector3 one => new(1, 1, 1);
	public static Vector3 up => new(0, 1, 0);
	public static Vector3 down => new(0, -1, 0);
	public static Vector3 right => new(1, 0, 0);
	public static Vector3 forward => new(0, 0, 1);
	public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
	public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
	public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
	public static Vector3 operator *(float f, Vector3 a) => a * f;
	public static Vector3 operator /(Vector3 a, float f) => new(a.x / f, a.y / f, a.z / f);
	public float magnitude => MathF.Sqrt(Dot(this, this));
	public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
	public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
	public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
	public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
}

public struct Quaternion {
	public float x, y, z, w;
	public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
	public static Quaternion identity => new(0, 0, 0, 1);

	public static Quaternion AngleAxis(float angle, Vector3 axis) {
		var n = axis.normalized;
		var h = angle * Mathf.Deg2Rad / 2;
		return n.magnitude == 0 ? identity : new(n.x * MathF.Sin(h), n.y * MathF.Sin(h), n.z * MathF.Sin(h), MathF.Cos(h));
	}

	public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

	// The rotation whose z axis is forward and whose y axis is as near up as it can be.
	public static Quaternion LookRotation(Vector3 forward, Vector3 up) {
		var f = forward.normalized;
		var r = Vector3.Cross(up, f).normalized;
		if (r.magnitude == 0) r = Vector3.Cross(Vector3.forward, f).normalized;
		if (r.magnitude == 0) return identity;
		var u = Vector3.Cross(f, r);
		var q = System.Numerics.Quaternion.CreateFromRotationMatrix(new(r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1));
		return new(q.X, q.Y, q.Z, q.W);
	}

	public static Quaternion operator *(Quaternion a, Quaternion b) => new(
		a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
		a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
		a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
		a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

	public static Vector3 operator *(Quaternion q, Vector3 v) {
		var u = new Vector3(q.x, q.y, q.z);
		var t = 2 * Vector3.Cross(u, v);
		return v + q.w * t + Vector3.Cross(u, t);
	}
}

public struct Rect {
	public float x, y, width, height;
	public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
}

public struct Color {
	public float r, g, b, a;
	public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
	public static Color green => new(0, 1, 0);
	public static Color blue => new(0, 0, 1);
	public static Color black => new(0, 0, 0);
	public static Color white => new(1, 1, 1);
	public static Color magenta => new(1, 0, 1);
	public static Color red => new(1, 0, 0);
}

public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

public static class Mathf {
	public const float Deg2Rad = MathF.PI / 180;
	public static float Sin(float f) => MathF.Sin(f);
	public static float Floor(float f) => MathF.Floor(f);
	public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
}

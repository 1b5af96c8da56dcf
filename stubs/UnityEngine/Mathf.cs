// Stand-in for the Unity engine's maths helpers (UnityEngine.Mathf, Random, AnimationCurve, Keyframe): plain C# with the engine's arithmetic.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI * 2f / 360f;
		public const float Rad2Deg = 1f / Deg2Rad;

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				value = min;
			}
			else if (value > max)
			{
				value = max;
			}
			return value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				value = min;
			}
			else if (value > max)
			{
				value = max;
			}
			return value;
		}

		public static float Clamp01(float value)
		{
			return value < 0f ? 0f : (value > 1f ? 1f : value);
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			if (Math.Abs(target - current) <= maxDelta)
			{
				return target;
			}
			return current + Sign(target - current) * maxDelta;
		}

		public static float SmoothStep(float from, float to, float t)
		{
			t = Clamp01(t);
			t = -2f * t * t * t + 3f * t * t;
			return to * t + from * (1f - t);
		}

		public static float Repeat(float t, float length)
		{
			return Clamp(t - Floor(t / length) * length, 0f, length);
		}

		// 2D gradient noise: a hashed unit gradient at each lattice point, quintic fade between them,
		// rescaled from about [-0.71, 0.71] to [0, 1].
		static readonly int[] s_Perm = BuildPermutation();
		static readonly float[] s_GradX = { 1f, 0.70710678f, 0f, -0.70710678f, -1f, -0.70710678f, 0f, 0.70710678f };
		static readonly float[] s_GradY = { 0f, 0.70710678f, 1f, 0.70710678f, 0f, -0.70710678f, -1f, -0.70710678f };

		static int[] BuildPermutation()
		{
			int[] p = new int[512];
			for (int i = 0; i < 256; i++)
			{
				p[i] = i;
			}
			uint state = 0x9E3779B9u;
			for (int i = 255; i > 0; i--)
			{
				state ^= state << 13;
				state ^= state >> 17;
				state ^= state << 5;
				int j = (int)(state % (uint)(i + 1));
				int tmp = p[i];
				p[i] = p[j];
				p[j] = tmp;
			}
			for (int i = 0; i < 256; i++)
			{
				p[i + 256] = p[i];
			}
			return p;
		}

		static float Fade(float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }

		static float Grad(int hash, float dx, float dy)
		{
			int g = hash & 7;
			return s_GradX[g] * dx + s_GradY[g] * dy;
		}

		/// <summary>
		/// The noise comes from this stub's own shuffled table and eight gradients, so its values
		/// need not match Unity's at the same point. The result is clamped to [0, 1], where Unity's
		/// can stray slightly outside that range.
		/// </summary>
		public static float PerlinNoise(float x, float y)
		{
			double fx = Math.Floor(x), fy = Math.Floor(y);
			int xi = (int)((long)fx & 255), yi = (int)((long)fy & 255);
			float dx = (float)(x - fx), dy = (float)(y - fy);
			int aa = s_Perm[s_Perm[xi] + yi], ab = s_Perm[s_Perm[xi] + yi + 1];
			int ba = s_Perm[s_Perm[xi + 1] + yi], bb = s_Perm[s_Perm[xi + 1] + yi + 1];
			float u = Fade(dx), v = Fade(dy);
			float n0 = Grad(aa, dx, dy) + (Grad(ba, dx - 1f, dy) - Grad(aa, dx, dy)) * u;
			float n1 = Grad(ab, dx, dy - 1f) + (Grad(bb, dx - 1f, dy - 1f) - Grad(ab, dx, dy - 1f)) * u;
			float n = n0 + (n1 - n0) * v;
			return Clamp01(0.5f + n * 0.70710678f);
		}
	}

	public static class Random
	{
		/// <summary>
		/// System.Random is seeded by default here and the stub has no seed or InitState, so a
		/// run's sequence cannot be replayed as Unity's Random.InitState allows.
		/// </summary>
		static System.Random s_Random = new System.Random();

		// Uniform in [0, 1], both ends included.
		static float Value01()
		{
			return s_Random.Next(0x1000001) / (float)0x1000000;
		}

		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * Value01();
		}

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive > minInclusive)
			{
				return (int)(minInclusive + (long)(s_Random.NextDouble() * ((long)maxExclusive - minInclusive)));
			}
			if (maxExclusive < minInclusive)
			{
				return (int)(minInclusive - (long)(s_Random.NextDouble() * ((long)minInclusive - maxExclusive)));
			}
			return minInclusive;
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = s_Random.NextDouble() * 2.0 * Math.PI;
				double radius = Math.Sqrt(Value01());
				return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
			}
		}
	}

	[Serializable]
	public struct Keyframe
	{
		float m_Time;
		float m_Value;
		float m_InTangent;
		float m_OutTangent;

		public Keyframe(float time, float value)
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = 0f;
			m_OutTangent = 0f;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = inTangent;
			m_OutTangent = outTangent;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public AnimationCurve()
		{
		}

		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set
			{
				m_Keys = new List<Keyframe>(value ?? new Keyframe[0]);
				m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return m_Keys.Count; } }

		public Keyframe this[int index] { get { return m_Keys[index]; } }

		// Cubic Hermite between neighbouring keys using their tangents; clamped outside the keys.
		public float Evaluate(float time)
		{
			// Outside the keys this always holds the end values, because the stub has no
			// preWrapMode or postWrapMode, which in Unity can loop or ping-pong the curve.
			// Segments are plain unweighted Hermite, where Unity also supports weighted tangents.
			int n = m_Keys.Count;
			if (n == 0)
			{
				return 0f;
			}
			if (time <= m_Keys[0].time)
			{
				return m_Keys[0].value;
			}
			if (time >= m_Keys[n - 1].time)
			{
				return m_Keys[n - 1].value;
			}
			int i = 1;
			while (m_Keys[i].time <= time)
			{
				i++;
			}
			Keyframe k0 = m_Keys[i - 1];
			Keyframe k1 = m_Keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
			{
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, tangent, tangent), new Keyframe(timeEnd, valueEnd, tangent, tangent));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
			{
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}
}

// Stand-in for the Unity engine: Random (xorshift128 generator, seeded as Unity seeds it)
using System;

namespace UnityEngine {
	public static class Random {
		static uint s0, s1, s2, s3;

		static Random() {
			InitState(Environment.TickCount);
		}

		public static void InitState(int seed) {
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		static uint Next() {
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// Between 0 and 1, both included.
		public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

		// Both ends included.
		public static float Range(float min, float max) {
			return min + (max - min) * value;
		}

		// Max excluded; min when they are equal; with min above max, in (max, min].
		public static int Range(int min, int max) {
			if (min < max) {
				return (int)(min + Next() % (uint)((long)max - min));
			}
			if (min > max) {
				return (int)(min - Next() % (uint)((long)min - max));
			}
			return min;
		}
	}
}

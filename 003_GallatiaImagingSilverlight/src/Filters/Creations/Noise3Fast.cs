/*
 * Computes smooth pseudo-random noise using only integer 16.16 arithmetic. A fixed permutation
 * table picks a gradient at each lattice corner. Noise blends the eight corners of a point's cell
 * using the fade curve, and PerlinNoise3D sums several octaves and maps the result to a byte
 * centred on 128.
 */
using System;

namespace Gallatia.Imaging.Silverlight.Filters.Creations
{
	/// <summary>
	/// Perlin gradient noise in 16.16 fixed point, summed over octaves and returned as 0..255.
	/// </summary>
	public static class Noise3Fast
	{
		/// <summary>
		/// 1.0 in 16.16.
		/// </summary>
		const int One = 1 << 16;
		static readonly int[] _perm = CreatePermutation();

		static int[] CreatePermutation()
		{
			int[] p = new int[512];
			// A fixed seed gives the same table, and so the same noise, on every run.
			Random random = new Random(1);
			for (int i = 0; i < 256; i++)
				p[i] = i;
			for (int i = 255; i > 0; i--)
			{
				int j = random.Next(i + 1);
				int t = p[i];
				p[i] = p[j];
				p[j] = t;
			}
			// The second copy lets indices up to 511, such as p[AA + 1], work without wrapping.
			Array.Copy(p, 0, p, 256, 256);
			return p;
		}

		public static int Fix(double v)
		{
			// For example, Fix(0.5) = 32768.
			return (int)(v * One);
		}

		// 6t^5 - 15t^4 + 10t^3 for t in 0..One
		static int Fade(int t)
		{
			// t3 is t^3 in 16.16; at t = 32768 (0.5) the whole curve comes out at 32768, which is
			// 0.5.
			long t3 = ((long)t * t >> 16) * t >> 16;
			return (int)(t3 * (((long)t * (6L * t - 15 * One) >> 16) + 10 * One) >> 16);
		}

		static int Lerp(int w, int a, int b)
		{
			// w is in 16.16: w = 0 gives a and w = One gives b.
			return a + (int)((long)w * (b - a) >> 16);
		}

		static int Grad(int hash, int x, int y, int z)
		{
			// The low four bits pick one of twelve edge directions; values 12..15 repeat four of
			// them.
			int h = hash & 15;
			int u = h < 8 ? x : y;
			int v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
			return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
		}

		// One octave, about -One..One.
		static int Noise(int x, int y, int z)
		{
			int[] p = _perm;
			// The integer lattice cell, wrapped to 0..255; the masks below keep only the fraction.
			int X = (x >> 16) & 255, Y = (y >> 16) & 255, Z = (z >> 16) & 255;
			x &= 0xffff;
			y &= 0xffff;
			z &= 0xffff;
			int u = Fade(x), v = Fade(y), w = Fade(z);
			int A = p[X] + Y, AA = p[A] + Z, AB = p[A + 1] + Z;
			int B = p[X + 1] + Y, BA = p[B] + Z, BB = p[B + 1] + Z;
			return Lerp(w,
				Lerp(v, Lerp(u, Grad(p[AA], x, y, z), Grad(p[BA], x - One, y, z)),
					Lerp(u, Grad(p[AB], x, y - One, z), Grad(p[BB], x - One, y - One, z))),
				Lerp(v, Lerp(u, Grad(p[AA + 1], x, y, z - One), Grad(p[BA + 1], x - One, y, z - One)),
					Lerp(u, Grad(p[AB + 1], x, y - One, z - One), Grad(p[BB + 1], x - One, y - One, z - One))));
		}

		/// <summary>
		/// x, y, z in 16.16; each octave halves the amplitude, scales x by sx and y by sy (16.16) and doubles z.
		/// </summary>
		public static byte PerlinNoise3D(int x, int y, int z, int sx, int sy, int octaves)
		{
			long sum = 0, total = 0;
			int amplitude = One;
			for (int i = 0; i < octaves; i++)
			{
				sum += (long)Noise(x, y, z) * amplitude;
				total += amplitude;
				amplitude >>= 1;
				x = (int)((long)x * sx >> 16);
				y = (int)((long)y * sy >> 16);
				z <<= 1;
			}
			// sum/total is the amplitude-weighted mean in 16.16; scaled by 128 and shifted, a mean
			// of 0 maps to 128 and about ±One maps to 0 or 256 before clamping.
			long value = 128 + (sum * 128 / total >> 16);
			return (byte)(value < 0 ? 0 : (value > 255 ? 255 : value));
		}

		public static int NoiseFast2D(float x, float y, int octaves)
		{
			// z stays 0 through every octave, because 0 doubled is still 0, while x and y double
			// each octave.
			return PerlinNoise3D(Fix(x), Fix(y), 0, Fix(2), Fix(2), octaves);
		}
	}
}

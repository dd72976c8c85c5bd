/*
 * Generates nebula and star pixels directly into 32-bit ARGB arrays, row by row. CreateNebula
 * first fills the shared lookup table _expFilter for the given cover and sharpness. For each pixel
 * it then either places a random gray star or builds a colour from four noise samples passed
 * through that table. CreateStars only scatters stars, blending them onto the existing pixels.
 */
using System;
using System.Windows;
using Gallatia.Imaging.Filters;
using Gallatia.Imaging.Core;

namespace Gallatia.Imaging.Silverlight.Filters.Creations
{
	public class NebulaHelper
	{
		/// <summary>
		/// Static, and rewritten by every CreateNebula call before it is used.
		/// </summary>
		static byte[] _expFilter = new byte[256];

		/// <summary>
		/// Values at or below 255 - cover map to 0, and above that the output rises toward 255.
		/// Example with cover 150 and sharpness 0.985: value 105 gives 0; value 255 gives gap 150,
		/// 0.985^150 ≈ 0.104, and 255 - 26.4 truncates to 228.
		/// </summary>
		static byte ExpFilter(byte value, float cover, float sharpness)
		{
			float gap = value - (255 - cover);
			if (gap < 0)
			    gap = 0;

			value = (byte)(255 - Math.Pow(sharpness, gap) * 255);
			return value;
		}
		static void PrecompExpFilter(float cover, float sharpness)
		{
			for (int i = 0; i < 256; i++)
				_expFilter[i] = ExpFilter((byte)i, cover, sharpness);
		}

		public static bool CreateNebula(int width, int height, int[] pixelsARGB,
			float cover, 
			float sharpness, 
			float starProbability,
			float time,
			ProgressHandler progress,
			IUserInterface ui)
		{
			Random rand = new Random();

			// Noise coordinates step by zoom / size per pixel, where size is the longer side, so
			// the pattern scales with the image and uses the same step on both axes.
			int size = width > height ? width : height;

			int zoom = Noise3Fast.Fix(2);
			int noiseXY = zoom / size;
			int noiseZT = zoom / size;

			// The four time offsets give the mask and the three colour channels different third
			// coordinates into the same noise function.
			int t1 = Noise3Fast.Fix(time);
			int t2 = Noise3Fast.Fix(time + 3);
			int t3 = Noise3Fast.Fix(time + 4);
			int t4 = Noise3Fast.Fix(time + 5);

			int sx = Noise3Fast.Fix(2);
			int sy = Noise3Fast.Fix(2);

			PrecompExpFilter(cover, sharpness);
			int starProb;
			// Roughly one pixel in starProb becomes a star; the default Stars value of 0.5 gives
			// 200. Zero or negative input turns stars off. Above 100 the integer result is 0,
			// which the > 0 check also treats as no stars.
			if (starProbability <= 0)
				starProb = -1;
			else
				starProb = (int)(100 / starProbability);
			int i = 0;
			for (int y = 0; y < height; y++)
			{
				if (progress != null)
				{
					// A true return from the callback cancels; the caller then gets false, with
					// the rows done so far already written.
					if (progress(ui, 100 * y / height, null))
						return false;
				}

				for (int x = 0; x < width; x++)
				{
					if (starProb > 0 && rand.Next(starProb) == 0)
					{
						// A star is an opaque gray with a level from 64 to 127.
						byte b = (byte)(64 + rand.Next(64));
						uint px2 = 0xff000000 + ((uint)b << 16) + ((uint)b << 8) + (uint)b;
						pixelsARGB[i++] = (int)px2;
					}
					else
					{
						int xn = x * noiseXY;
						int yn = y * noiseZT;
						byte value = Noise3Fast.PerlinNoise3D(xn, yn, t1, sx, sy, 7);
						value = _expFilter[value];
						// A pixel the table maps to 0 becomes opaque black and skips the three
						// colour samples.
						if (value == 0)
							pixelsARGB[i++] = unchecked((int)0xff000000);
						else
						{
							byte red = Noise3Fast.PerlinNoise3D(xn, yn, t2, sx, sy, 2);
							byte green = Noise3Fast.PerlinNoise3D(xn, yn, t3, sx, sy, 2);
							byte blue = Noise3Fast.PerlinNoise3D(xn, yn, t4, sx, sy, 2);

							red = _expFilter[red];
							green = _expFilter[green];
							blue = _expFilter[blue];
							// Each channel is value × channel / 256, shifted into place; for
							// green, & 0xff00 keeps just the high byte, which is already in
							// position. For example, value 128 and red 200 give 25600 >> 8 = 100.
							pixelsARGB[i++] = (int)(0xff000000 + ((value * red) >> 8 << 16) + (value * green & 0xff00) + ((value * blue) >> 8));
						}
					}
				}
			}

			if (progress != null)
				progress(ui, 100, null);

			return true;
		}

		public static void CreateStars(int[] pixels, int width, int height, float starProbability)
		{
			Random rand = new Random();
			int starProb;
			if (starProbability <= 0)
				starProb = -1;
			else
				starProb = (int)(100 / starProbability);

			int i = 0;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					if (starProb > 0 && rand.Next(starProb) == 0)
					{
						uint st = (uint)(64 + rand.Next(64));
						Utilities.DrawingHelper.AlphaBlendNormalOnPremultiplied(pixels, i, (int)st, (st << 16) + st, st);
					}
					// i advances for every pixel, star or not, so it stays equal to y * width + x.
					i++;
				}
			}
		}
	}

}

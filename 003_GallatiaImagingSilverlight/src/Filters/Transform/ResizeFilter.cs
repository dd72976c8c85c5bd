/*
 * Resamples by box filtering each axis separately. Weights gives, per result column and per result
 * row, the first source cell and the overlap fractions. Apply multiplies a row weight by a column
 * weight for each source pixel in that window and sums the four channels.
 */
using System;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Transform
{
	public class ResizeFilter : SizeBaseFilter
	{
		public ResizeFilter()
			: base(true)
		{
		}

		public override string Name
		{
			get { return "Resize"; }
		}

		public override string Info
		{
			get { return "Resamples the image to a new size"; }
		}

		// Each result pixel averages the source area it covers; when enlarging, a one pixel area, which interpolates linearly.
		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int w = bitmap.Width;
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			int[] firstX = new int[result.Width];
			int[] firstY = new int[result.Height];
			// Built once per axis rather than per pixel; firstX and firstY are filled as a side
			// effect.
			float[][] weightsX = Weights(w, result.Width, firstX);
			float[][] weightsY = Weights(bitmap.Height, result.Height, firstY);
			int i = 0;
			for (int y = 0; y < result.Height; y++)
			{
				float[] wy = weightsY[y];
				for (int x = 0; x < result.Width; x++)
				{
					float[] wx = weightsX[x];
					float a = 0, r = 0, g = 0, b = 0;
					for (int j = 0; j < wy.Length; j++)
					{
						int row = (firstY[y] + j) * w + firstX[x];
						for (int k = 0; k < wx.Length; k++)
						{
							// The 2-D weight is the product of the axis weights, and each axis
							// list sums to 1, so the total does too.
							float f = wy[j] * wx[k];
							int c = src[row + k];
							a += f * (byte)(c >> 24);
							r += f * (byte)(c >> 16);
							g += f * (byte)(c >> 8);
							b += f * (byte)c;
						}
					}
					// Adding 0.5 before truncating rounds each channel to the nearest integer.
					dst[i++] = (int)(a + 0.5f) << 24 | (int)(r + 0.5f) << 16 | (int)(g + 0.5f) << 8 | (int)(b + 0.5f);
				}
			}
			return result;
		}

		// For each of the size target cells: its first source cell and the weights of the source cells it covers.
		private static float[][] Weights(int sourceSize, int size, int[] first)
		{
			var weights = new float[size][];
			for (int i = 0; i < size; i++)
			{
				double a = (double)i * sourceSize / size;
				double b = (double)(i + 1) * sourceSize / size;
				// Enlarging, e.g. 2 to 4 pixels: cell 1 spans 0.5..1 and is widened to 0.25..1.25,
				// giving weights 0.75 and 0.25 on source cells 0 and 1.
				if (b - a < 1)
				{
					// Clamping to 0..sourceSize-1 keeps the one-pixel window, and so every index
					// read, inside the source at the edges.
					a = Math.Min(Math.Max((a + b - 1) / 2, 0), sourceSize - 1);
					b = a + 1;
				}
				first[i] = (int)a;
				weights[i] = new float[(int)Math.Ceiling(b) - first[i]];
				for (int k = 0; k < weights[i].Length; k++)
				{
					int cell = first[i] + k;
					weights[i][k] = (float)((Math.Min(b, cell + 1) - Math.Max(a, cell)) / (b - a));
				}
			}
			return weights;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			DrawingHelper.Fill(result, (int)color);
			return result;
		}
	}
}

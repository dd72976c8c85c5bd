/*
 * Maps the image to metallic tones: per-pixel luminance is blurred, looked up in a wave-shaped
 * 256-entry table and tinted silver at the source alpha. Progress is reported at 30, 70 and 100; a
 * true return at the first two stops with the result unfinished.
 */
using System;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class LiquidMetalFilter : SilverlightFilter
	{
		public override bool MustReportProgress
		{
			get { return true; }
		}

		public override string Name
		{
			get { return "Liquid Metal"; }
		}

		public override string Info
		{
			get { return "Turns the image into shiny liquid metal"; }
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}

		[DoubleProperty(Name = "Shine", DisplayOrder = 0, Min = 0.5, Max = 5, DefaultValue = 1.5, Info = "", DisplayFormat = "0.0")]
		public double Shine { get; set; }

		[DoubleProperty(Name = "Smoothness", DisplayOrder = 1, Min = 0, Max = 20, DefaultValue = 3, Info = "", DisplayFormat = "0")]
		public double Smoothness { get; set; }

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			int[] lum = new int[src.Length];
			for (int i = 0; i < src.Length; i++)
			{
				lum[i] = Luminance(src[i]);
			}
			if (progressCallback != null && progressCallback(UserInterface, 30, null))
				return result;

			// lum is blurred in place and then used directly as the chrome index below.
			FastBlur.BlurSingle(lum, bitmap.Width, bitmap.Height, (int)Smoothness);
			if (progressCallback != null && progressCallback(UserInterface, 70, null))
				return result;

			byte[] chrome = Chrome();
			for (int i = 0; i < src.Length; i++)
			{
				dst[i] = Metal((byte)(src[i] >> 24), chrome[lum[i]]);
			}
			if (progressCallback != null)
				progressCallback(UserInterface, 100, null);
			return result;
		}

		private static int Luminance(int c)
		{
			// Rec. 709 luma weights scaled to 2^15; they sum to 32768, so white maps to 255.
			return ((byte)(c >> 16) * 6966 + (byte)(c >> 8) * 23436 + (byte)c * 2366) >> 15;
		}

		// Shading to chrome: dark, bright and dark again, Shine times over.
		private byte[] Chrome()
		{
			byte[] chrome = new byte[256];
			for (int i = 0; i < 256; i++)
			{
				// Starts dark at 0 and swings through Shine cycles: Shine 1.5 is bright at 85,
				// dark at 170 and bright again at 255.
				chrome[i] = (byte)(127.5 - 127.5 * Math.Cos(2 * Math.PI * Shine * i / 255));
			}
			return chrome;
		}

		// A cool silver of brightness v, premultiplied by alpha a.
		private static int Metal(int a, int v)
		{
			v = v * a / 255;
			// Blue is kept, and red and green are scaled by 230/256 and 242/256; full white at
			// full alpha gives 229, 241, 255.
			return a << 24 | (v * 230 >> 8) << 16 | (v * 242 >> 8) << 8 | v;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			// Blur leaves a flat image flat, so one table lookup gives the fill colour.
			DrawingHelper.Fill(result, Metal((byte)(color >> 24), Chrome()[Luminance((int)color)]));
			return result;
		}
	}
}

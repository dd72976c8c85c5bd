/*
 * Overlays a film color at a fixed opacity on each pixel, per channel: film·opacity/255 +
 * pixel·(255−opacity)/255. The protected fields hold the film color and the opacity out of 255.
 * Apply writes opaque pixels, while ApplyOnConstant also blends the constant color's alpha and
 * fills result with that one value.
 */
using System.Windows;
using Gallatia.Imaging;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
	public abstract class ConstantColorFilter : SilverlightFilter
	{
		/// <summary>
		/// Only the RGB bytes serve as the film color; with all of them zero, the default film
		/// darkens the image.
		/// </summary>
		protected uint _filterColor = 0x4F000000;
		protected uint _opacity = 79;

		public ConstantColorFilter()
			: base(null)
		{
			TitlePaintEffect = "paint film";
			TitleEraseEffect = "erase film";
			TitleResetToEffect = "film";
			TitleResetToOriginal = "original";
			SetPropertyStorageAndInitValues(this);
		}

		public override string Name
		{
			get { return "Thin Film"; }
		}

		public override string Info
		{
			get { return "Applies a thin film on top of image"; }
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] source = bitmap.Pixels;
			int[] target = result.Pixels;

			int count = source.Length;

			uint colorFilm = _filterColor;
			uint colorFilmOpacity = _opacity;

			uint filmR = (colorFilm >> 16) & 255;
			uint filmG = (colorFilm >> 8) & 255;
			uint filmB = colorFilm & 255;

			// Multiplying by 32897 and shifting by 23 approximates division by 255, since
			// 255·32897 is just above 2^23. The largest product, 255·255·32897, still fits in a
			// uint.
			filmR = (filmR * _opacity * 32897) >> 23;
			filmG = (filmG * _opacity * 32897) >> 23;
			filmB = (filmB * _opacity * 32897) >> 23;

			{
				uint r, g, b, pixel;
				for (int i = 0; i < count; i++)
				{
					pixel = (uint)source[i];

					r = (pixel >> 16) & 255;
					g = (pixel >> 8) & 255;
					b = pixel & 255;

					// The film and pixel parts add to at most 255, so no channel spills into its
					// neighbour. Example: opacity 79 and channel 200 give 200·176·32897>>23 = 138,
					// plus the film part.
					pixel = 0xff000000 | ((filmR + (r * (255 - colorFilmOpacity) * 32897 >> 23)) << 16) | ((filmG + (g * (255 - colorFilmOpacity) * 32897 >> 23)) << 8) | (filmB + (b * (255 - colorFilmOpacity) * 32897 >> 23));
					target[i] = (int)pixel;
				}
			}

			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			uint colorFilm = _filterColor;
			uint colorAlpha = _opacity;

			uint filmR = (colorFilm >> 16) & 255;
			uint filmG = (colorFilm >> 8) & 255;
			uint filmB = colorFilm & 255;

			filmR = (filmR * _opacity * 32897) >> 23;
			filmG = (filmG * _opacity * 32897) >> 23;
			filmB = (filmB * _opacity * 32897) >> 23;

			uint alpha = (color >> 24);
			uint r = (color >> 16) & 255;
			uint g = (color >> 8) & 255;
			uint b = color & 255;

			// The constant's alpha is blended the same way, so opacity 79 over a fully transparent
			// color gives alpha 79.
			uint pixel = (colorAlpha + (alpha * (255 - colorAlpha) * 32897 >> 23)) << 24 | ((filmR + (r * (255 - colorAlpha) * 32897 >> 23)) << 16) | ((filmG + (g * (255 - colorAlpha) * 32897 >> 23)) << 8) | (filmB + (b * (255 - colorAlpha) * 32897 >> 23));
			DrawingHelper.Fill(result, (int)pixel);

			return result;
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}
	}
}

/*
 * Composites a bundled overlay picture onto a photo in two stages. UiThreadPreprocess loads the
 * chosen overlay from the application resources, scales it, offsets it by Origin and renders it
 * into the result bitmap. When the overlay might leave gaps, it first floods that bitmap with
 * _fillColor. Apply then treats the source bitmap as the base and the rendered result pixels as
 * the overlay layer. It optionally desaturates the base, combines the two with the blend mode
 * picked by Mode, and mixes the outcome back toward the untouched source by Amount, so it relies
 * on the preprocess having run first on the same result bitmap.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Filters;
using Gallatia.Imaging.Filters.Effects;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	namespace Phone
	{
		public abstract class OverlayBaseFilter : CacheBaseFilter
		{
			/// <summary>
			/// Side length, scaled by ScaleFactor, above which the large overlay variant is used
			/// instead of the small one.
			/// </summary>
			private const int THUMB_MAX_SIZE = 200;

			/// <summary>
			/// Overlay resource paths in pairs per image number: the even index holds the small
			/// variant and the following odd index the large one; derived classes fill it.
			/// </summary>
			protected string	[]_images;
			private Image		_image;
			private	TranslateTransform	_transform = new TranslateTransform();
			/// <summary>
			/// ARGB value written over the whole result before rendering when the overlay may not
			/// cover it.
			/// </summary>
			protected int		_fillColor;

			public OverlayBaseFilter() :
				base(null)
			{

				TitlePaintEffect	= "paint effect";
				TitleEraseEffect	= "paint orig";
				TitleResetToEffect	= "effect";
				TitleResetToOriginal= "original";

				SetPropertyStorageAndInitValues(this);
				HasUiThreadStepNotEncouraged = true;
			}

			[DoubleProperty(Name = "Amount", DisplayOrder = 0, Min = 0, Max = 1, DefaultValue = 1, Info = "", DisplayFormat = "0%")]
			public virtual double Amount { get; set; }
			[DoubleProperty(Name = "Color Pre-soak", DisplayOrder = 1, Min = 0, Max = 1, DefaultValue = 1, Info = "", DisplayFormat = "0%")]
			public virtual double Saturation { get; set; }
			[DoubleProperty(Name = "Image Number", DisplayOrder = 2, Min = 0, Max = 20, DefaultValue = 0, Info = "", Hide=true)]
			public virtual double ImageNo { get; set; }
			[PositionProperty(Name = "location", DisplayOrder = 3, X = 0.5, Y = 0.5, Info = "")]
			public virtual Point Origin { get; set; }
			[DoubleProperty(Name = "Blend Mode", DisplayOrder = 4, Min = 0, Max = 9, DefaultValue = 3, Info = "")]
			public virtual double Mode { get; set; }
			[BooleanProperty(Name = "fill", DisplayOrder = 5, DefaultValue = true, Info = "")]
			public virtual bool IsFilled { get; set; }

			public override void ClearCache()
			{
				base.ClearCache();
				// Dropping the Image makes the next UiThreadPreprocess build a fresh one.
				_image = null;
			}

			public override void UiThreadPreprocess(SilverlightBitmap bitmap, SilverlightBitmap result)
			{
				if (_image == null)
				{
					_image = new Image();
				}

				// Example: ImageNo 2 on a 1000-pixel-wide bitmap with ScaleFactor 1 gives index 4,
				// then 5 because 1000 exceeds 200.
				int index = (int)ImageNo;
				index <<= 1;
				if (bitmap.Width > THUMB_MAX_SIZE * ScaleFactor || bitmap.Height > THUMB_MAX_SIZE * ScaleFactor)
					index++;


				StreamResourceInfo sr = Application.GetResourceStream(new System.Uri(_images[index], UriKind.Relative));
				BitmapImage bitmapSource;
				using (sr.Stream)
				{
					bitmapSource = new BitmapImage();
					bitmapSource.CreateOptions = BitmapCreateOptions.None;
					bitmapSource.SetSource(sr.Stream);
					_image.Source = bitmapSource;
				}

				if (IsFilled)
				{
					_image.Stretch = Stretch.UniformToFill;
				}
				else
				{
					_image.Stretch = Stretch.Uniform;
				}

				_image.Width = bitmap.Width;
				_image.Height = bitmap.Height;


				Point origin = Origin;
				double x = origin.X;
				double y = origin.Y;

				// A filled overlay centred at (0.5, 0.5) covers the whole frame, so the background
				// is cleared to _fillColor only in the other cases.
				if (!(IsFilled && x == 0.5 && y == 0.5))
				{
					int[] pixels = result.Bitmap.Pixels;
					int color = _fillColor;
					for (int i = pixels.Length, j = 0; j < i; j++)
					{
						pixels[j] = color;
					}
					result.Bitmap.Invalidate();
				}

				// Origin is normalised to the bitmap and 0.5 means centred; x 0.75 on a 400-pixel
				// width shifts the overlay 100 pixels right.
				_transform.X = (x - 0.5) * bitmap.Width;
				_transform.Y = (y - 0.5) * bitmap.Height;

				result.Bitmap.Render(_image, _transform);
				result.Bitmap.Invalidate();

				// After rendering, the Image and the BitmapImage no longer reference the decoded
				// overlay between calls.
				bitmapSource.UriSource = null;
				_image.Source = null;
			}

			public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
			{
				// bitmap is the base photo, and result already holds the overlay rendered by
				// UiThreadPreprocess; each output pixel overwrites its overlay pixel after reading
				// it.
				int[] pixels = bitmap.Pixels;
				int[] dst = result.Pixels;
				int nPixels = dst.Length;
				// Amount becomes 0..256 in 8.8 fixed point: 256 keeps only the blended value, and
				// 0 keeps only the source.
				int amount = (int)(Amount * 0x100);
				BlendMode mode = (BlendMode)(int)Mode;

				// Saturation becomes an offset from 256, so 1 leaves colour unchanged and 0 gives
				// -256, which pulls each channel fully onto the luma Y; within 0..1 the channels
				// stay in 0..255.
				int saturation = (int)(Saturation * (1 << 8));
				saturation -= 1 << 8;

				for (int i = 0; i < nPixels; i++)
				{
					if (progressCallback != null && i % 2048 == 0)
					{
						progressCallback(UserInterface, (float)(i * 100 / nPixels), null);
					}

					int p = pixels[i];
					int a = (byte)(p >> 24);

					int r = (byte)(p >> 16);
					int g = (byte)(p >> 8);
					int b = (byte)p;

					// The luma weights sum to 32768, so shifting by 15 yields a 0..255 value.
					int Y = (r * 6966 + g * 23436 + b * 2366) >> 15;

					int r0 = r;
					int g0 = g;
					int b0 = b;

					r += ((r - Y) * saturation >> 8);
					g += ((g - Y) * saturation >> 8);
					b += ((b - Y) * saturation >> 8);

					int rCurrLayer = dst[i];
					int r2 = (byte)(rCurrLayer >> 16);
					int g2 = (byte)(rCurrLayer >> 8);
					int b2 = (byte)(rCurrLayer);

					if (mode == BlendMode.Blend)
					{
						int temp, alpha;

						// Multiplying by 0x8081 and shifting by 23 approximates division by 255
						// (255*255 gives 255). The result interpolates between screen (alpha) and
						// multiply (temp), weighted by the base channel.
						alpha = 0xFF - ((((0xFF - r) * (0xFF - r2)) * 0x8081) >> 23);
						temp = (r * r2) / 255;
						r2 = ((alpha * r + temp * (0xFF - r)) * 0x8081) >> 23;

						alpha = 0xFF - ((((0xFF - g) * (0xFF - g2)) * 0x8081) >> 23);
						temp = (g * g2) / 255;
						g2 = ((alpha * g + temp * (0xFF - g)) * 0x8081) >> 23;

						alpha = 0xFF - ((((0xFF - b) * (0xFF - b2)) * 0x8081) >> 23);
						temp = (b * b2) / 255;
						b2 = ((alpha * b + temp * (0xFF - b)) * 0x8081) >> 23;

					}
					else if (mode == BlendMode.Add)
					{
						r2 += r;
						g2 += g;
						b2 += b;
						if (r2 > 0xFF)
							r2 = 0xFF;
						if (g2 > 0xFF)
							g2 = 0xFF;
						if (b2 > 0xFF)
							b2 = 0xFF;
					}
					else if (mode == BlendMode.Multiply)
					{
						r2 = (r2 * r * 0x8081) >> 23;
						g2 = (g2 * g * 0x8081) >> 23;
						b2 = (b2 * b * 0x8081) >> 23;
					}
					else if (mode == BlendMode.Screen)
					{
						r2 = 0xFF - ((((0xFF - r) * (0xFF - r2)) * 0x8081) >> 23);
						g2 = 0xFF - ((((0xFF - g) * (0xFF - g2)) * 0x8081) >> 23);
						b2 = 0xFF - ((((0xFF - b) * (0xFF - b2)) * 0x8081) >> 23);
					}
					else
					{
						// Every mode not handled above uses the division below, r2*255/(255-r);
						// ColorBurn first swaps base and layer so the layer drives the divisor.
						if (mode == BlendMode.ColorBurn)
						{
							int temp = r;
							r = r2;
							r2 = temp;
							temp = g;
							g = g2;
							g2 = temp;
							temp = b;
							b = b2;
							b2 = temp;
						}

						// A channel of 255 would divide by zero, so the result saturates to 255
						// directly.
						if (r == 0xFF)
						{
							r2 = 0xFF;
						}
						else
						{
							r2 = (r2 * 0xFF) / (0xFF - r);
							if (r2 > 0xFF)
								r2 = 0xFF;
						}
						if (g == 0xFF)
						{
							g2 = 0xFF;
						}
						else
						{
							g2 = (g2 * 0xFF) / (0xFF - g);
							if (g2 > 0xFF)
								g2 = 0xFF;
						}
						if (b == 0xFF)
						{
							b2 = 0xFF;
						}
						else
						{
							b2 = (b2 * 0xFF) / (0xFF - b);
							if (b2 > 0xFF)
								b2 = 0xFF;
						}
					}

					// Mix both images
					r2 = ((r2 * amount) >> 8) + ((r0 * ((1 << 8) - amount)) >> 8);
					// Mixing uses r0, g0 and b0, the channels before saturation, so Amount 0
					// restores the source exactly.
					g2 = ((g2 * amount) >> 8) + ((g0 * ((1 << 8) - amount)) >> 8);
					b2 = ((b2 * amount) >> 8) + ((b0 * ((1 << 8) - amount)) >> 8);


					// The source alpha is kept, and the colour channels replace the overlay pixel.
					dst[i] = (a << 24) | (r2 << 16) | (g2 << 8) | b2;
				}

				if (progressCallback != null)
				{
					progressCallback(UserInterface, 100.0f, null);
				}
				return result;
			}

			public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
			{
				// The constant colour is ignored, and the normal per-pixel path runs.
				return Apply(bitmap, result, progressCallback);
			}

			public override bool ChangesImageDimensions
			{
				get { return false; }
			}
		}
	}
}

/*
 * Overlay-blends one fixed Tint color onto every pixel. For each channel, the image's own value
 * picks the multiply form (below 128) or the screen form (128 and up), combined with the matching
 * tint channel. Image alpha is kept. ApplyOnConstant runs the same math once on the given color
 * and fills the result with it.
 */
namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
	using System;
	using System.Windows.Media;
	using Gallatia.Imaging;
	using Gallatia.Imaging.FilterProperties;
	using Gallatia.Imaging.Silverlight;

	public class ManagedOverlayColorFilter: SilverlightFilter {
		/// <summary>
		/// Tint as last set; both Apply and ApplyOnConstant read its channels at the start of each
		/// call.
		/// </summary>
		Color _color;

		public ManagedOverlayColorFilter(): base(null)
		{            
			SetPropertyStorageAndInitValues(this);
		}

		public override bool MustReportProgress {
			get {
				return true;
			}
		}

		public override string Name {
			get {
				return "Makeup";
			}
		}

		public override string Info {
			get {
				return "Overlays a color on the image";
			}
		}
        
		[ColorProperty(Name = "Tint",
			DisplayOrder = 1,
			DefaultValue = 0xFFFFFFFF,
			Info = "")]
		public Color FilterColor {
			get {
				return _color;
			}
			set {
				this._color = value;
			}
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			// The source is copied into result first, and the blend then reads and rewrites result
			// in place.
			Array.Copy(bitmap.Pixels, result.Pixels, bitmap.Pixels.Length);

			int[] dest = result.Pixels;
            
			byte a = this._color.A;
			byte r = this._color.R;
			byte g = this._color.G;
			byte b = this._color.B;
            
			int len = dest.Length;
			for (int i = 0; i < len; i++) {
				// The callback's return value is ignored, so this loop cannot be cancelled.
				if (progressCallback != null && i % 2048 == 0)
					progressCallback(UserInterface, (float)(i * 100 / len), null);

				int c = dest[i];
				byte A = (byte)(c >> 24);
				byte R = (byte)(c >> 16);
				byte G = (byte)(c >> 8);
				byte B = (byte)c;

				// Example with tint r=100: R=60 gives 2·60·100/255 = 47, and R=200 gives 255 −
				// 2·55·155/255 = 255 − 66 = 189. The 32897>>23 pair approximates dividing by 255.
				if (R < 128) {
					R = (byte)((2 * R * r * 32897) >> 23);
				}
				else {
					R = (byte)(255 - ((2 * (255 - R) * (255 - r) * 32897) >> 23));
				}

				if (G < 128)
				{
					G = (byte)((2 * G * g * 32897) >> 23);
				}
				else
				{
					G = (byte)(255 - ((2 * (255 - G) * (255 - g) * 32897) >> 23));
				}

				if (B < 128)
				{
					B = (byte)((2 * B * b * 32897) >> 23);
				}
				else
				{
					B = (byte)(255 - ((2 * (255 - B) * (255 - b) * 32897) >> 23));
				}

				dest[i] = (A << 24) | (R << 16) | (G << 8) | B;
			}
			if (progressCallback != null)
				progressCallback(UserInterface, 100, null);

			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			int[] dest = result.Pixels;

			byte a = this._color.A;
			byte r = this._color.R;
			byte g = this._color.G;
			byte b = this._color.B;
            
			int len = dest.Length;

			// Shifting the uint and casting to byte pulls out each channel of the constant color.
			byte A = (byte)(color >> 24);
			byte R = (byte)(color >> 16);
			byte G = (byte)(color >> 8);
			byte B = (byte)color;

			if (R < 128)
			{
				R = (byte)((2 * R * r * 32897) >> 23);
			}
			else
			{
				R = (byte)(255 - ((2 * (255 - R) * (255 - r) * 32897) >> 23));
			}

			if (G < 128)
			{
				G = (byte)((2 * G * g * 32897) >> 23);
			}
			else
			{
				G = (byte)(255 - ((2 * (255 - G) * (255 - g) * 32897) >> 23));
			}

			if (B < 128)
			{
				B = (byte)((2 * B * b * 32897) >> 23);
			}
			else
			{
				B = (byte)(255 - ((2 * (255 - B) * (255 - b) * 32897) >> 23));
			}
			// The blended constant is computed once and then written to every pixel.
			int c = (A << 24) | (R << 16) | (G << 8) | B;

			for (int i = 0; i < len; i++) {
				dest[i] = c;
			}

			return result;
		}

		public override bool ChangesImageDimensions {
			get {
				return false;
			}
		}
	}
}

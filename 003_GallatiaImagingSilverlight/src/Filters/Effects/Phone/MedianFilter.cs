/*
 * Hands all pixel work to Median.ApplyAllChannels, passing the source and result pixel arrays, the
 * dimensions and Radius truncated to an int. If the helper returns null, Apply returns null. A
 * constant-color input fills the result with that color unchanged.
 */
namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone {
	using Gallatia.Imaging;
	using Gallatia.Imaging.Silverlight.Utilities;
	using Gallatia.Imaging.FilterProperties;
	using Gallatia.Imaging.Silverlight;

	public class MedianFilter: SilverlightFilter {
		public MedianFilter(): base(null) {
			TitlePaintEffect = "paint effect";
			TitleEraseEffect = "paint orig";
			TitleResetToEffect = "effect";
			TitleResetToOriginal = "original";

			SetPropertyStorageAndInitValues(this);
		}

		public override bool MustReportProgress {
			get {
				return true;
			}
		}

		public override string Name {
			get {
				return "Watercolor";
			}
		}

		public override string Info {
			get {
				return "Creates a watercolor painting";
			}
		}

		[DoubleProperty(Name = "Radius",
			DisplayOrder = 0,
			Min = 1.0f,
			Max = 20.0f,
			DefaultValue = 4.0f,
			DisplayFormat = "0",
			Info = "")]
		public double Radius {
			get;
			set;
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback) {
			// The (int) cast truncates, so a Radius of 4.7 becomes 4. The property range is 1–20.
			if (Median.ApplyAllChannels(bitmap.Pixels, result.Pixels, 
				bitmap.Width, bitmap.Height, (int)Radius, progressCallback) == null)
				return null;

			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback) {
			DrawingHelper.Fill(result, (int)color);
			return result;
		}

		public override bool ChangesImageDimensions {
			get {
				return false;
			}
		}
	}
}

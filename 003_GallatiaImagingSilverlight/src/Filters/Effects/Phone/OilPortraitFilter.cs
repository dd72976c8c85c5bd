/*
 * Copies the source into result, then runs a MeanShift pass in place on result using SpatialRadius
 * truncated to an int and ColorDistance. The MeanShift instance is created on first use with the
 * current bitmap's dimensions and kept across calls until ClearCache drops it. A constant-color
 * input copies the source unchanged.
 */
namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone {
	using Gallatia.Imaging;
	using Gallatia.Imaging.Silverlight;
	using Gallatia.Imaging.Silverlight.Utilities;

	using Gallatia.Imaging.FilterProperties;

	public class OilPortraitFilter: SilverlightFilter {
		/// <summary>
		/// Built from the width and height of the first bitmap after construction or ClearCache,
		/// then reused on later calls without checking their dimensions.
		/// </summary>
		MeanShift meanShift;

		public OilPortraitFilter(): base(null) {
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
				return "Oil Portrait";
			}
		}

		public override string Info {
			get {
				return "Expressive oil painting";
			}
		}
        
		[DoubleProperty(Name = "Stroke Quality (VERY slow but try max quality)",
			DisplayOrder = 0,
			Min = 1.0f,
			Max = 10.0f,
			DefaultValue = 6.0f,
			Info = "",
			DisplayFormat = "0")]
		public double SpatialRadius {
			get;
			set;
		}

		[DoubleProperty(Name = "Color Quality (try max too)",
			DisplayOrder = 1,
			Min = 0.0f,
			Max = 20.0f,
			DefaultValue = 15.0f,
			Info = "",
			DisplayFormat = "0.00")]
		public double ColorDistance {
			get;
			set;
		}

		/// <summary>
		/// Clears the base cache first, then drops the MeanShift instance so the next Apply builds
		/// a new one.
		/// </summary>
		public override void ClearCache() {
			base.ClearCache();
			meanShift = null;
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback) {
			System.Array.Copy(bitmap.Pixels, result.Pixels, bitmap.Pixels.Length);
			if (meanShift == null) {
				meanShift = new MeanShift(bitmap.Width, bitmap.Height);
			}
			// The callback is passed to MeanShift for its own progress reporting; this call's
			// return value is not checked.
			meanShift.Filter(result.Pixels, result.Width, result.Height, (int)SpatialRadius, (float)ColorDistance, progressCallback);
			
			// Reports 100% once MeanShift has returned.
			if (progressCallback != null) 
				progressCallback(UserInterface, 100, null);

			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback) {
			System.Array.Copy(bitmap.Pixels, result.Pixels, bitmap.Pixels.Length);
			return result;
		}

		public override bool ChangesImageDimensions {
			get {
				return false;
			}
		}
	}
}

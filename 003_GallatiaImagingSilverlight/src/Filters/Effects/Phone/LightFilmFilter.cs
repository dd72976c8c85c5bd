/*
 * Exposes Intensity and an overlay Color as filter properties and stores them in the
 * ConstantColorFilter base fields _opacity and _filterColor. This class has no pixel code of its
 * own; the base class uses those fields.
 */
namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone {
	using System.Windows.Media;

	using Gallatia.Imaging;
	using Gallatia.Imaging.FilterProperties;
	using Gallatia.Imaging.Silverlight.Utilities;

	public class LightFilmFilter : ConstantColorFilter {
		/// <summary>
		/// Holds the Color as last set so the getter can return it unchanged.
		/// </summary>
		Color _color;
		public LightFilmFilter() {
			TitlePaintEffect = "light";
			TitleEraseEffect = "original";
			TitleResetToEffect = "light";
			TitleResetToOriginal = "original";

			SetPropertyStorageAndInitValues(this);
		}
                
		[DoubleProperty(Name = "Intensity",
			DisplayOrder = 0,
			Min = 0.0,
			Max = 255.0,
			DefaultValue = 79.0,
			Info = "",
			DisplayFormat = "0")]
		public double Intensity {
			get {
				return _opacity;
			}
			set {
				// The cast drops any fraction, so 79.6 is stored as 79, and the getter then
				// returns 79.
				this._opacity = (uint)value;
			}
		}

		[ColorProperty(Name = "Overlay",
			DisplayOrder = 1,
			DefaultValue = 0xFF4F4F4F,
			Info = "")]
		public Color FilterColor {
			get {
				return _color;
			}
			set {
				this._color = value;
				// Keeps the base's packed uint color in step with _color; assigning only _color
				// would leave the base color unchanged.
				this._filterColor = ColorHelper.UIntFromColor(_color);
			}
		}

		public override string Name
		{
			get
			{
				return "Light Film";
			}
		}

		public override string Info
		{
			get
			{
				return "Applies a thin light film on top of image";
			}
		}
	}
}

/*
 * Fills the result with a generated star field and ignores the input pixels:
 * NebulaHelper.CreateNebula paints haze and stars across result.Pixels, then
 * NebulaHelper.CreateStars lays a second set of stars on top, both driven by the Stars property.
 */
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Core;

namespace Gallatia.Imaging.Silverlight.Filters.Creations
{
	public class StarCreation : SilverlightFilter
	{
		public StarCreation()
			: base(null)
		{
			SetPropertyStorageAndInitValues(this);
		}

		public override bool MustReportProgress
		{
			get { return true; }
		}

		public override string Name
		{
			get { return "Create Stars"; }
		}

		public override string Info
		{
			get { return "Creates a field of stars"; }
		}

		[DoubleProperty(Name = "Stars", DisplayOrder = 0, Min = 0, Max = 10, DefaultValue = 2,
			Info = "Amount of stars")]
		public double Stars
		{
			get;
			set;
		}

		[DoubleProperty(Name = "Haze", DisplayOrder = 1, Min = 0, Max = 255, DefaultValue = 60,
			Info = "Amount of nebula haze between the stars")]
		public double Haze
		{
			get;
			set;
		}

		// A faint nebula with stars, then a second layer of stars over it.
		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			// Haze (0..255) and Stars (0..10) are passed as floats; a false result makes Apply
			// return null, and the second star layer is never drawn.
			if (!NebulaHelper.CreateNebula(
				result.Width, result.Height, result.Pixels,
				(float)this.Haze,
				0.985f,
				(float)this.Stars,
				5,
				progressCallback, this.UserInterface))
				return null;

			NebulaHelper.CreateStars(result.Pixels, result.Width, result.Height, (float)this.Stars);
			return result;
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}
	}
}

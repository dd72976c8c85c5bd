/*
 * Filter that draws a starry nebula into the result bitmap and ignores the input image's pixels.
 * Its three properties, with the ranges and defaults given in their attributes, are converted to
 * float and passed to NebulaHelper.CreateNebula together with a fixed sharpness of 0.985.
 */
using System.Windows;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Core;

namespace Gallatia.Imaging.Silverlight.Filters.Creations
{
	public class NebulaCreation : SilverlightFilter
	{
		public NebulaCreation()
			: base(null)
		{
			// This is the same property setup that the parameterless SilverlightFilter constructor
			// performs.
			SetPropertyStorageAndInitValues(this);
		}

		public override bool MustReportProgress
		{
			// CreateNebula reports progress once per row.
			get { return true; }
		}

		public override string Name
		{
			get { return "Create Nebula"; }
		}

		public override string Info
		{
			get { return "Creates a starry nebula"; }
		}

		[DoubleProperty(Name = "Cover", DisplayOrder = 0, Min=0, Max=255, DefaultValue=150,
			Info="Amount of nebula on the starscape")]
		public double Cover
		{
			get;
			set;
		}

		[DoubleProperty(Name = "Stars", DisplayOrder = 1, Min = 0, Max = 10, DefaultValue=.50,
			Info = "Amount of stars")]
		public double Stars
		{
			get;
			set;
		}
		
		[DoubleProperty(Name = "Age", DisplayOrder = 2, Min = 1, Max = 10, DefaultValue = 5, IsHighPrecision=true,
			Info = "Nebula age")]
		public double Age
		{
			get;
			set;
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			// CreateNebula returns false when the progress callback asks to cancel; the filter
			// then returns null instead of a partly drawn result.
			if (!NebulaHelper.CreateNebula(
				result.Width, result.Height, result.Pixels,
				(float)this.Cover,
				0.985f,
				(float)this.Stars,
				(float)this.Age,
				progressCallback, this.UserInterface))
				return null;
			else
				return result;
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}
	}
}

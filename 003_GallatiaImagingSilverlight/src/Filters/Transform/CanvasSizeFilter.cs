/*
 * Canvas resize: the dialog edits Width and Height, and Apply paints the new bitmap white and
 * centres the old one on it, cutting equal margins when the canvas is smaller.
 */
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Transform
{
	public class CanvasSizeFilter : SizeBaseFilter
	{
		public CanvasSizeFilter()
			: base(true)
		{
		}

		public override string Name
		{
			get { return "Canvas Size"; }
		}

		public override string Info
		{
			get { return "Centers the image on a white canvas of a new size"; }
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			DrawingHelper.Fill(result, -1);
			// Integer halving puts an odd extra pixel at the right or bottom: 100 to 103 wide
			// gives offset 1.
			Place(bitmap, result, (result.Width - bitmap.Width) / 2, (result.Height - bitmap.Height) / 2);
			return result;
		}
	}
}

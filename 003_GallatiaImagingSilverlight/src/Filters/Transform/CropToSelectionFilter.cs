/*
 * Crops by placing the source at (-Left, -Top) in a Width x Height result, so source pixel (Left,
 * Top) becomes the top-left; the dialog is built without size fields.
 */
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Transform
{
	// The host sets Left, Top, Width, Height from the crop frame on OK.
	public class CropToSelectionFilter : SizeBaseFilter
	{
		public CropToSelectionFilter()
			: base(false)
		{
		}

		public int Left { get; set; }
		public int Top { get; set; }

		public override string Name
		{
			get { return "Crop"; }
		}

		public override string Info
		{
			get { return "Cuts the image down to the crop frame"; }
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			Place(bitmap, result, -Left, -Top);
			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			// A one-colour source needs no copying: every crop of it is that same colour.
			DrawingHelper.Fill(result, (int)color);
			return result;
		}
	}
}

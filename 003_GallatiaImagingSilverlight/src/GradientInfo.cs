/*
 * Pairs an Offset with a Color; both can be changed after construction.
 */
using System.Windows.Media;

namespace Gallatia.Imaging
{
	// One gradient stop.
	public class GradientInfo
	{
		public GradientInfo(float offset, Color color)
		{
			Offset = offset;
			Color = color;
		}

		public float Offset { get; set; }
		public Color Color { get; set; }
	}
}

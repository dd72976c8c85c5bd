/*
 * A stand-alone IAdornedObject whose explicit auto-properties just store values, reachable only
 * through the interface.
 */
namespace Adorners
{
	public class DummyAdornedObject : IAdornedObject
	{
		#region IAdornedObject Members

		double IAdornedObject.Angle
		{
			get;
			set;
		}

		double IAdornedObject.X
		{
			get;
			set;
		}

		double IAdornedObject.Y
		{
			get;
			set;
		}

		double IAdornedObject.ObjectWidth
		{
			get;
			set;
		}

		double IAdornedObject.ObjectHeight
		{
			get;
			set;
		}
		#endregion
	}
}

using System.Reflection;
using System.Windows.Controls;

namespace Gallatia.Imaging.FilterProperties
{
	public class OrientationPropertyAttribute : FilterPropertyAttribute
	{
		public Orientation DefaultValue { get; set; }
	}

	public class OrientationFilterProperty : FilterProperty
	{
		public OrientationFilterProperty(PropertyInfo property, OrientationPropertyAttribute attribute)
			: base(property, attribute)
		{
			Attribute = attribute;
		}

		public OrientationPropertyAttribute Attribute { get; private set; }
	}
}

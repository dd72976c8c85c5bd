/*
 * Wraps one reflected filter parameter. The base constructor copies the property's name and type
 * and the attribute's caption, order, help text and hidden flag. Each subclass also keeps its own
 * attribute type, so a dialog can read type-specific settings such as a slider's range. BaseFilter
 * builds one of these for each marked property and picks the subclass from the attribute's type.
 */
using System.Reflection;

namespace Gallatia.Imaging.FilterProperties
{
    // Describes one filter parameter: its .NET property and the attribute on it.
    public abstract class FilterProperty
    {
        protected FilterProperty(PropertyInfo property, FilterPropertyAttribute attribute)
        {
            // PropertyName is the key that GetProperty and SetProperty take; Name is only the
            // caption the dialog shows.
            PropertyName = property.Name;
            PropertyType = property.PropertyType;
            Name = attribute.Name;
            DisplayOrder = attribute.DisplayOrder;
            Info = attribute.Info;
            Hide = attribute.Hide;
        }

        /// <summary>
        /// Only the constructor sets these, so they stay fixed once the object is built.
        /// </summary>
        public string PropertyName { get; private set; }
        public System.Type PropertyType { get; private set; }
        public string Name { get; private set; }
        public int DisplayOrder { get; private set; }
        public string Info { get; private set; }
        public bool Hide { get; private set; }
    }

    /// <summary>
    /// The dialog reads the slider's range and display format from Attribute.
    /// </summary>
    public class DoubleFilterProperty : FilterProperty
    {
        public DoubleFilterProperty(PropertyInfo property, DoublePropertyAttribute attribute)
            : base(property, attribute)
        {
            Attribute = attribute;
        }

        public DoublePropertyAttribute Attribute { get; private set; }
    }

    public class BooleanFilterProperty : FilterProperty
    {
        public BooleanFilterProperty(PropertyInfo property, BooleanPropertyAttribute attribute)
            : base(property, attribute)
        {
            Attribute = attribute;
        }

        public BooleanPropertyAttribute Attribute { get; private set; }
    }

    public class ColorFilterProperty : FilterProperty
    {
        public ColorFilterProperty(PropertyInfo property, ColorPropertyAttribute attribute)
            : base(property, attribute)
        {
            Attribute = attribute;
        }

        public ColorPropertyAttribute Attribute { get; private set; }
    }

    public class PositionFilterProperty : FilterProperty
    {
        public PositionFilterProperty(PropertyInfo property, PositionPropertyAttribute attribute)
            : base(property, attribute)
        {
            Attribute = attribute;
        }

        public PositionPropertyAttribute Attribute { get; private set; }
    }

    public class VectorFilterProperty : FilterProperty
    {
        public VectorFilterProperty(PropertyInfo property, VectorPropertyAttribute attribute)
            : base(property, attribute)
        {
            Attribute = attribute;
        }

        public VectorPropertyAttribute Attribute { get; private set; }
    }

    /// <summary>
    /// Attribute holds the default stops; the dialog reads the current stops from the filter
    /// instead.
    /// </summary>
    public class GradientFilterProperty : FilterProperty
    {
        public GradientFilterProperty(PropertyInfo property, GradientPropertyAttribute attribute)
            : base(property, attribute)
        {
            Attribute = attribute;
        }

        public GradientPropertyAttribute Attribute { get; private set; }
    }
}

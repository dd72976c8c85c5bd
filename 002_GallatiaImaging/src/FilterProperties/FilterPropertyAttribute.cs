/*
 * Declares, on a property of a filter's property storage, what kind of parameter it is, along with
 * its default, caption and place in the order. BaseFilter reads one attribute per property to
 * build its parameter list, and the subclass used decides which editor the dialog builds.
 */
using System;

namespace Gallatia.Imaging.FilterProperties
{
    // Marks a filter property as a parameter shown in the filter's dialog.
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class FilterPropertyAttribute : Attribute
    {
        public string Name { get; set; }
        /// <summary>
        /// BaseFilter sorts parameters by this value; ties keep the order in which they were found.
        /// </summary>
        public int DisplayOrder { get; set; }
        public string Info { get; set; }
        /// <summary>
        /// Hidden parameters still get defaults and presets, but no editor.
        /// </summary>
        public bool Hide { get; set; }
    }

    public class DoublePropertyAttribute : FilterPropertyAttribute
    {
        /// <summary>
        /// Min and Max become the slider's range in the dialog.
        /// </summary>
        public double Min { get; set; }
        public double Max { get; set; }
        public double DefaultValue { get; set; }
        public string DisplayFormat { get; set; }
        public bool IsHighPrecision { get; set; }
    }

    public class BooleanPropertyAttribute : FilterPropertyAttribute
    {
        public bool DefaultValue { get; set; }
    }

    // DefaultValue is 0xAARRGGBB.
    public class ColorPropertyAttribute : FilterPropertyAttribute
    {
        public uint DefaultValue { get; set; }
    }

    // A point, normalized to 0..1.
    public class PositionPropertyAttribute : FilterPropertyAttribute
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class VectorPropertyAttribute : FilterPropertyAttribute
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
    }

    // Gradient stops: Offsets[i] with Colors[i] (0xAARRGGBB).
    public class GradientPropertyAttribute : FilterPropertyAttribute
    {
        /// <summary>
        /// These are read in step by index up to Offsets.Length, so Colors needs at least as many
        /// entries.
        /// </summary>
        public float[] Offsets { get; set; }
        public uint[] Colors { get; set; }
    }
}

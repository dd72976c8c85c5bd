using System;
using System.ComponentModel;
using System.Globalization;

using System.Collections.Generic;
using System.Windows.Controls;
using SR = Gallatia.Properties.Resources;

namespace Gallatia.Controls
{
    public class LengthConverter : TypeConverter
    {
        /// <summary>
        /// Pixels per unit at 96 per inch: a centimetre is 96/2.54 and a point is 96/72.
        /// </summary>
        static Dictionary<string, double> UnitToPixelConversions;

        static LengthConverter()
        {
            Dictionary<string, double> conversions = new Dictionary<string, double>();
            conversions.Add("px", 1.0);
            conversions.Add("in", 96.0);
            conversions.Add("cm", 37.79527559055118);
            conversions.Add("pt", 1.3333333333333333);
            UnitToPixelConversions = conversions;
        }

        public LengthConverter()
        {
        }

        public override Boolean CanConvertFrom(ITypeDescriptorContext typeDescriptorContext, Type sourceType)
        {
            // Only these type codes are accepted. Any other type, including Byte and SByte,
            // returns false.
            switch (Type.GetTypeCode(sourceType))
            {
                case TypeCode.String:
                case TypeCode.Double:
                case TypeCode.Int64:
                case TypeCode.Int32:
                case TypeCode.Int16:
                case TypeCode.UInt64:
                case TypeCode.UInt32:
                case TypeCode.UInt16:
                case TypeCode.Single:
                case TypeCode.Decimal:
                    return (true);
                default:
                    return (false);
            }
        }

        // convert from a string to a double
        public override Object ConvertFrom(ITypeDescriptorContext typeDescriptorContext, CultureInfo cultureInfo, Object source)
        {
            if (source == null)
            {
                string msg = string.Format(CultureInfo.CurrentCulture, SR.TypeConverters_ConvertFrom_CannotConvertFromType, GetType().Name, "null");
                throw new NotSupportedException(msg);
            }

            string src = source as string;
            if (src != null)
            {
                if (string.Compare(src, "Auto", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return double.NaN;
                }
                else
                {
                    string s = src;
                    double scale = 1.0; // Pixels are the canonical unit of length

                    // Check for known unit strings
                    foreach (KeyValuePair<string, double> unitKey in UnitToPixelConversions)
                    {
                        // Suffixes are matched ordinally and case-sensitively, and the first match
                        // wins. For example, "2.54cm" gives a scale of 37.795… and s = "2.54",
                        // which yields 96.0. A string with no known suffix keeps a scale of 1 and
                        // is parsed whole.
                        if (s.EndsWith(unitKey.Key, StringComparison.Ordinal))
                        {
                            scale = unitKey.Value;
                            s = src.Substring(0, s.Length - unitKey.Key.Length);
                            break;
                        }
                    }
                    try
                    {
                        // Parsing uses the caller's culture. Only FormatException is rewrapped,
                        // and the new message quotes the original string with its suffix. Other
                        // exceptions propagate unchanged.
                        return scale * Convert.ToDouble(s, cultureInfo);
                    }
                    catch (FormatException)
                    {
                        string msg = string.Format(CultureInfo.CurrentCulture, SR.TypeConverters_Convert_CannotConvert, GetType().Name, src, typeof(double).Name);
                        throw new FormatException(msg);
                    }
                }
            }

            // Note that we're intentionally letting Convert.ToDouble throw any exception it generates
            return Convert.ToDouble(source, cultureInfo);
        }

        // Is this converter able to convert the provided value to the indicated destination type?
        public override Boolean CanConvertTo(ITypeDescriptorContext typeDescriptorContext, Type destinationType)
        {
            return (TypeConverters.CanConvertTo<double>(destinationType));
        }

        // Convert to a string
        public override Object ConvertTo(ITypeDescriptorContext typeDescriptorContext, CultureInfo cultureInfo, Object value, Type destinationType)
        {
            // This branch handles only double to string. Because NaN is written as "Auto", it
            // round-trips through ConvertFrom.
            if (value is double && destinationType == typeof(string))
            {
                double d = (double)value;
                if (!d.IsNaN())
                {
                    // Convert 'd' to a string in the user's culture
                    return Convert.ToString(d, cultureInfo);
                }
                else
                {
                    return "Auto";
                }
            }
            // Every other value and destination pair is delegated to the shared TypeConverters
            // helper.
            return TypeConverters.ConvertTo(this, value, destinationType);
            
        }
    }
}

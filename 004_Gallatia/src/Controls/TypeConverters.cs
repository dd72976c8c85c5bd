/*
 * Shared helpers behind the app's TypeConverter classes, each parameterized by a target type T.
 * They report whether a conversion is supported and perform only pass-through conversions,
 * returning a value that already has the right type. Anything else throws NotSupportedException
 * with a localized message naming the converter and the value's type.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Gallatia.Properties;

namespace Gallatia.Controls
{
    internal static class TypeConverters
    {
        internal static bool CanConvertFrom<T>(Type sourceType)
        {
            if (sourceType == null)
            {
                throw new ArgumentNullException("sourceType");
            }

            // Strings are reported as convertible, but ConvertFrom below only passes through
            // values already of type T, so a string throws there unless T is string.
            return (sourceType == typeof(string)) || typeof(T).IsAssignableFrom(sourceType);
        }

        internal static object ConvertFrom<T>(TypeConverter converter, object value)
        {
            if (value is T)
            {
                return value;
            }

            throw new NotSupportedException(
                string.Format(
                CultureInfo.CurrentCulture,
                Resources.TypeConverters_ConvertFrom_CannotConvertFromType,
                converter.GetType().Name,
                (value != null) ? value.GetType().FullName : "(null)"));
        }

        internal static bool CanConvertTo<T>(Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }

            // A string destination is likewise reported as supported, yet ConvertTo returns only
            // values already assignable to the destination, so an int asked for as string throws.
            return (destinationType == typeof(string)) || destinationType.IsAssignableFrom(typeof(T));
        }

        internal static object ConvertTo(TypeConverter converter, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }

            // Null converts to any reference type as null, but for a value type it falls through
            // to the exception.
            if ((value == null) && !destinationType.IsValueType)
            {
                return null;
            }

            if ((value != null) && destinationType.IsAssignableFrom(value.GetType()))
            {
                return value;
            }

            throw new NotSupportedException(
                string.Format(
                CultureInfo.CurrentCulture,
                Resources.TypeConverters_Convert_CannotConvert,
                converter.GetType().Name,
                (value != null) ? value.GetType().FullName : "(null)",
                destinationType.Name));
        }
    }
}

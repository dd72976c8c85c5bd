/*
 * Holds one pending filter property change: the filter, property name, property type and value.
 */
using System;
using System.Windows;
using System.Windows.Printing;

namespace Gallatia
{
    public class FilterPropertyUpdateWork : DeferredUpdateWork
    {
        public Gallatia.Imaging.IFilter Filter;
        public string PropertyName;
        public Type PropertyType;
        public object PropertyValue;
    }
}

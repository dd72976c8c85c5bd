// Stand-in for Silverlight: the XAML loader behind Application.LoadComponent (element tree, attribute conversion, names, events, resources).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    internal static class XamlReader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] Namespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging"
        };
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private sealed class Context
        {
            public object Root;
            public Dictionary<string, object> Names = new Dictionary<string, object>();
            public List<ResourceDictionary> Resources = new List<ResourceDictionary>();
            public HashSet<string> Ignorable = new HashSet<string>();
        }

        public static void LoadInto(object root, Stream stream)
        {
            XElement element = XDocument.Load(stream).Root;
            var context = new Context { Root = root };
            XAttribute ignorable = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "Ignorable");
            if (ignorable != null)
                foreach (string prefix in ignorable.Value.Split(' '))
                    context.Ignorable.Add(element.GetNamespaceOfPrefix(prefix).NamespaceName);
            Populate(root, element, context);
            var fe = root as FrameworkElement;
            if (fe != null)
                fe.NameScope = context.Names;
        }

        private static Type ResolveType(XName name, Assembly rootAssembly)
        {
            string ns = name.NamespaceName;
            if (ns == Presentation)
            {
                foreach (string candidate in Namespaces)
                {
                    Type t = typeof(UIElement).Assembly.GetType(candidate + "." + name.LocalName);
                    if (t != null)
                        return t;
                }
            }
            else if (ns.StartsWith("clr-namespace:"))
            {
                string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
                Assembly assembly = rootAssembly;
                if (parts.Length > 1)
                {
                    string assemblyName = parts[1].Substring(parts[1].IndexOf('=') + 1);
                    assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                               ?? Assembly.Load(assemblyName);
                }
                Type t = assembly.GetType(parts[0] + "." + name.LocalName);
                if (t != null)
                    return t;
            }
            // Failures throw InvalidOperationException here, while Silverlight's XAML parser
            // reports them as XamlParseException.
            throw new InvalidOperationException("Unknown XAML type " + name);
        }

        private static object Create(XElement element, Context context)
        {
            Type type = ResolveType(element.Name, context.Root.GetType().Assembly);
            object instance = Activator.CreateInstance(type);
            // Every child element is built at once, so the content of a DataTemplate or
            // ControlTemplate is created while loading and its x:Name entries go into the
            // document's single name scope; Silverlight leaves template content unbuilt until the
            // template is applied.
            Populate(instance, element, context);
            return instance;
        }

        private static void Populate(object target, XElement element, Context context)
        {
            var resources = target is FrameworkElement && element.Elements().Any(e => e.Name.LocalName.EndsWith(".Resources"))
                ? ((FrameworkElement)target).Resources : null;
            if (resources != null)
                context.Resources.Add(resources);
            // Property elements and children first, so that attribute values such as {StaticResource} find them.
            foreach (XElement child in element.Elements())
            {
                if (context.Ignorable.Contains(child.Name.NamespaceName))
                    continue;
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot >= 0)
                    SetPropertyElement(target, child, dot, context);
                else
                    AddContent(target, Create(child, context), child, context);
            }
            if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value))
            {
                PropertyInfo content = ContentProperty(target.GetType());
                content.SetValue(target, Convert(element.Value.Trim(), content.PropertyType, context));
            }
            foreach (XAttribute attribute in element.Attributes())
                SetAttribute(target, attribute, context);
        }

        private static void SetAttribute(object target, XAttribute attribute, Context context)
        {
            string ns = attribute.Name.NamespaceName;
            string name = attribute.Name.LocalName;
            if (attribute.IsNamespaceDeclaration || context.Ignorable.Contains(ns) || (ns == Xaml && name != "Name") || name == "Ignorable")
                return;
            if (name == "Name")
            {
                context.Names[attribute.Value] = target;
                PropertyInfo nameProperty = target.GetType().GetProperty("Name");
                if (nameProperty != null && nameProperty.CanWrite)
                    nameProperty.SetValue(target, attribute.Value);
                return;
            }
            int dot = name.IndexOf('.');
            if (dot >= 0)
            {
                XName owner = XName.Get(name.Substring(0, dot), ns == "" ? attribute.Parent.GetDefaultNamespace().NamespaceName : ns);
                SetAttached(ResolveType(owner, context.Root.GetType().Assembly), name.Substring(dot + 1), target, attribute.Value, context);
                return;
            }
            EventInfo evt = target.GetType().GetEvent(name);
            if (evt != null)
            {
                MethodInfo handler = context.Root.GetType().GetMethod(attribute.Value, Instance);
                if (handler == null)
                    throw new InvalidOperationException("No handler " + attribute.Value + " on " + context.Root.GetType());
                evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, context.Root, handler));
                return;
            }
            PropertyInfo property = FindProperty(target.GetType(), name);
            property.SetValue(target, Convert(attribute.Value, property.PropertyType, context));
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, Instance | BindingFlags.DeclaredOnly);
                if (p != null)
                    return p;
            }
            throw new InvalidOperationException("Unknown property " + name + " on " + type);
        }

        private static void SetAttached(Type owner, string property, object target, object value, Context context)
        {
            MethodInfo setter = owner.GetMethod("Set" + property, BindingFlags.Static | BindingFlags.Public);
            if (setter == null)
                throw new InvalidOperationException("Unknown attached property " + owner.Name + "." + property);
            Type type = setter.GetParameters()[1].ParameterType;
            setter.Invoke(null, new[] { target, value is string ? Convert((string)value, type, context) : value });
        }

        private static void SetPropertyElement(object target, XElement element, int dot, Context context)
        {
            XName ownerName = XName.Get(element.Name.LocalName.Substring(0, dot), element.Name.NamespaceName);
            string name = element.Name.LocalName.Substring(dot + 1);
            Type owner = ResolveType(ownerName, context.Root.GetType().Assembly);
            List<XElement> children = element.Elements().Where(e => !context.Ignorable.Contains(e.Name.NamespaceName)).ToList();
            if (!owner.IsAssignableFrom(target.GetType()))
            {
                SetAttached(owner, name, target, Create(children.Single(), context), context);
                return;
            }
            PropertyInfo property = FindProperty(target.GetType(), name);
            object current = property.GetValue(target);
            if (current is ResourceDictionary)
            {
                foreach (XElement child in children)
                {
                    object resource = Create(child, context);
                    XAttribute key = child.Attribute(XName.Get("Key", Xaml)) ?? child.Attribute(XName.Get("Name", Xaml));
                    ((ResourceDictionary)current).Add(key.Value, resource);
                }
            }
            else if (current is IList && !(children.Count == 1 && property.PropertyType.IsAssignableFrom(ResolveType(children[0].Name, context.Root.GetType().Assembly))))
            {
                foreach (XElement child in children)
                    ((IList)current).Add(Create(child, context));
            }
            else
            {
                property.SetValue(target, Create(children.Single(), context));
            }
        }

        private static PropertyInfo ContentProperty(Type type)
        {
            var attribute = type.GetCustomAttribute<ContentPropertyAttribute>(true);
            if (attribute == null)
                throw new InvalidOperationException(type + " takes no content");
            return FindProperty(type, attribute.Name);
        }

        private static void AddContent(object target, object child, XElement element, Context context)
        {
            var dictionary = target as ResourceDictionary;
            if (dictionary != null)
            {
                XAttribute key = element.Attribute(XName.Get("Key", Xaml)) ?? element.Attribute(XName.Get("Name", Xaml));
                dictionary.Add(key.Value, child);
                return;
            }
            PropertyInfo property = ContentProperty(target.GetType());
            object current = property.GetValue(target);
            if (current is IList && !property.PropertyType.IsInstanceOfType(child))
                ((IList)current).Add(child);
            else
                property.SetValue(target, child);
        }

        private static double[] Numbers(string value)
        {
            return value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        private static Color ParseColor(string value)
        {
            if (value.StartsWith("#"))
            {
                string hex = value.Substring(1);
                if (hex.Length == 6)
                    hex = "FF" + hex;
                uint argb = uint.Parse(hex, NumberStyles.HexNumber);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            return (Color)typeof(Colors).GetProperty(value).GetValue(null);
        }

        private static object Convert(string value, Type type, Context context)
        {
            // Only {StaticResource key} and {x:Null} are recognised here; other markup extensions
            // such as {Binding} or {TemplateBinding} reach the conversions below as plain text,
            // whereas Silverlight builds a binding from them.
            if (value.StartsWith("{StaticResource "))
            {
                string key = value.Substring(16).TrimEnd('}').Trim();
                // The search covers every resource dictionary met so far in the document, newest
                // first, even those of elements that are not ancestors of the current one;
                // Silverlight looks only at the element's own ancestors and then the application
                // resources.
                for (int i = context.Resources.Count - 1; i >= 0; i--)
                    if (context.Resources[i].Contains(key))
                        return context.Resources[i][key];
                return Application.Current.Resources[key];
            }
            if (value == "{x:Null}")
                return null;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                type = underlying;
            if (type == typeof(string) || type == typeof(object))
                return value;
            if (type == typeof(double))
                return value == "Auto" ? double.NaN : double.Parse(value, CultureInfo.InvariantCulture);
            if (type.IsEnum)
                return Enum.Parse(type, value, true);
            if (type.IsPrimitive)
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (type == typeof(Thickness))
            {
                double[] n = Numbers(value);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength))
            {
                if (value == "Auto")
                    return GridLength.Auto;
                if (value.EndsWith("*"))
                    return new GridLength(value == "*" ? 1 : double.Parse(value.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                return new GridLength(double.Parse(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(Color))
                return ParseColor(value);
            if (type == typeof(Brush))
                return new SolidColorBrush(ParseColor(value));
            if (type == typeof(Point))
            {
                double[] n = Numbers(value);
                return new Point(n[0], n[1]);
            }
            if (type == typeof(Rect))
            {
                double[] n = Numbers(value);
                return new Rect(n[0], n[1], n[2], n[3]);
            }
            // Only TimeSpan text is accepted; Silverlight's Duration also takes "Automatic" and
            // "Forever", which make TimeSpan.Parse throw here.
            if (type == typeof(Duration))
                return new Duration(TimeSpan.Parse(value, CultureInfo.InvariantCulture));
            // Any text, such as "3x" or a time span, gives Forever here; Silverlight parses an
            // iteration count or a duration and repeats endlessly only for "Forever".
            if (type == typeof(RepeatBehavior))
                return RepeatBehavior.Forever;
            if (type == typeof(PropertyPath))
                return new PropertyPath(value);
            if (type == typeof(RoutedEvent))
                return new RoutedEvent(value);
            if (type == typeof(DoubleCollection))
            {
                var collection = new DoubleCollection();
                foreach (double d in Numbers(value))
                    collection.Add(d);
                return collection;
            }
            if (type == typeof(Cursor))
                return typeof(Cursors).GetProperty(value).GetValue(null);
            if (type == typeof(Uri))
                return new Uri(value, UriKind.RelativeOrAbsolute);
            if (type == typeof(Type))
                return ResolveType(XName.Get(value, Presentation), context.Root.GetType().Assembly);
            throw new InvalidOperationException("Cannot convert \"" + value + "\" to " + type);
        }
    }
}

/*
 * Builds a filter's parameter list by reflection over a separate property-storage object, and lets
 * the dialog and presets read and write parameters by .NET property name.
 * SetPropertyStorageAndInitValues must run before Properties, GetProperty or SetProperty are used,
 * because the lookup tables are null until then. It walks the storage type's hierarchy, turns each
 * marked property into a FilterProperty with a default, sorts them and writes the defaults into
 * the storage. Apply creates a result bitmap of the same size and turns a cancel from the progress
 * callback into a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Filters
{
	// A filter whose parameters are the *PropertyAttribute-marked properties of its property storage.
	public abstract class BaseFilter : IFilter
	{
		/// <summary>
		/// The object whose properties hold the parameter values; GetProperty and SetProperty act
		/// on it.
		/// </summary>
		private object _propertyStorage;
		/// <summary>
		/// Every public instance property of the storage, marked or not, keyed by name.
		/// </summary>
		private Dictionary<string, PropertyInfo> _propertyInfos;
		private List<FilterProperty> _properties;
		/// <summary>
		/// Default value for each marked property; DefaultPreset hands out this dictionary itself.
		/// </summary>
		private Dictionary<string, object> _defaults;

		protected BaseFilter(object propertyStorage)
		{
			_propertyStorage = propertyStorage;
			// Title of DefaultPreset.
			TitleDefaultSettings = "default";
			ApplyEffectOnStartup = true;
		}

		// Reads the parameters, sets their defaults through the setters and keeps them as the default preset.
		// Runs again from each constructor of the chain, so it rebuilds everything.
		protected void SetPropertyStorageAndInitValues(object propertyStorage)
		{
			_propertyStorage = propertyStorage;
			// New tables are created, so a later call drops everything an earlier call found.
			_propertyInfos = new Dictionary<string, PropertyInfo>();
			_properties = new List<FilterProperty>();
			_defaults = new Dictionary<string, object>();

			// Most-derived declaration first: an override without an attribute hides the base parameter.
			for (Type type = propertyStorage.GetType(); type != null; type = type.BaseType)
			{
				// DeclaredOnly lists only each level's own properties as the loop climbs through
				// BaseType.
				foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					if (_propertyInfos.ContainsKey(property.Name))
						continue;
					// Recorded before the attribute check, so GetProperty can also reach unmarked
					// properties.
					_propertyInfos[property.Name] = property;

					// Passing false looks only at attributes declared on this property itself;
					// more than one FilterPropertyAttribute makes this throw
					// AmbiguousMatchException.
					var attribute = property.GetCustomAttribute<FilterPropertyAttribute>(false);
					if (attribute == null)
						continue;

					object value;
					_properties.Add(CreateProperty(property, attribute, out value));
					_defaults[property.Name] = value;
				}
			}

			// OrderBy is stable, so parameters with equal DisplayOrder keep their discovery order,
			// with derived types first.
			_properties = _properties.OrderBy(p => p.DisplayOrder).ToList();
			foreach (FilterProperty property in _properties)
			{
				// Defaults go through SetProperty, so gradient lists are copied and the storage's
				// setters run.
				SetProperty(property.PropertyName, _defaults[property.PropertyName]);
			}
		}

		private static FilterProperty CreateProperty(PropertyInfo property, FilterPropertyAttribute attribute, out object value)
		{
			// Checks each attribute kind in turn; the out value is the default in the type the
			// property holds.
			if (attribute is DoublePropertyAttribute d)
			{
				value = d.DefaultValue;
				return new DoubleFilterProperty(property, d);
			}
			if (attribute is BooleanPropertyAttribute b)
			{
				value = b.DefaultValue;
				return new BooleanFilterProperty(property, b);
			}
			if (attribute is ColorPropertyAttribute c)
			{
				// Converts the attribute's 0xAARRGGBB number into a Color.
				value = ColorHelper.ColorFromUint(c.DefaultValue);
				return new ColorFilterProperty(property, c);
			}
			if (attribute is PositionPropertyAttribute p)
			{
				value = new Point(p.X, p.Y);
				return new PositionFilterProperty(property, p);
			}
			if (attribute is VectorPropertyAttribute v)
			{
				value = new Vector2(v.X1, v.Y1, v.X2, v.Y2);
				return new VectorFilterProperty(property, v);
			}
			if (attribute is GradientPropertyAttribute g)
			{
				var gradient = new List<GradientInfo>();
				// Each stop pairs Offsets[i] with Colors[i]; fewer colours than offsets throws
				// IndexOutOfRangeException.
				for (int i = 0; i < g.Offsets.Length; i++)
				{
					gradient.Add(new GradientInfo(g.Offsets[i], ColorHelper.ColorFromUint(g.Colors[i])));
				}
				value = gradient;
				return new GradientFilterProperty(property, g);
			}
			// Any other attribute is treated as an orientation; one that is not throws
			// InvalidCastException here.
			var o = (OrientationPropertyAttribute)attribute;
			value = o.DefaultValue;
			return new OrientationFilterProperty(property, o);
		}

		public abstract string Name { get; }
		public abstract string Info { get; }
		public abstract bool ChangesImageDimensions { get; }

		public virtual bool MustReportProgress
		{
			get { return false; }
		}

		public virtual IUserInterface UserInterface
		{
			get { return null; }
		}

		// The parameters by DisplayOrder, hidden ones included.
		public IList<FilterProperty> Properties
		{
			get { return _properties; }
		}

		// (display name, .NET property name -> value); null = none.
		public virtual List<KeyValuePair<string, Dictionary<string, object>>> Presets
		{
			get { return null; }
		}

		// The defaults, the implicit preset before Presets.
		public KeyValuePair<string, Dictionary<string, object>> DefaultPreset
		{
			get { return new KeyValuePair<string, Dictionary<string, object>>(TitleDefaultSettings, _defaults); }
		}

		public object GetProperty(string dotNetPropertyName)
		{
			// An unknown name throws KeyNotFoundException from the dictionary.
			return _propertyInfos[dotNetPropertyName].GetValue(_propertyStorage, null);
		}

		public void SetProperty(string dotNetPropertyName, object value)
		{
			// Preset gradients are shared and get sorted or edited: keep a copy.
			var gradient = value as List<GradientInfo>;
			if (gradient != null)
				value = gradient.Select(g => new GradientInfo(g.Offset, g.Color)).ToList();
			// Goes through the property's setter, so value must be of the property's type.
			_propertyInfos[dotNetPropertyName].SetValue(_propertyStorage, value, null);
		}

		// Returns null when progressCallback cancelled.
		public virtual BitmapBase Apply(BitmapBase bitmap, ProgressHandler progressCallback)
		{
			bool cancelled = false;
			ProgressHandler callback = null;
			if (progressCallback != null)
				callback = (sender, percentCompleted, data) => cancelled |= progressCallback(sender, percentCompleted, data);

			// The result bitmap has the same size as the source.
			BitmapBase result = Apply(bitmap, (BitmapBase)bitmap.Create(bitmap.Width, bitmap.Height), callback);
			// A cancelled run's partial result is dropped.
			return cancelled ? null : result;
		}

		public abstract BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback);

		// Apply for a bitmap of the single colour color.
		public virtual BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			// By default this ignores color and runs the normal Apply.
			return Apply(bitmap, result, progressCallback);
		}

		// Drops caches; call when the image changes.
		public virtual void ClearCache()
		{
		}

		// Settings of the paint-effect UI.
		public string TitlePaintEffect { get; set; }
		public string TitleEraseEffect { get; set; }
		public string TitleResetToEffect { get; set; }
		public string TitleResetToOriginal { get; set; }
		public string TitleDefaultSettings { get; set; }
		public bool ShowControlsOnStartup { get; set; }
		public bool HasInvertedPaintControl { get; set; }
		public bool ApplyEffectOnStartup { get; set; }
		public int OverrideBrushSize { get; set; }

		public double ScaleFactor
		{
			// Always 1.
			get { return 1; }
		}
	}
}

/*
 * A filter's dialog: one editor per visible parameter, named by its property (a position is moved with the host's point
 * adorner instead), OK, Cancel and a preview switch. Edits are reported through UpdateProperty;
 * the filter itself is changed by the host.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight
{
    public partial class FilterUI : UserControl, IUserInterface
    {
        /// <summary>
        /// Raised for OK, Cancel and preview toggling; its flag tells the host whether the dialog
        /// is finished.
        /// </summary>
        public event ResultHandler Result;
        /// <summary>
        /// Raised with the .NET property name and the new value for each user edit.
        /// </summary>
        public event UpdatePropertyHandler UpdateProperty;

        private IFilter _filter;
        /// <summary>
        /// Editors keyed by .NET property name, which PropertyUpdated uses to find them.
        /// </summary>
        private Dictionary<string, FrameworkElement> _editors = new Dictionary<string, FrameworkElement>();
        // Set while editors are filled from the filter, so that this raises no UpdateProperty.
        private bool _refreshing;

        public FilterUI()
        {
            InitializeComponent();
        }

        public IFilter Filter
        {
            get { return _filter; }
        }

        public FrameworkElement Element
        {
            get { return this; }
        }

        public void Populate(IFilter filter)
        {
            _filter = filter;
            textTitle.Text = filter.Name;
            // Properties arrive sorted by DisplayOrder, so the editors appear in that order.
            foreach (FilterProperty property in filter.Properties)
            {
                // Hidden parameters get no editor, so PropertyUpdated later ignores them.
                if (!property.Hide)
                    AddEditor(property);
            }
            // Fills each editor with the filter's current value; _refreshing stops these changes
            // from being reported back as edits.
            foreach (string name in _editors.Keys)
                PropertyUpdated(name);
        }

        private void AddEditor(FilterProperty property)
        {
            // Parameters of other kinds, such as positions and vectors, match no branch and get no
            // editor.
            string name = property.PropertyName;
            if (property is DoubleFilterProperty)
            {
                DoublePropertyAttribute attribute = ((DoubleFilterProperty)property).Attribute;
                EditableSlider slider = new EditableSlider { Minimum = attribute.Min, Maximum = attribute.Max, DisplayFormat = attribute.DisplayFormat };
                // name is captured separately for each editor, so each one reports to its own
                // property.
                slider.ValueChanged += v => Raise(name, v);
                Add(name, property.Name, slider);
            }
            else if (property is BooleanFilterProperty)
            {
                CheckBox check = new CheckBox { Content = property.Name };
                check.Checked += (s, e) => Raise(name, true);
                check.Unchecked += (s, e) => Raise(name, false);
                // No caption is added, because the check box shows the name as its content, just
                // as the colour control shows it as its title.
                Add(name, null, check);
            }
            else if (property is OrientationFilterProperty)
            {
                SwitchControl choice = new SwitchControl { Option1 = "Horizontal", Option2 = "Vertical" };
                // Turns the switch's bool back into Orientation, the type the property holds.
                choice.ValueChanged = (s, horizontal) => Raise(name, horizontal ? Orientation.Horizontal : Orientation.Vertical);
                Add(name, property.Name, choice);
            }
            else if (property is ColorFilterProperty)
            {
                ColorSelectControl color = new ColorSelectControl { Title = property.Name };
                color.ValueChanged = (s, c) => Raise(name, c);
                Add(name, null, color);
            }
            else if (property is GradientFilterProperty)
            {
                // A selected stop gets its colour from a picker under the gradient.
                GradientEdit gradient = new GradientEdit { Title = property.Name };
                // The picker stays collapsed until the gradient asks for it.
                ColorSelectControl stopColor = new ColorSelectControl { Title = "Stop Color", Visibility = Visibility.Collapsed };
                gradient.ValueChanged += (s, stops) => Raise(name, stops);
                gradient.RequestColorPicker += (s, e) =>
                {
                    stopColor.Value = gradient.CurrentColor;
                    stopColor.Visibility = Visibility.Visible;
                };
                // The chosen colour goes into the gradient's current stop; this lambda does not
                // call Raise itself.
                stopColor.ValueChanged = (s, c) => gradient.CurrentColor = c;
                Add(name, property.Name, gradient);
                // Added after the gradient, so the picker sits below it.
                panelEditors.Children.Add(stopColor);
            }
        }

        private void Add(string name, string caption, FrameworkElement editor)
        {
            if (caption != null)
                panelEditors.Children.Add(new TextBlock { Text = caption });
            editor.Name = name;
            panelEditors.Children.Add(editor);
            // A second editor with the same name replaces the first in the lookup, but both remain
            // on the panel.
            _editors[name] = editor;
        }

        private void Raise(string name, object value)
        {
            // Edits made while the editors are being filled from the filter are not reported.
            if (!_refreshing && UpdateProperty != null)
                UpdateProperty(this, name, value);
        }

        private void RaiseResult(ResultType result, bool uiDismissed)
        {
            if (Result != null)
                Result(this, result, uiDismissed);
        }

        /// <summary>
        /// Hides the progress bar, ticks preview without raising StartPreview, then reloads every
        /// editor from the filter.
        /// </summary>
        public void Displayed()
        {
            ProgressChanged(100);
            // Setting _refreshing around the tick stops chkPreview_Checked from starting a
            // preview.
            _refreshing = true;
            chkPreview.IsChecked = true;
            _refreshing = false;
            foreach (string name in _editors.Keys)
                PropertyUpdated(name);
        }

        public void PropertyUpdated(string dotNetPropertyName)
        {
            FrameworkElement editor;
            // Names with no editor, whether hidden or unsupported, are ignored.
            if (!_editors.TryGetValue(dotNetPropertyName, out editor))
                return;
            // The casts below throw InvalidCastException if the value's type does not match the
            // editor's kind.
            object value = _filter.GetProperty(dotNetPropertyName);
            // Setting an editor fires its change event, and _refreshing makes Raise drop that
            // event.
            _refreshing = true;
            if (editor is EditableSlider)
                ((EditableSlider)editor).Value = (double)value;
            else if (editor is CheckBox)
                ((CheckBox)editor).IsChecked = (bool)value;
            else if (editor is SwitchControl)
                ((SwitchControl)editor).Value = (Orientation)value == Orientation.Horizontal;
            else if (editor is ColorSelectControl)
                ((ColorSelectControl)editor).Value = (Color)value;
            else
            {
                // The edit changes its stops in place: give it its own copy.
                GradientEdit gradient = (GradientEdit)editor;
                gradient.Gradients = ((List<GradientInfo>)value).Select(g => new GradientInfo(g.Offset, g.Color)).ToList();
                gradient.RecreateGradients();
            }
            _refreshing = false;
        }

        public void ProgressChanged(float percentCompleted)
        {
            progress.Value = percentCompleted;
            // The bar is shown only while progress is below 100 percent.
            progress.Visibility = percentCompleted < 100 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Lets the host cancel the dialog as if Cancel had been clicked.
        /// </summary>
        public void ClickCancel()
        {
            RaiseResult(ResultType.Cancel, true);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            RaiseResult(ResultType.OK, true);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseResult(ResultType.Cancel, true);
        }

        private void chkPreview_Checked(object sender, RoutedEventArgs e)
        {
            // Skipped while Displayed is ticking the box.
            if (!_refreshing)
                RaiseResult(ResultType.StartPreview, false);
        }

        private void chkPreview_Unchecked(object sender, RoutedEventArgs e)
        {
            // Raised every time the box is unticked.
            RaiseResult(ResultType.StopPreview, false);
        }
    }
}

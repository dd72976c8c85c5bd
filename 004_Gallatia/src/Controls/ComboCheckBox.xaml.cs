/*
 * A drop-down list of check boxes: the header toggle button names the checked items by their
 * ShortTitle and opens or closes the panel of check boxes. The check boxes are built in code, one
 * per item. A user's click updates the item, keeps at least one item checked and raises
 * ItemsUpdated with all items.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Gallatia.Controls
{
    public partial class ComboCheckBox : UserControl
    {
        public delegate void ItemsUpdatedHandler(List<ComboCheckBoxItem> items);
        public event ItemsUpdatedHandler ItemsUpdated;

        private List<ComboCheckBoxItem> _items = new List<ComboCheckBoxItem>();

        public ComboCheckBox()
        {
            InitializeComponent();
        }

        public object Header
        {
            get { return btnHeader.Content; }
            set { btnHeader.Content = value; }
        }

        public void DisplayItems(List<ComboCheckBoxItem> items)
        {
            _items = items;
            panelItems.Children.Clear();

            foreach (ComboCheckBoxItem item in items)
            {
                CheckBox check = new CheckBox();
                check.Content = item.Title;
                check.IsChecked = item.IsChecked;
                check.Tag = item;
                check.Click += new RoutedEventHandler(check_Click);
                panelItems.Children.Add(check);
            }

            UpdateHeader();
        }

        private void UpdateHeader()
        {
            List<string> titles = new List<string>();
            foreach (ComboCheckBoxItem item in _items)
            {
                if (item.IsChecked)
                {
                    titles.Add(item.ShortTitle ?? item.Title);
                }
            }
            Header = string.Join(", ", titles.ToArray());
        }

        private void check_Click(object sender, RoutedEventArgs e)
        {
            CheckBox check = (CheckBox)sender;
            ComboCheckBoxItem item = (ComboCheckBoxItem)check.Tag;
            item.IsChecked = check.IsChecked == true;

            // The last checked item cannot be unchecked.
            if (!_items.Exists(i => i.IsChecked))
            {
                item.IsChecked = true;
                check.IsChecked = true;
                return;
            }

            UpdateHeader();

            if (ItemsUpdated != null)
            {
                ItemsUpdated(_items);
            }
        }

        private void btnHeader_Click(object sender, RoutedEventArgs e)
        {
            paneDropDown.Visibility = btnHeader.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

/*
 * Binding converter that returns true only for the TreeViewItem that is the last container among
 * its parent ItemsControl's items. ConvertBack always throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Dalraren.Krepost.Forms
{
    public sealed class TreeViewLineConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
			var item = (TreeViewItem)value;
			var itemsControl = ItemsControl.ItemsControlFromItemContainer(item);
			// With three items, the last one has index 2, which equals 3 - 1, so the result is
			// true.
			return itemsControl.ItemContainerGenerator.IndexFromContainer(item) == itemsControl.Items.Count - 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception(StringDecoder.DecodeString(1907195618));
        }

        #endregion
    }
}

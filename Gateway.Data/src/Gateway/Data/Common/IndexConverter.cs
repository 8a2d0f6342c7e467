/*
 * Shows a row number in a ListView: the bound ListViewItem becomes its index in the owning
 * ListView plus an offset taken from the converter parameter, so a parameter of "1" numbers rows
 * from 1.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace GateWay.Data.Common
{
    public class IndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int offset = 0;
            // A parameter that is not an integer leaves offset at 0.
            int.TryParse(parameter.ToString(), out offset);

            ListViewItem item = (ListViewItem)value;
            ListView listView = ItemsControl.ItemsControlFromItemContainer(item)
            as ListView;

            int index = listView.ItemContainerGenerator.IndexFromContainer(item);

            return index + offset;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}

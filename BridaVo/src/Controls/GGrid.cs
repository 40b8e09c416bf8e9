/*
 * Grid that takes its column and row definitions from comma-separated strings, such as
 * Columns="Auto,*,2*", and starts with zero spacing. Setting either string clears that axis's
 * definitions and rebuilds them, one per entry, parsing each with the standard GridLength
 * converter.
 */
using BridaVo.Helpers;
using System;
using Xamarin.Forms;

namespace BridaVo.Controls
{
    internal class GGrid
        : Grid
    {
        public static readonly BindableProperty ColumnsProperty = BindableProperty.Create(
            nameof(Columns),
            typeof(string),
            typeof(GGrid),
            string.Empty,            
            propertyChanged: ColumnsPropertyChanged);

        public static readonly BindableProperty RowsProperty = BindableProperty.Create(
            nameof(Rows),
            typeof(string),
            typeof(GGrid),
            string.Empty,            
            propertyChanged: RowsPropertyChanged);

        public GGrid()
        {
            ColumnSpacing = 0;
            RowSpacing = 0;            
        }

        /// <summary>
        /// One converter is shared by all instances; each entry is parsed invariantly, so "*",
        /// "2*", "Auto" and "40" give star, weighted star, auto and absolute lengths.
        /// </summary>
        private static readonly GridLengthTypeConverter GridLengthTypeConverter = new GridLengthTypeConverter();
        private static GridLength ParseGridLength(string stringValue)
        {
            return (GridLength)GridLengthTypeConverter.ConvertFromInvariantString(stringValue);
        }

        public string Columns
        {
            get { return (string)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public string Rows
        {
            get { return (string)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }
        
        private static void ColumnsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is GGrid grid)) return;

            var columns = grid.Columns.Split(',');

            // Definitions are cleared before adding, so a new string replaces the layout rather
            // than extending it.
            grid.ColumnDefinitions.Clear();
            foreach (var width in columns)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = ParseGridLength(width) });
            }
        }

        private static void RowsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {            
            if (!(bindable is GGrid grid)) return;

            // Rows follow the same rule as columns: one RowDefinition per comma-separated entry,
            // in order.
            var rows = grid.Rows.Split(',');

            grid.RowDefinitions.Clear();
            foreach (var height in rows)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = ParseGridLength(height) });
            }
        }        
    }
}

/*
 * Turns a bound sequence into IndexedItem pairs of element and position, so a template can show a
 * number beside each entry. Values that are not sequences pass through unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace LanteLor.Converters
{
    public class ListToIndexedListConverter : IValueConverter
    {
        /// <summary>
        /// Sets the first index: false numbers items 0, 1, 2 and true numbers them 1, 2, 3.
        /// </summary>
        public bool StartAtOne { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Type listType = value.GetType();
            if (!typeof(IEnumerable).IsAssignableFrom(listType))
            {
                return value;
            }

            // ToList fixes the elements at conversion time, while the Select stays lazy. For
            // ["a","b"] with StartAtOne it yields (a,1) then (b,2). A string is also a sequence
            // and gives one item per character.
            return (value as IEnumerable)
                .Cast<object>()
                .ToList()
                .Select((v, i) => new IndexedItem(v, i + (StartAtOne ? 1 : 0)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public class IndexedItem
        {
            public object Value { get; set; }
            public int Index { get; set; }

            public IndexedItem(object v, int i)
            {
                Value = v;
                Index = i;
            }
        }
    }
}

/*
 * A type converter that lets a PropertyGrid show any IList as a count and expand it into child
 * rows. ConvertTo supplies the collapsed text, GetPropertiesSupported turns on expansion, and
 * GetProperties builds one ListItemDescriptor per index. Each descriptor keeps the list and its
 * index and reads the element only when the grid asks, so the rows show the list's content at that
 * moment.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace ZallaFen.VBE
{
    /// <summary>
    /// Shows a list in a PropertyGrid as "n Einträge" that expands into one read-only row per item
    /// ("[0]", "[1]", ... zero-padded so the grid keeps their order).
    /// </summary>
    public class ListConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // String is offered as a target for every value; in ConvertTo, values that are not an
            // IList go to the base converter.
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            IList list = value as IList;

            if (destinationType == typeof(string) && list != null)
            {
                // For example, 3 items give "3 Einträge"; the same word is used for a single item.
                return list.Count + " Einträge";
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            IList list = value as IList;
            // A value that is not an IList gets an empty collection, so it has nothing to expand.
            PropertyDescriptorCollection properties = new PropertyDescriptorCollection(null);

            if (list != null)
            {
                // This is the width of the highest index. For 12 items, index 11 has 2 digits,
                // giving "[00]" to "[11]", so sorting by name puts "[02]" before "[10]". An empty
                // list gives 2 (from "-1"), but then no row is made.
                int digits = (list.Count - 1).ToString().Length;

                for (int i = 0; i < list.Count; i++)
                {
                    properties.Add(new ListItemDescriptor(list, i, "[" + i.ToString().PadLeft(digits, '0') + "]"));
                }
            }

            return properties;
        }

        private class ListItemDescriptor : PropertyDescriptor
        {
            private readonly IList _list;
            private readonly int _index;

            /// <summary>
            /// No attributes are passed, so the rows carry no category or description of their own.
            /// </summary>
            public ListItemDescriptor(IList list, int index, string name) : base(name, null)
            {
                _list = list;
                _index = index;
            }

            public override Type ComponentType
            {
                get { return _list.GetType(); }
            }

            public override bool IsReadOnly
            {
                get { return true; }
            }

            /// <summary>
            /// Taken from the element's runtime type at each call, so the grid picks an editor and
            /// converter per element. A null element counts as object.
            /// </summary>
            public override Type PropertyType
            {
                get
                {
                    object item = _list[_index];
                    return item == null ? typeof(object) : item.GetType();
                }
            }

            public override object GetValue(object component)
            {
                // The component argument is ignored; the element is read from the held list at
                // call time.
                return _list[_index];
            }

            /// <summary>
            /// Writes are ignored, matching IsReadOnly.
            /// </summary>
            public override void SetValue(object component, object value)
            {
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override void ResetValue(object component)
            {
            }

            /// <summary>
            /// Returning false keeps the grid from showing the rows in bold as changed values.
            /// </summary>
            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}

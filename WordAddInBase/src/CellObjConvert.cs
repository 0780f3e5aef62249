using System;
using System.ComponentModel;
using System.Globalization;

namespace WordAddInBase
{
    /// <summary>
    /// Text of a layout cell: a cell shows its alias, and text typed into an empty cell makes it a
    /// label (an EMPTY cell whose name and alias are that text).
    /// </summary>
    public class CellObjConvert : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null)
            {
                return new CellObj { name = text, alias = text };
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            CellObj cellObj = value as CellObj;
            if (destinationType == typeof(string) && cellObj != null)
            {
                return cellObj.alias;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace WinUInative
{
    /// <summary>
    /// A Booleanconverter that converts to/from Yes/No
    /// </summary>
    public class YesNoConverter : BooleanConverter
    {
        private string[] _Values = { "Yes", "No" };

        /// <summary>
        /// Any text other than exactly "Yes", compared case-sensitively, gives false.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // return True for 'Yes', and false for 'No'
            return (string.Compare(value.ToString(), _Values[0]) == 0);
        }
    }

    /// <summary>
    /// A Booleanconverter that converts to/from On/Off
    /// </summary>
    public class OnOffConverter : BooleanConverter
    {
        private string[] _Values = { "ON", "OFF" };

        /// <summary>
        /// Case-sensitive; "on" gives false.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // return True for 'ON', and false for 'OFF'
            return (string.Compare(value.ToString(), _Values[0]) == 0);
        }
    }

    /// <summary>
    /// A TypeConverter that uses another arrays data as a 'string' list and is a short array that is used as a bitfield
    /// </summary>
    public class ShortArrayLinkedStringListConverter : TypeConverter
    {
        private Dictionary<int, string> _Values;
        private int _ArraySize;
        private int _ChunkSize;
        private PropertyInfo _Property;
        private PropertyInfo _LinkedProperty;
        private byte[] _LinkedValues;
        private object _Instance;

        /// <summary>
        /// This also fills the cached state that the other overrides rely on, so it must run before
        /// they do.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Populate the dictionary from the byte array of values, and all the 'settings' if they exist
            _Values = new Dictionary<int, string>();

            // Get the Info
            _Property = context.Instance.GetType().GetProperty(context.PropertyDescriptor.Name);
            // The property must carry NativeCodeLinkedArrayAttribute with MinValue and MaxValue
            // set to short arrays, or this throws.
            NativeCodeLinkedArrayAttribute LinkedInfo = (NativeCodeLinkedArrayAttribute)_Property.GetCustomAttributes(false).FirstOrDefault(_F => _F.GetType() == typeof(NativeCodeLinkedArrayAttribute));

            // get the chunk size
            _ChunkSize = LinkedInfo.ChunkSize;

            // get a reference to the object holding the property
            _Instance = context.Instance;

            // get a reference to the property holding the string array
            _LinkedProperty = _Instance.GetType().GetProperty(LinkedInfo.LinkedPropertyName);

            // Get the array
            _LinkedValues = (byte[])_LinkedProperty.GetValue(_Instance);

            // Get the min and max permitted values
            short[] MinValues = (short[])LinkedInfo.MinValue;
            short[] MaxValues = (short[])LinkedInfo.MaxValue;

            // Populate a list of items that are not there
            _ArraySize = _LinkedValues.Length / _ChunkSize;


            // Handle first element differently (length of record specifier MUST be less than array length specifier
            // careful not to get enumerable.contains... its sort of evil
            int LineStart = _ChunkSize;
            // Chunk 0 is skipped because it holds the current selection, not a list entry.
            while (LineStart < _LinkedValues.Length)
            {
                // is this array element in the bitfield
                if (_LinkedValues[LineStart] != 0)
                {
                    // e.g. with ChunkSize 8, bytes 16 to 23 are entry 2.
                    int Index = LineStart / _ChunkSize;

                    // filter out only voltages applicable to this device
                    if (MinValues[Index] <= MaxValues[Index])
                    {
                        // up to here, this represents 0 x low, so see if we should convert and add item to the list
                        _Values.Add(Index, (Encoding.ASCII.GetString(_LinkedValues.Skip(LineStart).Take(_ChunkSize).ToArray()).Trim(new char[] { '\0' })));
                    }
                }
                // Any bytes past the last whole chunk are never read.
                LineStart += _ChunkSize;
            }


            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(_Values);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }

        /// <summary>
        /// Finds the first entry set to 1, skipping index 0; if none is set, index -1 throws
        /// KeyNotFoundException.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Use the base so we do not loose default conversions, we just handle our special cases
            object Result = base.ConvertTo(context, culture, value, destinationType);

            // Special cases we handle
            if (value.GetType() == typeof(short[]) && destinationType == typeof(string))
            {
                // Convert the short array to a string list
                short ItemIndex = -1;   // Not found

                // Set it to the value of the array, where the 1 is set        
                for (short i = 1; i < _ArraySize; i++)
                {
                    if (((short[])value)[i] == 1)
                    {
                        ItemIndex = i;
                        break;
                    }
                }

                Result = _Values[ItemIndex];
            }

            return Result;
        }


        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            string Temp = (string)value;
            // Expects text shaped like "[3, name]", reading the number between the first character
            // and the first comma.
            short ItemCode = Convert.ToInt16(Temp.Substring(1, Temp.IndexOf(',') - 1));

            // create the backing array
            short[] Result = new short[_ArraySize];

            // Set the first item to the index of the '1' value
            Result[0] = ItemCode;

            // set the 1 in the array
            Result[ItemCode] = 1;

            // Grab the old value from the linked array and write it back into the array
            for (short i = 0; i < _ChunkSize; i++)
            {
                // The chosen chunk is copied into chunk 0, the slot that holds the current
                // selection.
                _LinkedValues[i] = _LinkedValues[ItemCode * _ChunkSize + i];
            }

            // Update the property (which will also update the CFD_DATA since its marshalled)
            _LinkedProperty.SetValue(_Instance, _LinkedValues);

            // Return the new Index value
            return Result;
        }
    }

}

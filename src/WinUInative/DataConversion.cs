using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace WinUInative
{
    /// <summary>
    /// Moves raw device bytes to and from marshalled structures and primitive values, swapping byte
    /// order when the wire order differs from the machine's.
    /// </summary>
    public class DataConversion
    {
        #region Structs

        /// <summary>
        /// One flattened primitive field: Offset is the sum of the sizes of all earlier entries, so
        /// it assumes packed layout with no padding.
        /// </summary>
        public class StructInfo
        {
            public string Name { get; set; }
            public string Parent { get; set; }
            public int Size { get; set; }
            public int Offset { get; set; }
            public Type FieldType { get; set; }
        }


        #endregion

        #region Global Enums
        /// <summary>
        /// A 512-byte scratch area. GetBytes marshals into a buffer this size, so a structure must
        /// fit within 512 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ConversionBuffer
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
            public byte[] Buffer;
        }

        /// <summary>
        /// Endian options for setting endianess of data being parsed.
        /// </summary>
        public enum Endian
        {
            Big,
            Little
        }
        #endregion

        #region Struct
        // Recursive search to pull all fields with in a struct out into an ordered list
        private static void GetStructData(Type _Type, List<StructInfo> _List, string _Parent = "")
        {
            // string counts as a leaf here so it is listed as a field; FlipEndian leaves it out so
            // text is never reversed.
            Type[] KnownPrimitives = { typeof(Byte), typeof(short), typeof(int), typeof(Int64), typeof(Single), typeof(Double), typeof(string), typeof(UInt16), typeof(uint), typeof(UInt64), typeof(bool), typeof(char), typeof(sbyte) };
            // Static fields are skipped because they take no part in the marshalled layout.
            var Fields = _Type.GetFields().Where(_W => !_W.IsStatic).ToArray();

            for (int i = 0; i < Fields.Length; i++)
            {
                Type FieldType = Fields[i].FieldType;
                string FieldName = Fields[i].Name;

                // Is this an array of Primitives (not string exempt) OR an array of structs
                if (FieldType.IsArray)
                {
                    // Get Array Type
                    Type ArrayType = FieldType.GetElementType();

                    // Get each array element size
                    int ElementSize = Marshal.SizeOf(ArrayType);

                    // Get the Array Max Size
                    object MarshalAs = Fields[i].GetCustomAttributes(typeof(MarshalAsAttribute), false)[0];
                    // An array field must carry MarshalAs with SizeConst; without the attribute
                    // the [0] index above throws.
                    int ElementCount = Convert.ToInt32(MarshalAs.GetType().GetField("SizeConst").GetValue(MarshalAs));

                    // parse each container item out
                    for (int x = 0; x < ElementCount; x++)
                    {
                        // Build a fake struct with the primitive container as a single 'field'
                        string FakeName = string.Format("{0}[{1}]", FieldName, x.ToString());
                        // The array element name is put in front of the outer parent, so nesting
                        // reads from inner to outer, e.g. "b[2].a".
                        var NewParent = string.Format("{0}{1}{2}", FakeName, string.IsNullOrEmpty(_Parent) ? string.Empty : ".", _Parent);
                        // Struct elements add their own fields here; for a primitive element this
                        // call adds nothing, since primitives have no public instance fields.
                        GetStructData(ArrayType, _List, NewParent);

                        // Add the fake primitive as a field
                        if (KnownPrimitives.Contains(ArrayType))
                        {
                            // Each offset is the running total of earlier sizes, e.g. after an int
                            // and a short the next field starts at 6.
                            int Offset = _List.Sum(_S => _S.Size);
                            _List.Add(new StructInfo { Name = FakeName, Parent = _Parent, Size = ElementSize, FieldType = ArrayType, Offset = Offset });
                        }

                    }
                }
                else
                {
                    // Is the field a Struct, we bypass primitives since they are some we declare
                    if (!KnownPrimitives.Contains(FieldType))
                    {
                        // A nested struct adds its fields inline in declaration order, so offsets
                        // continue without a gap.
                        var NewParent = string.Format("{0}{1}{2}", FieldName, string.IsNullOrEmpty(_Parent) ? string.Empty : ".", _Parent);
                        GetStructData(FieldType, _List, NewParent);
                    }
                    else
                    {
                        // Get how big the field actually is...
                        int Length = 0;
                        var Attributes = Fields[i].GetCustomAttributes(typeof(MarshalAsAttribute), false);
                        if (Attributes != null && Attributes.Length > 0)
                        {
                            var Field = Attributes[0].GetType().GetField("SizeConst");
                            if (Field != null)
                            {
                                // SizeConst on a fixed-length string sets how many bytes the field
                                // takes.
                                Length = Convert.ToInt32(Field.GetValue(Attributes[0]));
                            }
                        }

                        // is it 0?, use Marshal.SizeOf
                        if (Length == 0)
                        {
                            // No SizeConst, or a zero one, falls back to the marshalled size of
                            // the type itself.
                            Length = Marshal.SizeOf(FieldType);
                        }
                        // Calculate the offset
                        int Offset = _List.Sum(_S => _S.Size);

                        // Add the field itself
                        _List.Add(new StructInfo { Name = FieldName, Parent = _Parent, Size = Length, FieldType = FieldType, Offset = Offset });
                    }
                }

            }
        }

        /// <summary>
        /// Builds a 2-byte value, e.g. 0x1234 gives {0x12, 0x34} before any swap.
        /// </summary>
        public static byte[] UShortToBytes(UInt16 val, Endian Endian = Endian.Little)
        {
            // High byte first, so this array starts in big-endian order.
            byte High = (byte)(val / 256);
            byte Low = (byte)(val % 256);

            // The array is big-endian on every machine, so only little-endian needs the flip.
            bool flip = Endian == Endian.Little;
            var newarr = new byte[] { High, Low };
            if (flip)
            {
                FlipEndian(newarr);
            }
            return newarr;
        }

        /// <summary>
        /// Reverses in place; with no length it reverses the whole array from the offset.
        /// </summary>
        public static void FlipEndian(byte[] _Data, int _Offset = 0, int? _Length = null)
        {
            Array.Reverse(_Data, _Offset, _Length ?? _Data.Length - _Offset);
        }

        /// <summary>
        /// This method will walk through the passed struct and flip all primitive fields found
        /// </summary>
        /// <param name="_Type">Struct to walk</param>
        /// <param name="_Data">Buffer with the struct data in it</param>
        private static void FlipEndian(Type _Type, byte[] _Data)
        {
            // Define the list to be populated
            List<StructInfo> StructList = new List<StructInfo>();
            // Offsets come from the flattened list and assume Pack = 1 layout.
            GetStructData(_Type, StructList);

            // Define our known primitives that we will swap
            Type[] KnownPrimitives = { typeof(Byte), typeof(short), typeof(int), typeof(Int64), typeof(Single), typeof(Double), typeof(UInt16), typeof(uint), typeof(UInt64) };
            foreach (StructInfo Entry in StructList)
            {
                // Each primitive is reversed only within its own bytes, so field order stays the
                // same. Single bytes reverse to themselves.
                if (KnownPrimitives.Contains(Entry.FieldType))
                {
                    Array.Reverse(_Data, Entry.Offset, Entry.Size);
                }
            }

        }

        /// <summary>
        /// Lists the flattened fields of the object's runtime type in marshalling order, with sizes
        /// and offsets.
        /// </summary>
        public static List<StructInfo> ParseStruct(object Struct)
        {
            List<StructInfo> _List = new List<StructInfo>();

            // Using .NET reflection, get the names of all fields and their type and build a 'list' of the fields in proper order (so they will match marshalling order)
            GetStructData(Struct.GetType(), _List); // List Allows reordering with structs

            return _List;
        }

        /// <summary>
        /// The buffer must hold at least Marshal.SizeOf(T) bytes; unlike the Type overload this one
        /// does not resize it.
        /// </summary>
        public static T BytesToStruct<T>(byte[] _RawData, Endian _Endian = Endian.Little)
            where T : struct
        {
            T result = new T();

            // since we do not know what endian the machine is or we are reading data from..
            // The FormatterConverter class is useless.
            // The BinaryFormatter requires Attributes that may not be able to be applied to a packed structure
            // so we reverse endian to be sure its proper for processing, every-time... sucks but works
            if (BitConverter.IsLittleEndian != (_Endian == Endian.Little))
            {
                // This swaps the caller's array in place, so the caller sees reordered bytes
                // afterwards.
                FlipEndian(typeof(T), _RawData);
            }

            // The buffer is pinned so the GC cannot move it while PtrToStructure reads from its
            // address.
            GCHandle handle = GCHandle.Alloc(_RawData, GCHandleType.Pinned);
            try
            {
                result = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
            return result;
        }

        /// <summary>
        /// Marshals first and swaps after, so the swap acts on the packed byte image.
        /// </summary>
        public static byte[] StructToBytes<T>(T _Data, Endian _Endian = Endian.Little) where T : struct
        {
            byte[] bytes = new byte[Marshal.SizeOf<T>(_Data)];
            GCHandle Handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                IntPtr pBuffer = Handle.AddrOfPinnedObject();
                Marshal.StructureToPtr(_Data, pBuffer, false);
            }
            finally
            {
                Handle.Free();
            }

            // see if we need to flip bits based on endianness
            if (BitConverter.IsLittleEndian != (_Endian == Endian.Little))
            {
                FlipEndian(typeof(T), bytes);
            }
            return bytes;
        }


        public static Object BytesToStruct(byte[] _RawData, Type _Type, Endian _Endian = Endian.Little)
        {
            Object result = null;

            // Make sure we are dealing with the right buffer length
            if (_RawData.Length != Marshal.SizeOf(_Type))
            {
                // A short buffer is zero-padded and a long one is cut to the struct size. The
                // resize uses a new array, so the caller's array is then left unchanged by the
                // swap.
                Array.Resize(ref _RawData, Marshal.SizeOf(_Type));
            }

            // since we do not know what endian the machine is or we are reading data from..
            // The FormatterConverter class is useless.
            // The BinaryFormatter requires Attributes that may not be able to be applied to a packed structure
            // so we reverse endian to be sure its proper for processing, every-time... sucks but works
            if (BitConverter.IsLittleEndian != (_Endian == Endian.Little))
            {
                FlipEndian(_Type, _RawData);
            }

            GCHandle handle = GCHandle.Alloc(_RawData, GCHandleType.Pinned);
            try
            {
                result = Marshal.PtrToStructure(handle.AddrOfPinnedObject(), _Type);
            }
            finally
            {
                handle.Free();
            }

            return result;
        }

        /// <summary>
        /// Uses the runtime type of _Data for both the size and the field walk.
        /// </summary>
        public static byte[] StructToBytes(object _Data, Endian _Endian = Endian.Little)
        {
            byte[] bytes = new byte[Marshal.SizeOf(_Data)];
            GCHandle Handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                IntPtr pBuffer = Handle.AddrOfPinnedObject();
                Marshal.StructureToPtr(_Data, pBuffer, false);
            }
            finally
            {
                Handle.Free();
            }

            // see if we need to flip bits based on endianness
            if (BitConverter.IsLittleEndian != (_Endian == Endian.Little))
            {
                FlipEndian(_Data.GetType(), bytes);
            }
            return bytes;
        }
        /// <summary>
        /// This method returns the length of the property specified by MarshalAs, or the default length in the struct (if no marshal length is specified)
        /// </summary>
        /// <param name="Struct"></param>
        /// <param name="FieldName"></param>
        /// <returns></returns>
        public static int GetFieldLength(object Struct, string FieldName)
        {
            // get basic meta
            var Fieldinfo = Struct.GetType().GetField(FieldName);

            // Get Size
            int length = 0;

            // Get Marshal Size
            var marshalInfo = Fieldinfo.CustomAttributes.FirstOrDefault(_F => _F.AttributeType == typeof(MarshalAsAttribute));
            if (marshalInfo != null)
            {
                // A MarshalAs without SizeConst leaves length 0, which falls back to SizeOf below.
                length = Convert.ToInt32(marshalInfo.NamedArguments.FirstOrDefault(_F => string.Compare(_F.MemberName, "SizeConst") == 0).TypedValue.Value);
            }

            // if not a marshal, get default field size
            if (length == 0)
            {
                length = Marshal.SizeOf(Fieldinfo.FieldType);
            }

            return length;
        }

        #endregion


        #region Data Conversions

        /// <summary>
        /// Reads one primitive at _Offset. _Length is used only for string, which returns hex pairs
        /// joined by '-'.
        /// </summary>
        public static T GetValue<T>(byte[] _RawData, Int32 _Offset = 0, Int32 _Length = 0, Endian _Endian = Endian.Little)
        {
            // Preserve buffer
            byte[] FlippedData = new byte[_RawData.Length];
            // The swap is done on a copy so the caller's buffer is left as it was.
            _RawData.CopyTo(FlippedData, 0);
            T Result = default(T);

            if (typeof(T) == typeof(string))
            {
                Result = (T)(object)BitConverter.ToString(_RawData, _Offset, _Length);
            }
            else
            {
                // since we do not know what endian the machine is or we are reading data from..
                // so we reverse endian to be sure its proper for processing, every-time... sucks but works
                if (BitConverter.IsLittleEndian != (_Endian == Endian.Little))
                {
                    // Only the bytes of T at the offset are reversed; the BitConverter call below
                    // then reads them in machine order.
                    Array.Reverse(FlippedData, _Offset, Marshal.SizeOf(typeof(T)));
                }

                // is byte?
                if (Result.GetType() == typeof(byte))
                {
                    // Result is default(T), so for a reference type other than string GetType()
                    // throws on null.
                    Result = (T)(object)FlippedData[_Offset];
                }
                // is Int16?
                else if (Result.GetType() == typeof(Int16))
                {
                    Result = (T)(object)BitConverter.ToInt16(FlippedData, _Offset);
                }
                // is int32 
                else if (Result.GetType() == typeof(Int32))
                {
                    Result = (T)(object)BitConverter.ToInt32(FlippedData, _Offset);
                }
                // Is int64?
                else if (Result.GetType() == typeof(Int64))
                {
                    Result = (T)(object)BitConverter.ToInt64(FlippedData, _Offset);
                }
                else if (Result.GetType() == typeof(Single))
                {
                    Result = (T)(object)BitConverter.ToSingle(FlippedData, _Offset);
                }
                else if (Result.GetType() == typeof(Double))
                {
                    Result = (T)(object)BitConverter.ToDouble(FlippedData, _Offset);
                }
                else if (Result.GetType() == typeof(UInt16))
                {
                    Result = (T)(object)BitConverter.ToUInt16(FlippedData, _Offset);
                }
                else if (Result.GetType() == typeof(uint))
                {
                    Result = (T)(object)BitConverter.ToUInt32(FlippedData, _Offset);
                }
                else if (Result.GetType() == typeof(UInt64))
                {
                    Result = (T)(object)BitConverter.ToUInt64(FlippedData, _Offset);
                }
            }
            return Result;
        }

        /// <summary>
        /// Same as GetValue&lt;T&gt;, except that strings are read as one char per byte with '\0'
        /// trimmed.
        /// </summary>
        public static object GetValue(byte[] _RawData, Type _Type, Int32 _Offset = 0, Int32 _Length = 0, Endian _Endian = Endian.Little)
        {
            // Preserve buffer
            byte[] FlippedData = new byte[_RawData.Length];
            _RawData.CopyTo(FlippedData, 0);
            object Result = null;

            // Special Case string (arrays of bytes should map, but not all code used old implementation except for strings
            if (_Type == typeof(string))
            {
                // Each byte maps straight to a char, so only single-byte text is read correctly.
                Result = (new string(new ArraySegment<byte>(_RawData, _Offset, _Length).Select(_S => (char)_S).ToArray()).Trim(new char[] { '\0' }));
            }
            else
            {
                // since we do not know what endian the machine is or we are reading data from..
                // so we reverse endian to be sure its proper for processing, every-time... sucks but works
                if (BitConverter.IsLittleEndian != (_Endian == Endian.Little))
                {
                    Array.Reverse(FlippedData, _Offset, Marshal.SizeOf(_Type));
                }

                // is byte?
                if (_Type == typeof(byte))
                {
                    // A byte is returned as a char, and a zero byte as an empty string, so the
                    // result type is not byte.
                    byte Value = FlippedData[_Offset];
                    if (Value != 0)
                    {
                        Result = (char)Value;
                    }
                    else
                    {
                        Result = string.Empty;
                    }

                }
                // is Int16?
                else if (_Type == typeof(Int16))
                {
                    Result = BitConverter.ToInt16(FlippedData, _Offset);
                }
                // is int32 
                else if (_Type == typeof(Int32))
                {
                    Result = BitConverter.ToInt32(FlippedData, _Offset);
                }
                // Is int64?
                else if (_Type == typeof(Int64))
                {
                    Result = BitConverter.ToInt64(FlippedData, _Offset);
                }
                else if (_Type == typeof(Single))
                {
                    Result = BitConverter.ToSingle(FlippedData, _Offset);
                }
                else if (_Type == typeof(Double))
                {
                    Result = BitConverter.ToDouble(FlippedData, _Offset);
                }
                else if (_Type == typeof(UInt16))
                {
                    Result = BitConverter.ToUInt16(FlippedData, _Offset);
                }
                else if (_Type == typeof(uint))
                {
                    Result = BitConverter.ToUInt32(FlippedData, _Offset);
                }
                else if (_Type == typeof(UInt64))
                {
                    Result = BitConverter.ToUInt64(FlippedData, _Offset);
                }
            }
            return Result;
        }

        /// <summary>
        /// Marshals into the 512-byte buffer and then trims to the struct size.
        /// </summary>
        public static byte[] GetBytes(object _Data, Endian _Endian = Endian.Little)
        {
            // we push to a yuge buffer first, than want the memory in net code we want ot send out... we are just going to marshall
            // it as the inner data type of the _Data object, but we are are going to copy it into a yuge memory block
            // which does NOT preserve pack values of the buffer size, so we copy the data over directly 
            Type StructType = _Data.GetType();
            byte[] bytes = new byte[Marshal.SizeOf(typeof(ConversionBuffer))];
            GCHandle Handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                IntPtr pBuffer = Handle.AddrOfPinnedObject();
                Marshal.StructureToPtr(_Data, pBuffer, false);
            }
            finally
            {
                Handle.Free();
            }

            // we now resize to the original struct size
            Array.Resize(ref bytes, Marshal.SizeOf(StructType));

            // see if we need to flip bits based on endianness
            if (BitConverter.IsLittleEndian != (_Endian == Endian.Little))
            {
                // This reverses the whole buffer, not each field, so it only gives the right
                // result for a single primitive.
                FlipEndian(bytes);
            }
            return bytes;
        }



        #endregion

        #region Common Converters
        /// <summary>
        /// Converts a in byte standard 32bit timestamp to DateTime
        /// </summary>
        /// <param name="DateInt"></param>
        /// <returns></returns>
        public static DateTime IntToDateTime(uint DateInt)
        {
            // Seconds since 1970-01-01 with an unspecified DateTimeKind; e.g. 86400 gives
            // 1970-01-02.
            return (new DateTime(1970, 1, 1)).AddSeconds(DateInt);
        }

        /// <summary>
        /// Converts a DateTime to an int
        /// </summary>
        /// <param name="Date"></param>
        /// <returns></returns>
        public static uint DateTimeToInt(DateTime Date)
        {
            // Fractional seconds are dropped. A date before 1970, or after the uint range, makes
            // Convert throw.
            return Convert.ToUInt32((Math.Floor(Date.Subtract(new DateTime(1970, 1, 1)).TotalSeconds)));
        }


        /// <summary>
        /// Formats data into formatted hex into a string
        /// </summary>
        /// <param name="_Buffer"></param>
        /// <param name="_LineLength"></param>
        /// <returns></returns>
        public static string GetBytesString(byte[] _Buffer, int _LineLength)
        {
            // Handle nulls
            if (_Buffer == null)
                _Buffer = new byte[] { 0x00 };

            // Build
            int LineChars = _LineLength * 4;
            // Each byte takes four characters ("XX, "), so one line holds _LineLength bytes.
            string Data = string.Join(", ", _Buffer.Select(_S => _S.ToString("X2")));
            // Splits into lines using ceiling division; the last line may be shorter. _LineLength
            // must be above 0.
            return string.Join("\r\n", Enumerable.Range(0, (Data.Length + LineChars - 1) / LineChars).Select(_S => Data.Substring(_S * LineChars, Math.Min(LineChars, Data.Length - (_S * LineChars)))));
        }



        public static string GetFriendlyFieldName(string _FieldName)
        {
            // replaces underscores with spaces
            string Result = _FieldName.Replace("_", " ");

            // Format camel cased names
            // {1}{2}{3}
            // {1} is the first character
            // {2} is any lower case letters up to the next capital letter
            // {3} is the capital letter AND any other upper case letters        
            StringBuilder Builder = new StringBuilder(Result.Length * 2);
            // An empty name throws here because Result[0] does not exist.
            Builder.Append(Result[0]);
            // E.g. "ICPValue" becomes "ICP Value", since the space goes before the last capital of
            // a run that is followed by a lowercase letter.
            for (int i = 1; i < Result.Length; i++)
            {
                // See if we are starting a new word
                if (char.IsUpper(Result[i]) && Result[i - 1] != ' ' && !char.IsUpper(Result[i - 1]))
                    Builder.Append(' ');

                // Old code to handle acronyms like "ICP"
                if (i > 1
                && i < (Result.Length - 1)
                && char.IsUpper(Result[i])
                && char.IsUpper(Result[i - 1])
                && !char.IsUpper(Result[i + 1]))
                    Builder.Append(' ');

                // Special code to handle words Like "ITrust"
                Builder.Append(Result[i]);
            }
            Result = Builder.ToString();

            return Result;
        }

        #endregion

        #region Misc Data Helpers

        /// <summary>
        /// e.g. 1536 gives "1.5KB"; values above 1024 GB stay in GB.
        /// </summary>
        public static string GetLengthString(long _Length)
        {
            string[] Sizes = { "B", "KB", "MB", "GB" };
            double len = _Length;
            long order = 0;
            while (len >= 1024 && (order + 1) < Sizes.Length)
            {
                order++;
                len = len / 1024;
            }
            return string.Format("{0:0.#}{1}", len, Sizes[order]);
        }

        /// <summary>
        /// This method compares a file with the hash provided, returns true if same, false if not the same or an error is encountered
        /// </summary>
        /// <param name="_FilePath"></param>
        /// <param name="_Hash"></param>
        /// <returns></returns>
        public static bool VerifyMD5(string _FilePath, string _Hash)
        {
            // Any error, including a missing file, returns false.
            bool Result = true;
            try
            {
                //create new instance of md5
                string filehash = null;
                using (var md5 = System.Security.Cryptography.MD5.Create())
                using (var stream = System.IO.File.OpenRead(_FilePath))
                {
                    // Lowercase hex with no separators; the compare below is case-sensitive, so
                    // _Hash must be lowercase.
                    filehash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                }

                Result = (string.Compare(filehash, _Hash) == 0);
            }
            catch (Exception)
            {
                Result = false;
            }
            return Result;
        }
        #endregion

    }
}

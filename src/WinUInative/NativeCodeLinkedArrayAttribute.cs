using System;
using System.Linq;

namespace WinUInative
{
    /// <summary>
    /// This attribute is specifictly to link a short array that holds data 'chunked' out of a LinkedStringArrayConverter into a single array
    /// Where items that exist are set to 1 (single item arrays). and multiple items exist, the first element acts as a 'position' value
    /// </summary>
    public class NativeCodeLinkedArrayAttribute : System.Attribute
    {
        /// <summary>
        /// The Size of the individual 'string' record
        /// </summary>
        public int ChunkSize { get; set; }

        /// <summary>
        /// Where the Name of the 'linked' byte array property is living to learn and replace from
        /// </summary>
        public string LinkedPropertyName { get; set; }

        /// <summary>
        /// Optional range control for min array values
        /// </summary>
        public object MinValue { get; set; }
        /// <summary>
        /// Optional Range control for max array values
        /// </summary>
        public object MaxValue { get; set; }

        /// <summary>
        /// MinValue and MaxValue are typed as object; ShortArrayLinkedStringListConverter casts
        /// them to short[].
        /// </summary>
        public NativeCodeLinkedArrayAttribute(int ChunkSize, string LinkedPropertyName, object MinValue = null, object MaxValue = null)
        {
            this.ChunkSize = ChunkSize;
            this.LinkedPropertyName = LinkedPropertyName;
            this.MinValue = MinValue;
            this.MaxValue = MaxValue;
        }
    }
}

using System;

namespace WinUInative
{
    /// <summary>
    /// Define this attribute with a type of buffer used to send the data.
    /// </summary>
    public class NativeCodeTypeAttribute : System.Attribute
    {
        /// <summary>
        /// The buffer type used to send the data of the member this is attached to.
        /// </summary>
        public Type Type { get; set; }
        public NativeCodeTypeAttribute(Type Type)
        {
            this.Type = Type;
        }
    }
}

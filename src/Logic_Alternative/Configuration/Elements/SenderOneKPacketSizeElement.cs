/*
 * Holds a OneKPacketSize setting, and compares elements by the hash of their text form, e.g.
 * SenderOneKPacketSize : Disabled;.
 */
using Logic_Alternative.Options;

namespace Logic_Alternative.Configuration.Elements
{
    public class SenderOneKPacketSizeElement
    {
        public SenderOneKPacketSizeElement() { }

        /// <summary>
        /// The attribute does not assign Value, and with no initializer it starts as the enum's
        /// zero value.
        /// </summary>
        [System.ComponentModel.DefaultValue(OneKPacketSize.Disabled)]
        public OneKPacketSize Value { get; set; }

        public override string ToString()
        {
            return $"SenderOneKPacketSize : {Value};";
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return (obj is SenderOneKPacketSizeElement) && GetHashCode() == obj.GetHashCode();
        }
    }
}

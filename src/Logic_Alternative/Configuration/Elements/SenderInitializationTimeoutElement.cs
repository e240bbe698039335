/*
 * Holds one integer setting, 10000 unless changed. Elements compare equal by the hash of their
 * text form, such as SenderInitializationTimeout : 10000;.
 */
namespace Logic_Alternative.Configuration.Elements
{
    public class SenderInitializationTimeoutElement
    {
        public SenderInitializationTimeoutElement() { }

        /// <summary>
        /// DefaultValue only describes the default; the initializer is what sets 10000.
        /// </summary>
        [System.ComponentModel.DefaultValue(10000)]
        public int Value { get; set; } = 10000;

        public override string ToString()
        {
            return $"SenderInitializationTimeout : {Value};";
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return (obj is SenderInitializationTimeoutElement) && GetHashCode() == obj.GetHashCode();
        }
    }
}

using System;
using System.ComponentModel;

namespace WinUInative
{
    /// <summary>
    /// Defines what Permission the form will get on the property this is attached to
    /// </summary>
    public class NativeCodeCustomAttribute : System.Attribute
    {
        /// <summary>
        /// Property does not get edited, and should not be stored... for auto generating UI's
        /// </summary>
        public bool ReadWrite { get; private set; }

        /// <summary>
        /// This is a formatting exception for UI, it is better to use the descriptors per property or create a custom value editor for properties when appropriate.  Not all circumstances require a 'special' editor... but this is quick and easy
        /// </summary>
        public bool ReadOnly { get; private set; }

        /// <summary>
        /// While this property may be valid, it should not be displayed on the UI
        /// </summary>
        public bool Invisible { get; private set; }


        /// <summary>
        /// This tells the UI marshalling and editor that if it ALSO is a structure it should not expand the fields and display them
        /// </summary>
        public bool Or { get; private set; }

        /// <summary>
        /// All four flags are set only through this constructor.
        /// </summary>
        public NativeCodeCustomAttribute(bool ReadWrite, bool ReadOnly, bool Invisible, bool Or)
        {
            this.ReadWrite = ReadWrite;
            this.ReadOnly = ReadOnly;
            this.Invisible = Invisible;
            this.Or = Or;
        }

    }

}

/*
 * Gives calculators a protected bitwise AND helper, e.g. ApplyMask(0x1234, 0xFF) returns 0x34.
 */
using Logic_Alternative.Options;

namespace Logic_Alternative.Calculators
{
    public abstract class BaseFunctions
    {
        protected int ApplyMask(int input, int mask)
        {
            return input & mask;
        }
    }
}

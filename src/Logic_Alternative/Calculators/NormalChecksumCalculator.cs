/*
 * Produces a one-byte checksum from the low 8 bits of the sum of all input bytes. For example, 200
 * + 100 = 300 gives 44, and empty input gives 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace Logic_Alternative.Calculators
{
    public class NormalChecksumCalculator : ISummationChecksumCalculator
    {
        #region Fields
        private List<byte> _input;
        #endregion

        #region Methods
        public IEnumerable<byte> CalculateChecksum(IEnumerable<byte> input)
        {
            _input = input.ToList();
            return new[] { LeastSignificantByteOfSummation() };
        }

        private byte LeastSignificantByteOfSummation()
        {
            return (byte)_input.Sum(currentByte => currentByte);
        }
        #endregion
    }
}

/*
 * Checks a block by recomputing its CRC with the injected calculator and comparing the result with
 * ChecksumReference; they match only when both sequences have the same length and equal bytes in
 * the same order.
 */
using Logic_Alternative.Calculators;
using System.Collections.Generic;
using System.Linq;

namespace Logic_Alternative.Validators.Checksum
{
    public class CRCChecksumValidator : ICRCChecksumValidator, IValidateChecksum
    {
        private ICRCChecksumCalculator _calculator;

        public IEnumerable<byte> ChecksumReference { get; set; } = new byte[2];

        public CRCChecksumValidator(ICRCChecksumCalculator calculator)
        {
            _calculator = calculator;
        }

        public bool ValidateChecksum(IEnumerable<byte> input)
        {
            return _calculator.CalculateChecksum(input).SequenceEqual(ChecksumReference);
        }
    }
}

/*
 * Configures PacketBuilder for a CRC calculator: packets start with the options' SOH byte and use
 * a packet size of 128.
 */
using Logic_Alternative.Calculators;

namespace Logic_Alternative.Builders
{
    public class CRCPacketBuilder : PacketBuilder
    {
        public CRCPacketBuilder(ICRCChecksumCalculator calculator)
            : base(calculator)
        {
        }

        protected override void AttachHeader()
        {
            _currentPacket.Add(_options.SOH);
        }

        protected override void InitializePacketSize()
        {
            _packetSize = 128;
        }
    }
}

/*
 * Holds the XModem protocol settings, each starting from the matching value in the configuration
 * section when an instance is created. Four receiver settings clamp what is assigned in their
 * setters, and the rest are plain auto-properties that store any value. The CRC initialization
 * byte count and the total initialization byte count are tied together: setting either one lowers
 * the CRC count when it would exceed the total. Clone builds a new instance by assigning every
 * property through its setter, so the copy is held to the same limits.
 */
using Logic_Alternative.Configuration;

namespace Logic_Alternative.Options
{
    public class XModemProtocolOptions : IXModemProtocolOptions
    {
        /// <summary>
        /// The initial value goes from the configuration straight into the field, so the setter's
        /// limits apply only to later assignments.
        /// </summary>
        private int _receiverInitializationTimeout = XModemProtocolConfigurationSection.Settings.ReceiverInitializationTimeout.Value;
        public virtual int ReceiverInitializationTimeout
        {
            get
            {
                return this._receiverInitializationTimeout;
            }

            // Clamps to the range 1000 to 10000: 500 is stored as 1000, 15000 as 10000, and 4000
            // is kept as is.
            set
            {
                if (value < 1000)
                {
                    this._receiverInitializationTimeout = 1000; 
                }
                else if (value > 10000)
                {
                    this._receiverInitializationTimeout = 10000;
                }
                else
                {
                    this._receiverInitializationTimeout = value;
                }
            }
        }

        private int _receiverTimeoutDuringPacketReception = XModemProtocolConfigurationSection.Settings.ReceiverTimeoutDuringPacketReception.Value;
        public virtual int ReceiverTimeoutDuringPacketReception
        {
            get
            {
                return this._receiverTimeoutDuringPacketReception;
            }

            // Clamps to the range 5000 to 20000, so 3000 becomes 5000 and 25000 becomes 20000.
            set
            {
                if (value < 5000)
                {
                    this._receiverTimeoutDuringPacketReception = 5000;
                }
                else if (value > 20000)
                {
                    this._receiverTimeoutDuringPacketReception = 20000;
                }
                else
                {
                    this._receiverTimeoutDuringPacketReception = value;
                }
            }
        }

        private int _receiverMaxNumberOfInitializationBytesForCRC = XModemProtocolConfigurationSection.Settings.ReceiverMaxNumberOfInitializationBytesForCRC.Value;
        public virtual int ReceiverMaxNumberOfInitializationBytesForCRC
        {
            get
            {
                return this._receiverMaxNumberOfInitializationBytesForCRC;
            }

            // Clamps to the range 1 to 10 first, then caps the result at the total, so the CRC
            // count never exceeds it; with a total of 6, assigning 9 stores 6.
            set
            {
                if (value < 1)
                {
                    this._receiverMaxNumberOfInitializationBytesForCRC = 1;
                }
                else if (value > 10)
                {
                    this._receiverMaxNumberOfInitializationBytesForCRC = 10;
                }
                else
                {
                    this._receiverMaxNumberOfInitializationBytesForCRC = value;
                }

                // The total's getter only returns its field, so reading it here runs no setter and
                // cannot recurse.
                if (this.ReceiverMaxNumberOfInitializationBytesInTotal < this._receiverMaxNumberOfInitializationBytesForCRC)
                {
                    this._receiverMaxNumberOfInitializationBytesForCRC = this.ReceiverMaxNumberOfInitializationBytesInTotal;
                }
            }
        }

        private int _receiverMaxNumberOfInitializationBytesInTotal = XModemProtocolConfigurationSection.Settings.ReceiverMaxNumberOfInitializationBytesInTotal.Value;
        public virtual int ReceiverMaxNumberOfInitializationBytesInTotal
        {
            get
            {
                return this._receiverMaxNumberOfInitializationBytesInTotal;
            }

            // Only a lower bound of 5 applies; any larger total is accepted unchanged.
            set
            {
                if (value < 5)
                {
                    this._receiverMaxNumberOfInitializationBytesInTotal = 5;
                }
                else
                {
                    this._receiverMaxNumberOfInitializationBytesInTotal = value;
                }

                // A smaller total pulls the CRC count down through that property's setter: with a
                // total of 5 and a CRC count of 8, the CRC count is set to 5. That setter's own
                // check against the total then finds them equal and stops.
                if (this._receiverMaxNumberOfInitializationBytesInTotal < this.ReceiverMaxNumberOfInitializationBytesForCRC)
                {
                    this.ReceiverMaxNumberOfInitializationBytesForCRC = this._receiverMaxNumberOfInitializationBytesInTotal;
                }
            }
        }

        /// <summary>
        /// The object initializer runs after the new instance's field initializers, so each copied
        /// value replaces a configuration default. A value read from this instance that is still
        /// outside a clamped range comes out clamped in the copy.
        /// </summary>
        public IXModemProtocolOptions Clone()
        {
            // Each property goes through its setter in the listed order, so the limits apply
            // again. The total is copied before the CRC count, which is capped against it.
            return new XModemProtocolOptions
            {
                CANSentDuringAbort = this.CANSentDuringAbort,
                CancellationBytesRequired = this.CancellationBytesRequired,
                SOH = this.SOH,
                STX = this.STX,
                ACK = this.ACK,
                NAK = this.NAK,
                C = this.C,
                EOT = this.EOT,
                SUB = this.SUB,
                CAN = this.CAN,
                SenderInitializationTimeout = this.SenderInitializationTimeout,
                SenderOneKPacketSize = this.SenderOneKPacketSize,
                ReceiverInitializationTimeout = this.ReceiverInitializationTimeout,
                ReceiverTimeoutDuringPacketReception = this.ReceiverTimeoutDuringPacketReception,
                ReceiverMaxNumberOfInitializationBytesInTotal = this.ReceiverMaxNumberOfInitializationBytesInTotal,
                ReceiverMaxNumberOfInitializationBytesForCRC = this.ReceiverMaxNumberOfInitializationBytesForCRC,
                ReceiverConsecutiveNAKsRequiredForCancellation = this.ReceiverConsecutiveNAKsRequiredForCancellation,
            };
        }

        /// <summary>
        /// These properties have no setter logic, so any value, including a negative count, is
        /// stored and copied as it is.
        /// </summary>
        public virtual int CANSentDuringAbort { get; set; } = XModemProtocolConfigurationSection.Settings.CANSentDuringAbort.Value;

        public virtual int CancellationBytesRequired { get; set; } = XModemProtocolConfigurationSection.Settings.CancellationBytesRequired.Value;

        public virtual byte SOH { get; set; } = XModemProtocolConfigurationSection.Settings.SOH.Value;

        public virtual byte STX { get; set; } = XModemProtocolConfigurationSection.Settings.STX.Value;

        public virtual byte ACK { get; set; } = XModemProtocolConfigurationSection.Settings.ACK.Value;

        public virtual byte NAK { get; set; } = XModemProtocolConfigurationSection.Settings.NAK.Value;

        public virtual byte C { get; set; } = XModemProtocolConfigurationSection.Settings.C.Value;

        public virtual byte EOT { get; set; } = XModemProtocolConfigurationSection.Settings.EOT.Value;

        public virtual byte SUB { get; set; } = XModemProtocolConfigurationSection.Settings.SUB.Value;

        public virtual byte CAN { get; set; } = XModemProtocolConfigurationSection.Settings.CAN.Value;

        public virtual int SenderInitializationTimeout { get; set; } = XModemProtocolConfigurationSection.Settings.SenderInitializationTimeout.Value;

        public virtual OneKPacketSize SenderOneKPacketSize { get; set; } = XModemProtocolConfigurationSection.Settings.SenderOneKPacketSize.Value;

        public virtual int ReceiverConsecutiveNAKsRequiredForCancellation { get; set; } = XModemProtocolConfigurationSection.Settings.ReceiverConsecutiveNAKsRequiredForCancellation.Value;
    }
}

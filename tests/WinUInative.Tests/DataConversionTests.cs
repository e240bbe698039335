using System.Runtime.InteropServices;
using Xunit;

namespace WinUInative.Tests
{
    /// <summary>
    /// DataConversion's byte-order rules (the firmware update reads the program's header with
    /// BytesToStruct, big-endian).
    /// </summary>
    public class DataConversionTests
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Flagged
        {
            public bool Ready;
            public int Count;
        }

        [Fact]
        public void ByteOrders()
        {
            Assert.Equal(new byte[] { 0x34, 0x12 }, DataConversion.UShortToBytes(0x1234));
            Assert.Equal(new byte[] { 0x12, 0x34 }, DataConversion.UShortToBytes(0x1234, DataConversion.Endian.Big));

            // A bool before an int keeps the int in its place.
            Flagged _Flagged = DataConversion.BytesToStruct<Flagged>(new byte[] { 0, 0, 0, 1, 0, 0, 1, 2 }, DataConversion.Endian.Big);
            Assert.Equal(0x0102, _Flagged.Count);
            Assert.True(_Flagged.Ready);
        }
    }
}

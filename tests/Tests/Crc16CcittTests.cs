/*
 * Checks the CRC of the ASCII digits 1 to 9 from a zero initial value, expecting 0x31C3 returned
 * high byte first as 0x31, 0xC3.
 */
using System.Text;
using Xunit;
using Ymodem;

namespace Tests
{
    public class Crc16CcittTests
    {
        [Fact]
        public void CheckValueComesHighByteFirst()
        {
            Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);

            byte[] checksum = crc.ComputeChecksumBytes(Encoding.ASCII.GetBytes("123456789"));

            Assert.Equal(new byte[] { 0x31, 0xC3 }, checksum);
        }
    }
}

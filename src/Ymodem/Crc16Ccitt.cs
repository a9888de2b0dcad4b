/*
 * Computes the 16-bit CRC used on YMODEM blocks bit by bit from a chosen initial value, returning
 * it as two bytes.
 */
namespace Ymodem
{
    /// <summary>
    /// CRC 初始值
    /// </summary>
    public enum InitialCrcValue
    {
        Zeros = 0x0000
    }

    /// <summary>
    /// YMODEM 用的 CRC-16/CCITT：多项式 0x1021，不反转，结果不异或
    /// </summary>
    public class Crc16Ccitt
    {
        const ushort poly = 0x1021;
        private ushort initialValue;

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
        }

        /// <summary>
        /// 计算校验值，返回两个字节，高字节在前（YMODEM 发送顺序）
        /// </summary>
        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = this.initialValue;
            foreach (byte b in bytes)
            {
                // Each byte enters the high half of the register. For input {0x01} from zero,
                // seven shifts give 0x8000. The eighth shifts out the top bit and xors in the
                // polynomial, giving 0x1021, returned as bytes 0x10 and 0x21.
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    // The ushort cast drops the bit shifted out past bit 15. Empty input returns
                    // the initial value unchanged.
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ poly) : (ushort)(crc << 1);
                }
            }
            return new byte[] { (byte)(crc >> 8), (byte)(crc & 0xFF) };
        }
    }
}

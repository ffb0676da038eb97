namespace Dormelia.Utils
{
	public class CRC16
	{
		private static ushort[] crc16_table = new ushort[]
		{
			0,
			52225,
			55297,
			5120,
			61441,
			15360,
			10240,
			58369,
			40961,
			27648,
			30720,
			46081,
			20480,
			39937,
			34817,
			17408
		};

        /// <summary>
	    /// Calculate CRC16 using bytes after start
	    /// </summary>
	    /// <param name="data">byte array to calculate CRC16 over</param>
	    /// <param name="start">starting position in byte array</param>
        public static ushort ComputeCRC16(byte[] data, int start)
        {
            // Covers the rest of the array from start; a start past the end gives a negative count
            // and an empty loop, returning 0.
            return ComputeCRC16(data, start, data.Length - start);
        }

		public static ushort ComputeCRC16(byte[] data, int start, int count)
		{
			// The register starts at 0 and there is no final xor, so an empty range returns 0.
			ushort crc = 0;
			for (int i = start; i < start + count; i++)
			{
				// Each byte is processed as two 4-bit steps, low nibble first, through the
				// 16-entry table.
				int tableEntry = CRC16.crc16_table[crc & 15];
				// The mask drops bits shifted down so the register stays 12 bits before the xor.
				crc = (ushort)(crc >> 4 & 4095);
				crc = (ushort)(crc ^ tableEntry ^ CRC16.crc16_table[data[i] & 15]);
				tableEntry = CRC16.crc16_table[crc & 15];
				crc = (ushort)(crc >> 4 & 4095);
				crc = (ushort)(crc ^ tableEntry ^ CRC16.crc16_table[data[i] >> 4 & 15]);
			}
			return crc;
		}
	}
}

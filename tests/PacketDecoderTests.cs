/*
 * Tests a decoder that reads big-endian fields through a cursor over a window of a byte array,
 * forward from the window's start or backward from its end. The forward and reverse tests read
 * Packet's fields in opposite order. Others check static reads at an index, CRC16, and that failed
 * reads leave the cursor in place.
 */
using System;
using System.Text;
using Dormelia.Utils;
using Xunit;

namespace Tests
{
	public class PacketDecoderTests
	{
		// One byte before and after the window, which SetData(Packet, 1, Packet.Length - 2) leaves out.
		private static readonly byte[] Packet =
		[
			0xAA,
			0x01,
			0x02,
			0x12, 0x34,
			0xFF, 0xFE,
			0x01, 0x02,
			0x01, 0x02, 0x03,
			0x01, 0x02, 0x03, 0x04,
			0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08,
			0x3F, 0xF8, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
			(byte)'A', (byte)'B', 0x00, (byte)'C',
			0x09, 0x0A,
			.. Encoding.ASCII.GetBytes("12/13/2026 20:05:31"),
			0xCC
		];

		private static readonly DateTime Date = new DateTime(2026, 12, 13, 20, 5, 31);

		/// <summary>
		/// Offset 1 and length Packet.Length - 2 make the window 56 of the 58 bytes, leaving out
		/// 0xAA and 0xCC.
		/// </summary>
		private static PacketDecoder Window()
		{
			PacketDecoder decoder = new PacketDecoder();
			Assert.True(decoder.SetData(Packet, 1, Packet.Length - 2));
			return decoder;
		}

		[Fact]
		public void CRC16_CoversTheRange()
		{
			byte[] data = Encoding.ASCII.GetBytes("xx123456789");
			// 0xBB3D is expected for the nine ASCII digits; without a length the sum runs from
			// index 2 to the end.
			Assert.Equal(0xBB3D, CRC16.ComputeCRC16(data, 2, 9));
			Assert.Equal(0xBB3D, CRC16.ComputeCRC16(data, 2));
		}

		[Fact]
		public void Forward_WalksTheWindowFromItsStart()
		{
			PacketDecoder decoder = Window();
			Assert.Equal(1, decoder.Extract_U8());
			Assert.True(decoder.Extract_Bool());
			Assert.Equal(0x1234, decoder.Extract_U16());
			Assert.Equal(-2, decoder.Extract_S16());
			// Bytes 0x01, 0x02 give 130, that is 1 * 128 + 2: the first byte counts in steps of
			// 128.
			Assert.Equal(130, decoder.Extract_U15());
			Assert.Equal(0x010203u, decoder.Extract_U24());
			Assert.Equal(0x01020304u, decoder.Extract_U32());
			Assert.Equal(0x0102030405060708uL, decoder.Extract_U64());
			Assert.Equal(1.5, decoder.Extract_Double());
			// Bytes 'A', 'B', 0, 'C' give "AB": the text stops at the zero byte, yet all four
			// bytes are consumed, since 0x09, 0x0A come next.
			Assert.Equal("AB", decoder.Extract_String(4));
			Assert.Equal(new byte[] { 0x09, 0x0A }, decoder.Extract_U8Array(2));
			Assert.Equal(Date, decoder.Extract_DateTime(19));
			Assert.False(decoder.Extract_U8(out byte _));
		}

		[Fact]
		public void Reverse_WalksTheWindowFromItsEnd()
		{
			PacketDecoder decoder = Window();
			// Reverse moves the cursor to the window's end; fields then come last to first, each
			// still big-endian.
			decoder.DecodeDirection = PacketDecoder.Direction.Reverse;
			Assert.Equal(Date, decoder.Extract_DateTime(19));
			Assert.Equal(new byte[] { 0x09, 0x0A }, decoder.Extract_U8Array(2));
			Assert.Equal("AB", decoder.Extract_String(4));
			Assert.Equal(1.5, decoder.Extract_Double());
			Assert.Equal(0x0102030405060708uL, decoder.Extract_U64());
			Assert.Equal(0x01020304u, decoder.Extract_U32());
			Assert.Equal(0x010203u, decoder.Extract_U24());
			Assert.Equal(130, decoder.Extract_U15());
			Assert.Equal(-2, decoder.Extract_S16());
			Assert.Equal(0x1234, decoder.Extract_U16());
			Assert.True(decoder.Extract_Bool());
			Assert.Equal(1, decoder.Extract_U8());
			Assert.False(decoder.Extract_U8(out byte _));
		}

		[Fact]
		public void Static_ExtractsAtAnIndex()
		{
			Assert.Equal(0x02, PacketDecoder.ExtractU8(Packet, 2));
			Assert.Equal(0x1234, PacketDecoder.ExtractU16(Packet, 3));
			Assert.Equal(-2, PacketDecoder.ExtractS16(Packet, 5));
			Assert.Equal(130, PacketDecoder.ExtractU15(Packet, 7));
			// 0x82 * 128 is 0x4100, so the second byte 0x80 adds nothing: its top bit is dropped.
			Assert.Equal(0x4100, PacketDecoder.ExtractU15(new byte[] { 0x82, 0x80 }, 0));
			Assert.Equal(0x010203u, PacketDecoder.ExtractU24(Packet, 9));
			Assert.Equal(0x01020304u, PacketDecoder.ExtractU32(Packet, 12));
			Assert.Equal(0x0102030405060708uL, PacketDecoder.ExtractU64(Packet, 16));
			Assert.Equal(1.5, PacketDecoder.ExtractDouble(Packet, 24));
			Assert.Equal("AB", PacketDecoder.ExtractString(Packet, 32, 4));
			Assert.Equal(new byte[] { 0x09, 0x0A }, PacketDecoder.ExtractU8Array(Packet, 36, 2));
		}

		[Fact]
		public void ShortRead_FailsAndLeavesTheCursor()
		{
			PacketDecoder decoder = new PacketDecoder();
			decoder.SetData(new byte[] { 0x12, 0x34, 0x56 }, 0, 2);
			// The window holds two of the three bytes: the out form returns false, while the plain
			// form throws.
			Assert.False(decoder.Extract_U24(out uint _));
			Assert.Throws<IndexOutOfRangeException>(() => decoder.Extract_U32());
			// Neither failed read moved the cursor, so 0x1234 still comes first.
			Assert.Equal(0x1234, decoder.Extract_U16());
			decoder.DecodeDirection = PacketDecoder.Direction.Reverse;
			Assert.False(decoder.Extract_Double(out double _));
			// Reverse starts at the window's last byte, 0x34, not the array's 0x56.
			Assert.Equal(0x34, decoder.Extract_U8());
		}

		[Fact]
		public void SetData_RefusesNullAndAWindowPastTheEnd()
		{
			PacketDecoder decoder = new PacketDecoder();
			Assert.False(decoder.SetData(null));
			Assert.False(decoder.SetData(null, 0, 0));
			// Offset 1 plus length 4 runs past the 4-byte array's end; length 3 ends exactly on
			// it.
			Assert.False(decoder.SetData(new byte[4], 1, 4));
			Assert.True(decoder.SetData(new byte[4], 1, 3));
		}

		[Fact]
		public void Skip_OutOfTheWindowFails()
		{
			PacketDecoder decoder = Window();
			Assert.False(decoder.Skip(Packet.Length - 1));
			Assert.True(decoder.Skip(2));
			Assert.Equal(0x1234, decoder.Extract_U16());
			decoder.DecodeDirection = PacketDecoder.Direction.Reverse;
			Assert.False(decoder.Skip(Packet.Length - 1));
			Assert.True(decoder.Skip(19));
			// Reading backward, skipping the 19 date characters leaves 0x0A, the end of the byte
			// pair, next.
			Assert.Equal(0x0A, decoder.Extract_U8());
		}

		[Fact]
		public void DecodeDirection_MovesTheCursorToThatEnd()
		{
			PacketDecoder decoder = Window();
			decoder.Skip(3);
			decoder.DecodeDirection = PacketDecoder.Direction.Reverse;
			// A direction change resets the cursor to that end and drops the earlier skip: '1'
			// ends the date text, and switching back gives the first byte.
			Assert.Equal((byte)'1', decoder.Extract_U8());
			decoder.DecodeDirection = PacketDecoder.Direction.Forward;
			Assert.Equal(0x01, decoder.Extract_U8());
		}

		[Fact]
		public void ZeroLengths()
		{
			PacketDecoder decoder = Window();
			Assert.Equal("", decoder.Extract_String(0));
			Assert.Empty(decoder.Extract_U8Array(0));
			Assert.False(decoder.Extract_DateTime(0, out DateTime _));
			Assert.Equal(0x01, decoder.Extract_U8());
		}

		[Fact]
		public void DateTime_NotInThePatternFails()
		{
			PacketDecoder decoder = Window();
			// The window's first 19 bytes are binary fields, not date text, so parsing fails and
			// nothing is consumed.
			Assert.False(decoder.Extract_DateTime(19, out DateTime _));
			Assert.Equal(0x01, decoder.Extract_U8());
		}
	}
}

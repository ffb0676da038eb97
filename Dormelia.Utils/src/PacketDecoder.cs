/*
 * Reads big-endian numbers, ASCII strings, byte runs and timestamps from a window of a byte array,
 * using a cursor that moves forward from the window start or backward from its end. SetData fixes
 * the window and resets the cursor to forward reading at its start. Each Extract_ method with an
 * out parameter asks CanExtract whether the value fits and where its first byte is, decodes it
 * with the matching static helper, then advances with Skip. The overload without the out parameter
 * throws IndexOutOfRangeException instead of returning false. In reverse mode values come out
 * last-first, but each value's own bytes are still read big-endian from its lowest address.
 */
using System;
namespace Dormelia.Utils
{
	public class PacketDecoder
	{
		public enum Direction
		{
			Forward,
			Reverse
		}
		/// <summary>
		/// With the empty default and Start, End and offset all zero, any read of one or more bytes
		/// before SetData fails the bounds check.
		/// </summary>
		private byte[] data = new byte[0];
		private int offset = 0;
		private PacketDecoder.Direction DecodeDir = PacketDecoder.Direction.Forward;
		private int Start = 0;
		private int End = 0;
		/// <summary>
		/// Setting the direction, even to its current value, moves the cursor to Start (forward) or
		/// End (reverse), so the read position is lost.
		/// </summary>
		public PacketDecoder.Direction DecodeDirection
		{
		    get
		    {
		        return this.DecodeDir;
		    }
		    set
		    {
		        this.DecodeDir = value;
                if (this.DecodeDir == PacketDecoder.Direction.Forward)
                {
                    this.offset = this.Start;
                }
                else
                {
                    this.offset = this.End;
                }
		    }
		}
		public bool SetData(byte[] Data)
		{
			if (Data == null)
			{
				return false;
			}
			return this.SetData(Data, 0, Data.Length);
		}
		/// <summary>
		/// The window is [Offset, Offset + Count); e.g. a 10-byte array with Offset 4 and Count 7
		/// gives 10 - 4 - 7 = -1 and is rejected. The array is held by reference, so later changes
		/// to it show up in reads.
		/// </summary>
		public bool SetData(byte[] Data, int Offset, int Count)
		{
			if (Data == null || Data.Length - Offset - Count < 0)
			{
				return false;
			}
			this.data = Data;
			this.Start = Offset;
			this.End = Offset + Count;
			this.DecodeDir = PacketDecoder.Direction.Forward;
			this.offset = this.Start;
			return true;
		}
		/// <summary>
		/// Moves the cursor by count in the current direction, or leaves it untouched and returns
		/// false if the result would fall outside [Start, End].
		/// </summary>
		public bool Skip(int count)
		{
			int newOffset = this.offset;
			if (this.DecodeDir == PacketDecoder.Direction.Forward)
			{
				newOffset += count;
			}
			else
			{
				newOffset -= count;
			}
			if (newOffset < this.Start || newOffset > this.End)
			{
				return false;
			}
			this.offset = newOffset;
			return true;
		}
		public bool Extract_Bool(out bool value)
		{
			value = false;
			byte b;
			if (!this.Extract_U8(out b))
			{
				return false;
			}
			value = (b != 0);
			return true;
		}
		/// <summary>
		/// Throws IndexOutOfRangeException through Extract_U8 when no byte is left.
		/// </summary>
		public bool Extract_Bool()
		{
			return this.Extract_U8() != 0;
		}
		public bool Extract_U8(out byte value)
		{
			value = 0;
			int offset;
			if (!this.CanExtract(1, out offset))
			{
				return false;
			}
			value = PacketDecoder.ExtractU8(this.data, offset);
			// Skip repeats the check CanExtract just passed, so it succeeds here.
			this.Skip(1);
			return true;
		}
		public byte Extract_U8()
		{
			byte result;
			if (this.Extract_U8(out result))
			{
				return result;
			}
			throw new IndexOutOfRangeException("PacketDecoder index out of range");
		}
		public bool Extract_U16(out ushort value)
		{
			value = 0;
			int offset;
			if (!this.CanExtract(2, out offset))
			{
				return false;
			}
			value = PacketDecoder.ExtractU16(this.data, offset);
			this.Skip(2);
			return true;
		}
		public ushort Extract_U16()
		{
			ushort result;
			if (this.Extract_U16(out result))
			{
				return result;
			}
			throw new IndexOutOfRangeException("PacketDecoder index out of range");
		}
		public bool Extract_S16(out short value)
		{
			value = 0;
			int offset;
			if (!this.CanExtract(2, out offset))
			{
				return false;
			}
			value = PacketDecoder.ExtractS16(this.data, offset);
			this.Skip(2);
			return true;
		}
		public short Extract_S16()
		{
			short result;
			if (this.Extract_S16(out result))
			{
				return result;
			}
			throw new IndexOutOfRangeException("PacketDecoder index out of range");
		}
		/// <summary>
		/// The value uses two bytes of input but holds only 15 bits; see ExtractU15.
		/// </summary>
		public bool Extract_U15(out ushort value)
		{
			value = 0;
			int offset;
			if (!this.CanExtract(2, out offset))
			{
				return false;
			}
			value = PacketDecoder.ExtractU15(this.data, offset);
			this.Skip(2);
			return true;
		}
		public ushort Extract_U15()
		{
			ushort result;
			if (this.Extract_U15(out result))
			{
				return result;
			}
			throw new IndexOutOfRangeException("PacketDecoder index out of range");
		}
		public bool Extract_U32(out uint value)
		{
			value = 0u;
			int offset;
			if (!this.CanExtract(4, out offset))
			{
				return false;
			}
			value = PacketDecoder.ExtractU32(this.data, offset);
			this.Skip(4);
			return true;
		}
		public uint Extract_U32()
		{
			uint result;
			if (this.Extract_U32(out result))
			{
				return result;
			}
			throw new IndexOutOfRangeException("PacketDecoder index out of range");
		}
		public bool Extract_U64(out ulong value)
		{
			value = 0uL;
			int offset;
			if (!this.CanExtract(8, out offset))
			{
				return false;
			}
			value = PacketDecoder.ExtractU64(this.data, offset);
			this.Skip(8);
			return true;
		}
		public ulong Extract_U64()
		{
			ulong result;
			if (this.Extract_U64(out result))
			{
				return result;
			}
			throw new IndexOutOfRangeException("PacketDecoder index out of range");
		}
		public bool Extract_U24(out uint value)
		{
			value = 0u;
			int offset;
			if (!this.CanExtract(3, out offset))
			{
				return false;
			}
			value = PacketDecoder.ExtractU24(this.data, offset);
			this.Skip(3);
			return true;
		}
		public uint Extract_U24()
		{
			uint result;
			if (this.Extract_U24(out result))
			{
				return result;
			}
			throw new IndexOutOfRangeException("PacketDecoder index out of range");
		}
		public bool Extract_Double(out double value)
		{
			value = 0.0;
			int offset;
			if (!this.CanExtract(8, out offset))
			{
				return false;
			}
			value = PacketDecoder.ExtractDouble(this.data, offset);
			this.Skip(8);
			return true;
		}
		public double Extract_Double()
		{
			double result;
			if (this.Extract_Double(out result))
			{
				return result;
			}
			throw new IndexOutOfRangeException("PacketDecoder index out of range");
		}
		public bool Extract_String(int StrLength, out string value)
		{
			value = "";
			// A zero length succeeds with an empty string and no bounds check, even on an
			// exhausted window.
			if (StrLength == 0)
			{
				return true;
			}
			int offset;
			if (!this.CanExtract(StrLength, out offset))
			{
				return false;
			}
			value = PacketDecoder.ExtractString(this.data, offset, StrLength);
			this.Skip(StrLength);
			return true;
		}
		public string Extract_String(int StrLength)
		{
			string result;
			if (this.Extract_String(StrLength, out result))
			{
				return result;
			}
			throw new IndexOutOfRangeException("PacketDecoder index out of range");
		}
		public bool Extract_U8Array(int Count, out byte[] value)
		{
			// Both paths return a non-null array, so callers never see null even on failure.
			if (Count == 0)
			{
				value = new byte[0];
				return true;
			}
			int offset;
			if (!this.CanExtract(Count, out offset))
			{
				value = new byte[0];
				return false;
			}
			value = PacketDecoder.ExtractU8Array(this.data, offset, Count);
			this.Skip(Count);
			return true;
		}
		public byte[] Extract_U8Array(int Count)
		{
			byte[] result;
			if (this.Extract_U8Array(Count, out result))
			{
				return result;
			}
			throw new IndexOutOfRangeException("PacketDecoder index out of range");
		}
		public bool Extract_DateTime(int Length, out DateTime value)
		{
			// On any failure the out value is the current UTC time, not a default.
			value = DateTime.UtcNow;
			// Unlike strings and arrays, a zero length counts as a failure.
			if (Length == 0)
			{
				return false;
			}
			int offset;
			if (!this.CanExtract(Length, out offset))
			{
				return false;
			}
			try
			{
				value = PacketDecoder.ExtractDateTime(this.data, offset, Length);
			}
			catch (FormatException)
			{
				// The cursor is not moved when parsing fails, so the same bytes can be read again
				// as something else.
				return false;
			}
			this.Skip(Length);
			return true;
		}
		public DateTime Extract_DateTime(int Length)
		{
			DateTime result;
			if (this.Extract_DateTime(Length, out result))
			{
				return result;
			}
			// Parse failures are also reported as IndexOutOfRangeException here.
			throw new IndexOutOfRangeException("PacketDecoder index out of range");
		}
		/// <summary>
		/// Forward reads start at the cursor; reverse reads end at it. For example, forward with
		/// offset 5 and size 2 reads bytes 5 and 6 and ends at 7; reverse with offset 10 and size 4
		/// reads bytes 6 to 9 and ends at 6. The read is allowed only if the end position stays
		/// within [Start, End].
		/// </summary>
		private bool CanExtract(int size, out int readOffset)
		{
			int newOffset = this.offset;
			if (this.DecodeDir == PacketDecoder.Direction.Forward)
			{
				newOffset += size;
				readOffset = this.offset;
			}
			else
			{
				newOffset -= size;
				readOffset = newOffset;
			}
			return newOffset >= this.Start && newOffset <= this.End;
		}
		public static byte ExtractU8(byte[] Data, int index)
		{
			return Data[index];
		}
		public static ushort ExtractU16(byte[] Data, int index)
		{
			// Most significant byte first: 0x12,0x34 gives 0x1234.
			return (ushort)((Data[index] << 8) | Data[index + 1]);
		}
		public static short ExtractS16(byte[] Data, int index)
		{
			// The cast to short keeps the sign bit, so 0xFF,0xFE gives -2.
			return (short)((Data[index] << 8) | Data[index + 1]);
		}
		public static ushort ExtractU15(byte[] Data, int index)
		{
			// The first byte gives bits 14-7 and the low 7 bits of the second byte give bits 6-0:
			// 0x01,0x02 gives 0x82 (130), not 0x102.
			return (ushort)((Data[index] << 7) | (Data[index + 1] & 0x7F));
		}
		public static uint ExtractU32(byte[] Data, int index)
		{
			return ((uint)Data[index] << 24) | ((uint)Data[index + 1] << 16) | ((uint)Data[index + 2] << 8) | (uint)Data[index + 3];
		}
		public static ulong ExtractU64(byte[] Data, int index)
		{
			return ((ulong)Data[index] << 56) | ((ulong)Data[index + 1] << 48) | ((ulong)Data[index + 2] << 40) | ((ulong)Data[index + 3] << 32) | ((ulong)Data[index + 4] << 24) | ((ulong)Data[index + 5] << 16) | ((ulong)Data[index + 6] << 8) | (ulong)Data[index + 7];
		}
		public static double ExtractDouble(byte[] Data, int index)
		{
			byte[] bytes = PacketDecoder.ExtractU8Array(Data, index, 8);
			if (BitConverter.IsLittleEndian)
			{
				bytes = PacketEncoder.ReverseBytes(bytes);
			}
			return BitConverter.ToDouble(bytes, 0);
		}
		public static uint ExtractU24(byte[] Data, int index)
		{
			// Three bytes, most significant first, so the result is at most 0xFFFFFF.
			return (uint)((Data[index] << 16) | (Data[index + 1] << 8) | Data[index + 2]);
		}
		public static string ExtractString(byte[] Data, int index, int length)
		{
			// ASCIIEncoding turns any byte above 0x7F into '?'.
			string text = new System.Text.ASCIIEncoding().GetString(Data, index, length);
			// The text stops at the first NUL; "AB\0C" comes back as "AB".
			int nul = text.IndexOf('\0');
			if (nul >= 0)
			{
				text = text.Substring(0, nul);
			}
			return text;
		}
		/// <summary>
		/// The result is a new array, so changing it does not change the packet buffer.
		/// </summary>
		public static byte[] ExtractU8Array(byte[] Data, int index, int length)
		{
			byte[] array = new byte[length];
			Array.Copy(Data, index, array, 0, length);
			return array;
		}
		protected static DateTime ExtractDateTime(byte[] Data, int index, int length)
		{
			// Length is the field size in bytes. Trailing NUL padding is cut off by ExtractString
			// before parsing; the pattern itself is 19 characters long.
			string text = PacketDecoder.ExtractString(Data, index, length);
			// The text must match the pattern exactly, or ParseExact throws a FormatException,
			// which Extract_DateTime turns into a failed read.
			return DateTime.ParseExact(text, "MM/dd/yyyy HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None);
		}
	}
}

/*
 * Decodes a sample packet field by field, prints a CRC16 over all of it, then writes a baud rate
 * to a temporary INI file and reads it back.
 */
using System;
using System.IO;
using Dormelia.Utils;
using IniFileUtils;

namespace Example
{
	public class Program
	{
		public static void Main()
		{
			// A packet: a U8, a U16 and a 4-character string, all big-endian.
			byte[] packet = new byte[] { 0x07, 0x12, 0x34, 0x50, 0x4F, 0x52, 0x54 };
			PacketDecoder decoder = new PacketDecoder();
			decoder.SetData(packet);
			// Each read advances the decoder's cursor past the bytes it took, so the three reads
			// must stay in this order.
			Console.WriteLine("U8: " + decoder.Extract_U8());
			Console.WriteLine("U16: 0x" + decoder.Extract_U16().ToString("X4"));
			Console.WriteLine("String: " + decoder.Extract_String(4));
			Console.WriteLine("CRC16: 0x" + CRC16.ComputeCRC16(packet, 0).ToString("X4"));

			IniFile ini = new IniFile(Path.Combine(Path.GetTempPath(), "example.ini"));
			ini.IniWriteValue("Port", "Baud", 9600);
			Console.WriteLine("Baud read back from " + ini.path + ": " + ini.IniReadInt("Port", "Baud", 0));
		}
	}
}

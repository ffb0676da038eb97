/*
 * Tests an INI wrapper that writes values and reads them back typed, giving the caller's default
 * when a key or section is absent or its text does not parse. Each test uses its own temporary
 * file, which Dispose deletes. Other tests check rewrites, section views and a hand-written file.
 */
using System;
using System.IO;
using IniFileUtils;
using Xunit;

namespace Tests
{
	public class IniFileTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets a fresh GUID-named file
		/// and no test sees another's values.
		/// </summary>
		private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");

		public void Dispose()
		{
			// File.Delete does nothing when a test never created the file.
			File.Delete(this.path);
		}

		[Fact]
		public void WrittenValues_ReadBackTyped()
		{
			IniFile ini = new IniFile(this.path);
			ini.IniWriteValue("Port", "Rate", 2.5);
			ini.IniWriteValue("Port", "Baud", 9600);
			ini.IniWriteValue("Port", "Open", true);
			ini.IniWriteValue("Port", "Name", "COM3");
			ini.IniWriteValue("Port", "Mask", "FF");
			Assert.Equal(2.5, ini.IniReadDouble("Port", "Rate", 0));
			Assert.Equal(9600, ini.IniReadInt("Port", "Baud", 0));
			Assert.True(ini.IniReadBool("Port", "Open", false));
			Assert.Equal("COM3", ini.IniReadString("Port", "Name", ""));
			// Text "FF", with no prefix, reads as hex 255.
			Assert.Equal(255u, ini.IniReadUIntHex("Port", "Mask", 0));
		}

		[Fact]
		public void Section_WritesAndReadsItsOwnSection()
		{
			IniSection section = new IniFile(this.path).GetSection("Port");
			section.IniWriteValue("Baud", 9600);
			// A second instance writes the same key under another section; the section view must
			// still read only Port's value.
			new IniFile(this.path).IniWriteValue("Other", "Baud", 1200);
			Assert.Equal(9600, section.IniReadInt("Baud", 0));
			Assert.Equal(9600, section.GetIniFile().IniReadInt("Port", "Baud", 0));
		}

		[Fact]
		public void Missing_GivesTheDefault()
		{
			IniFile ini = new IniFile(this.path);
			Assert.Equal(7, ini.IniReadInt("Port", "Baud", 7));
			ini.IniWriteValue("Port", "Name", "COM3");
			// Only Port exists in the file, so the Other section gives the default.
			Assert.Equal(1.5, ini.IniReadDouble("Other", "Name", 1.5));
			Assert.True(ini.IniReadBool("Port", "Open", true));
			Assert.Equal("none", ini.IniReadString("Port", "Parity", "none"));
			Assert.Equal(16u, ini.IniReadUIntHex("Port", "Mask", 16));
		}

		[Fact]
		public void Unparsable_GivesTheDefault()
		{
			IniFile ini = new IniFile(this.path);
			ini.IniWriteValue("Port", "Name", "COM3");
			// "COM3" is not a number, bool or hex text, so every typed read gives its default.
			Assert.Equal(7, ini.IniReadInt("Port", "Name", 7));
			Assert.Equal(1.5, ini.IniReadDouble("Port", "Name", 1.5));
			Assert.True(ini.IniReadBool("Port", "Name", true));
			Assert.Equal(16u, ini.IniReadUIntHex("Port", "Name", 16));
		}

		[Fact]
		public void Rewrite_KeepsTheOtherKeysAndSections()
		{
			IniFile ini = new IniFile(this.path);
			ini.IniWriteValue("Port", "Baud", 1200);
			ini.IniWriteValue("Port", "Name", "COM3");
			ini.IniWriteValue("Other", "Baud", 300);
			ini.IniWriteValue("Port", "Baud", 9600);
			Assert.Equal(9600, ini.IniReadInt("Port", "Baud", 0));
			Assert.Equal("COM3", ini.IniReadString("Port", "Name", ""));
			Assert.Equal(300, ini.IniReadInt("Other", "Baud", 0));
		}

		[Fact]
		public void FileWrittenByHand_IsRead()
		{
			// Spaces around '=' and bare newline line endings must still parse.
			File.WriteAllText(this.path, "[Port]\nBaud = 9600\n");
			Assert.Equal(9600, new IniFile(this.path).IniReadInt("Port", "Baud", 0));
		}
	}
}

/*
 * Reads and writes typed values in an INI file through the Windows kernel32 profile-string
 * functions. IniFile passes its path on every call. Each typed read turns its default into text,
 * fetches the string, then parses it, and returns the default if parsing fails. IniSection fixes
 * one section name over its own IniFile, so callers pass only keys.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace IniFileUtils
{
	public class IniFile
	{
		/// <summary>
		/// Every call reads this field, so assigning a new path redirects this object's later reads
		/// and writes. Sections already made by GetSection keep the old path.
		/// </summary>
		public string path;

		[DllImport("kernel32")]
		static extern long WritePrivateProfileString(string section, string key,
			string val, string filePath);
		
		[DllImport("kernel32")]
		static extern int GetPrivateProfileString(string section, string key,
			string def, StringBuilder retVal,
			int size, string filePath);

		/// <summary>
		/// INIFile Constructor.
		/// </summary>
		/// <PARAM name="INIPath"></PARAM>
		public IniFile(string INIPath)
		{
			path = INIPath;
		}
		/// <summary>
		/// Write Data to the INI File
		/// </summary>
		/// <PARAM name="Section"></PARAM>
		/// Section name
		/// <PARAM name="Key"></PARAM>
		/// Key Name
		/// Value Name
		public void IniWriteValue(string Section,string Key,double Value)
		{
			WritePrivateProfileString(Section,Key,Value.ToString(),this.path);
		}

		public void IniWriteValue(string Section, string Key, int Value)
		{
			WritePrivateProfileString(Section, Key, Value.ToString(), this.path);
		}

		public void IniWriteValue(string Section, string Key, bool Value)
		{
			// Stores "True" or "False", which the Boolean.TryParse in IniReadBool reads back.
			WritePrivateProfileString(Section, Key, Value.ToString(), this.path);
		}

		public void IniWriteValue(string Section, string Key, string Value)
		{
			WritePrivateProfileString(Section, Key, Value, this.path);
		}



		public uint IniReadUIntHex(string Section, string Key, uint Default)
		{
			try
			{
				// The default goes in as hex text, so 255 becomes "FF" and a missing key parses
				// back to 255. Bad or too-large hex throws, and the catch returns Default.
				return Convert.ToUInt32(IniReadString(Section, Key, Default.ToString("X")), 16);
			}catch(Exception)
			{
				return Default;
			}
		}

		public double IniReadDouble(string Section, string Key,double Default)
		{
			double result;
			// ToString and TryParse both follow the current culture. A value written under one
			// decimal separator may fail to parse under another, and then Default is returned.
			if(double.TryParse(IniReadString(Section, Key,Default.ToString()),out result))
				return result;
			else
				return Default;
		}

		public int IniReadInt(string Section, string Key, int Default)
		{
			int result;
			if(int.TryParse(IniReadString(Section, Key,Default.ToString()),out result))
				return result;
			else
				return Default;
		}

		public bool IniReadBool(string Section, string Key, bool Default)
		{
			bool result;
			if (Boolean.TryParse(IniReadString(Section, Key, Default.ToString()), out result))
				return result;
			else
				return Default;
		}

		public string IniReadString(string Section, string Key, string Default)
		{
			// Stored values longer than this 255-character buffer come back cut short.
			StringBuilder temp = new StringBuilder(255);
			GetPrivateProfileString(Section, Key, Default, temp, 255, this.path);
			return temp.ToString();
		}

		public IniSection GetSection(string Section)
		{
			return new IniSection(this.path, Section);
		}

	}

	public class IniSection
	{
		public string section
		{
			get { return this.Section; }
		}

		/// <summary>
		/// Starts with an empty path, which the constructor replaces straight away.
		/// </summary>
		IniFile ini = new IniFile("");
		string Section = "";

		public IniSection(string path, string section)
		{
			ini.path = path;
			Section = section;
		}

		public void IniWriteValue(string Key, double Value)
		{
			ini.IniWriteValue(Section, Key, Value);
		}

		public void IniWriteValue(string Key, int Value)
		{
			ini.IniWriteValue(Section, Key, Value);
		}

		public void IniWriteValue(string Key, bool Value)
		{
			ini.IniWriteValue(Section, Key, Value);
		}

		public void IniWriteValue(string Key, string Value)
		{
			ini.IniWriteValue(Section, Key, Value);
		}

		public double IniReadDouble(string Key, double Default)
		{
			return ini.IniReadDouble(Section, Key, Default);
		}

		public int IniReadInt(string Key, int Default)
		{
			return ini.IniReadInt(Section, Key, Default);
		}

		public bool IniReadBool(string Key, bool Default)
		{
			return ini.IniReadBool(Section, Key, Default);
		}

		public string IniReadString(string Key, string Default)
		{
			return ini.IniReadString(Section, Key, Default);
		}

		public IniFile GetIniFile()
		{
			// Returns a new IniFile on the same path, not the inner one, so changing its path
			// leaves this section unaffected.
			return new IniFile(this.ini.path);
		}


	}

}

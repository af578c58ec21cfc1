/*
 * Finds the Pdf995 install and data folders and reads and writes its INI settings through Win32
 * calls. GetPdf995Path reads the install root from the HKLM Software\Pdf995 "Path" value.
 * RunUserModeConversion and GetDataFolderRoot build machine-wide INI paths from that root. The
 * user-mode methods build paths on the current user's application-data folder from
 * SHGetFolderPath. GetDataFolderRoot caches its answer in szDataFolder, so later calls on the same
 * instance return it whatever root they pass.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Image2Pdf995
{
	internal class Pdf995Routines
	{
		/// <summary>
		/// Cache for GetDataFolderRoot; an empty string means it has not been computed yet.
		/// </summary>
		string szDataFolder;

		/// <summary>
		/// OR'd into a folder id so SHGetFolderPath creates the folder if it does not exist.
		/// </summary>
		private const int CSIDL_FLAG_CREATE = 0x8000;

		public Pdf995Routines()
		{
				szDataFolder = "";
		}

	[DllImport("shfolder.dll", CharSet = CharSet.Auto)]
	internal static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, [Out] StringBuilder lpszPath);

	[DllImport("kernel32")]
	private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

	[DllImport("kernel32")]
	private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

	/// <summary>
	/// User mode needs two settings. The machine INI "User Mode" must not be "0", and a missing
	/// value counts as "0". The per-user INI value must not be "0", and a missing value counts as
	/// "1". For example, machine "1" with no per-user key returns true.
	/// </summary>
	public bool RunUserModeConversion()
		{
			string szRoot = "";
			string iniFile;
			GetPdf995Path(out szRoot);
			iniFile = szRoot + @"pdf995\res\pdf995.ini";
			StringBuilder temp2 = new StringBuilder(2056);
			GetPrivateProfileString("Parameters", "User Mode", "0", temp2, 2056, iniFile);
			String tempstring = temp2.ToString();
			if (tempstring == "0")	
			{
				return false;
			}
			else
			{
				StringBuilder temp = new StringBuilder(2056);
				GetPrivateProfileString("Parameters", "User Mode", "1", temp, 2056, GetUserModeIniFile());
				tempstring = temp.ToString();
				if (tempstring == "0")
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}
		/// <summary>
		/// szRoot stays "c:" when the key cannot be opened or is absent; otherwise it is the "Path"
		/// value as stored.
		/// </summary>
		public void GetPdf995Path (out string szRoot)
		{
			szRoot = "c:";
			Microsoft.Win32.RegistryKey LocalmachineKey;
			Microsoft.Win32.RegistryKey Pdf995Key;

			// Open the registry key for localmachine

			LocalmachineKey = Registry.LocalMachine;
			try
			{
				Pdf995Key = LocalmachineKey.OpenSubKey( "Software\\Pdf995", false ) ;
			}
			catch
			{
				Console.WriteLine("Unable to open the RUN subkey!" );
				LocalmachineKey.Close();
				return;
			}
			if (Pdf995Key == null)
			{
				Console.WriteLine("Unable to open the RUN subkey!" );
				LocalmachineKey.Close();
				return;
			}
			String KeyPath = "Path" ;
			Object Value = Pdf995Key.GetValue( KeyPath );
			szRoot = Value.ToString();
			LocalmachineKey.Close();
		}

		/// <summary>
		/// The result comes from the cache first, then the INI "Data Folder" entry, then the common
		/// application-data folder. A backslash is appended to it.
		/// </summary>
		public string GetDataFolderRoot (string szRoot)
		{
			if (szDataFolder != "")
			{
				return szDataFolder;
			}
			StringBuilder temp = new StringBuilder(2056);
			GetPrivateProfileString("Parameters", "Data Folder", "", temp, 2056, szRoot + @"pdf995\res\pdf995.ini");
			szDataFolder = temp.ToString();
			if (szDataFolder == "")
			{
				StringBuilder str = new StringBuilder(260);
				SHGetFolderPath(IntPtr.Zero,(int)Environment.SpecialFolder.CommonApplicationData | CSIDL_FLAG_CREATE,IntPtr.Zero,0,str);
				szDataFolder =  str.ToString();
			}
			szDataFolder.ToLower();
			szRoot.ToLower();
			// A pdf995 subfolder is created under the data folder whenever the data folder string
			// differs from the root string.
			if (szRoot != szDataFolder)
			{
				Directory.CreateDirectory(szDataFolder + @"\pdf995");
			} 
			return szDataFolder+@"\";
		}

		/// <summary>
		/// Builds the per-user INI path under the roaming application-data folder, without the
		/// create flag.
		/// </summary>
		public string GetUserModeIniFile()
		{

				string folder="";
				StringBuilder str = new StringBuilder(260);
				SHGetFolderPath(IntPtr.Zero,(int)Environment.SpecialFolder.ApplicationData,IntPtr.Zero,0,str);
				folder =  str.ToString();
				folder = folder + @"\pdf995\res\pdf995.ini";
				return folder;
		}

		/// <summary>
		/// The trailing backslash lets callers append "pdf995\flag" directly.
		/// </summary>
		public string GetUserModeRoot()
		{
			
			string folder="";
			StringBuilder str = new StringBuilder(260);
				SHGetFolderPath(IntPtr.Zero,(int)Environment.SpecialFolder.ApplicationData,IntPtr.Zero,0,str);
				folder =  str.ToString();
				folder = folder + @"\";
				return folder;

		}

		public string GetPathToSelf()
		{
			return Application.ExecutablePath;
		}


		/// <summary>
		/// Public pass-through to the private kernel32 import; the result is the number of
		/// characters copied into retVal.
		/// </summary>
		public int getPrivateProfileString(string section, string key, string def,
			StringBuilder retVal, int size, string filePath)
		{
			return GetPrivateProfileString(section,key,def,retVal,size,filePath);
		}

		public long writePrivateProfileString(string section, string key, string val, 
			string filePath)
		{
			return WritePrivateProfileString(section,key,val,filePath);
		}
	}
}

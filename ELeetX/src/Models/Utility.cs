/*
 * Reads and toggles launch at login for the current user through a value under the HKCU Run key,
 * whose data is this executable's path plus a /s switch.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace IxdaBex.Models
{
	class Utility
	{
		private static string _value = Process.GetCurrentProcess().MainModule.FileName + " /s";
		private static string _key = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run";
		private static string _keyRun = @"Software\Microsoft\Windows\CurrentVersion\Run";
		private static string _valueName = "EVGAELeetX1";

		public static bool IsStartWithOS
		{
			get
			{
				// A missing value yields the empty default, so it reads as off, as does an entry
				// pointing at another path.
				string result = (string)Registry.GetValue(_key, _valueName, "");
				return (result == _value);
			}
			set
			{
				if (value)
				{
					Registry.SetValue(_key, _valueName, _value);
				}
				else
				{
					using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(_keyRun, true))
					{
						// A missing key or value is skipped rather than raising.
						rk?.DeleteValue(_valueName, false);
					}
				}
			}
		}

	}
}

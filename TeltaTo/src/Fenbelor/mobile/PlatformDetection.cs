/*
 * Tells whether the program runs on a Pocket PC. It first checks for Windows CE, then asks
 * coredll's SystemParametersInfo for the platform type string and compares it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Fenbelor.mobile
{
	internal class PlatformDetection
	{
		private const uint SPI_GETPLATFORMTYPE = 257;

		[DllImport("coredll.dll")]
		private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, StringBuilder pvParam, uint fWinIni);

		/// <summary>
		/// True only on Windows CE's Pocket PC.
		/// </summary>
		public static bool IsPocketPC()
		{
			if (Environment.OSVersion.Platform != PlatformID.WinCE)
			{
				return false;
			}
			StringBuilder platform = new StringBuilder(50);
			// The size argument is in bytes, so a capacity of 50 chars gives 100.
			SystemParametersInfo(SPI_GETPLATFORMTYPE, (uint)(platform.Capacity * 2), platform, 0);
			return platform.ToString() == "PocketPC";
		}
	}
}

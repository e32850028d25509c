using System;
using System.Windows.Forms;

namespace TeltaTo
{
	/// <summary>
	/// Shows the product's name and version.
	/// </summary>
	public class AboutBox
	{
		public static void ShowAbout(Form owner)
		{
			string version = typeof(AboutBox).Assembly.GetName().Version.ToString();
			MessageBox.Show(owner, DispatcherState.PRODUCT + "\r\nVersion " + version, DispatcherState.PRODUCT);
		}
	}
}

// Stand-in for Windows Mobile's status API (Microsoft.WindowsMobile.Status): the camera is present
// when the camera stand-in has images in the folder named by CAMERA_DIR.
using WindowsMobile.Devices;

namespace Microsoft.WindowsMobile.Status
{
	public enum SystemProperty
	{
		CameraPresent,
		CameraExternalExists
	}

	public static class SystemState
	{
		/// <summary>
		/// Null when the property is not there.
		/// </summary>
		public static object GetValue(SystemProperty property)
		{
			return Camera.ImageFiles().Length > 0 ? (object)1 : null;
		}
	}
}

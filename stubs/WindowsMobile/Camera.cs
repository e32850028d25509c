// Stand-in for the phone's camera: each capture gives the next image file of the folder named by
// CAMERA_DIR, in turn, scaled to the open resolution and encoded as a JPEG under 32 KB.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace WindowsMobile.Devices
{
	public class Camera
	{
		private readonly string[] files = ImageFiles();
		private readonly int width, height;
		private int next;

		public Camera(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		internal static string[] ImageFiles()
		{
			string dir = Environment.GetEnvironmentVariable("CAMERA_DIR");
			if (String.IsNullOrEmpty(dir) || !Directory.Exists(dir))
			{
				return new string[0];
			}
			string[] kinds = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
			return Directory.GetFiles(dir).Where(f => kinds.Contains(Path.GetExtension(f).ToLowerInvariant()))
				.OrderBy(f => f, StringComparer.Ordinal).ToArray();
		}

		/// <summary>
		/// The next frame as JPEG bytes.
		/// </summary>
		public byte[] CaptureFrame()
		{
			string file = files[next];
			next = (next + 1) % files.Length;
			using (Image source = Image.FromFile(file))
			using (Bitmap frame = new Bitmap(width, height))
			{
				using (Graphics g = Graphics.FromImage(frame))
				{
					g.DrawImage(source, 0, 0, width, height);
				}
				ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
				for (long quality = 90; ; quality -= 20)
				{
					EncoderParameters parameters = new EncoderParameters(1);
					parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
					MemoryStream ms = new MemoryStream();
					frame.Save(ms, jpeg, parameters);
					if (ms.Length < 32 * 1024 || quality <= 10)
					{
						return ms.ToArray();
					}
				}
			}
		}
	}
}

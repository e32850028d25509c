using System;
using System.IO;
using System.Media;

namespace TeltaTo
{
	/// <summary>
	/// Plays a Live Talk message, a WAV held in memory.
	/// </summary>
	public class AudioHelper
	{
		private byte[] wav;

		public AudioHelper(byte[] wav)
		{
			this.wav = wav;
		}

		/// <summary>
		/// Returns when the sound has played; callers run it on their worker threads.
		/// </summary>
		public void PlayBack()
		{
			SoundPlayer player = new SoundPlayer(new MemoryStream(wav));
			player.PlaySync();
			player.Dispose();
		}
	}
}

// Stand-in for the phone's microphone: while recording runs it gives the PCM samples of the WAV
// file named by MIC_WAV, as many as the time recorded holds, in that file's format.
using System;
using System.IO;

namespace WindowsMobile.Devices
{
	public class Microphone
	{
		public int SampleRate;
		public short Channels;
		public short BitsPerSample;
		private byte[] samples = new byte[0];
		private DateTime started;

		/// <summary>
		/// Reads the fmt and data chunks of MIC_WAV.
		/// </summary>
		public Microphone()
		{
			BinaryReader r = new BinaryReader(File.OpenRead(Environment.GetEnvironmentVariable("MIC_WAV")));
			r.ReadBytes(12);
			while (r.BaseStream.Position < r.BaseStream.Length)
			{
				string id = new string(r.ReadChars(4));
				int size = r.ReadInt32();
				if (id == "fmt ")
				{
					r.ReadInt16();
					Channels = r.ReadInt16();
					SampleRate = r.ReadInt32();
					r.ReadBytes(6);
					BitsPerSample = r.ReadInt16();
					r.ReadBytes(size - 16);
				}
				else if (id == "data")
				{
					samples = r.ReadBytes(size);
				}
				else
				{
					r.ReadBytes(size + (size & 1));
				}
			}
			r.Close();
		}

		public void Start()
		{
			started = DateTime.Now;
		}

		/// <summary>
		/// The samples recorded since Start, at most the whole file.
		/// </summary>
		public byte[] Stop()
		{
			int blockAlign = Channels * BitsPerSample / 8;
			long count = (long)((DateTime.Now - started).TotalSeconds * SampleRate) * blockAlign;
			byte[] recorded = new byte[Math.Min(count, samples.Length - samples.Length % blockAlign)];
			Array.Copy(samples, recorded, recorded.Length);
			return recorded;
		}
	}
}

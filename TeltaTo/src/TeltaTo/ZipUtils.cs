/*
 * Builds and reads zip archives with SharpZipLib. ZipFiles packs files on disk into one archive at
 * level 9, Compress wraps a byte array as a single entry in an in-memory archive, and DeCompress
 * returns the bytes of the first entry of such an archive.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace TeltaTo
{
	class ZipUtils
	{
		public static void ZipFiles(string[] files, string target)
		{
			// Create truncates an older, longer file of the same name.
			FileStream zipFile = File.Create(target);
			// Closing the zip stream closes the file, also when an input file can't be read.
			using (ZipOutputStream zipOutStream = new ZipOutputStream(zipFile))
			{
				zipOutStream.SetLevel(9);
				for (int i = 0; i < files.Length; i++)
				{
					FileInfo info = new FileInfo(files[i]);
					// Entries take only the file name, so directory paths are not kept in the
					// archive.
					ZipEntry entry = new ZipEntry(info.Name);
					entry.DateTime = DateTime.Now;
					zipOutStream.PutNextEntry(entry);

					byte[] buffer = new byte[4096];
					using (FileStream fStream = File.OpenRead(files[i]))
					{
						int sourceBytes;
						do
						{
							// The last pass reads 0 bytes and writes nothing before the loop ends.
							sourceBytes = fStream.Read(buffer, 0, buffer.Length);
							zipOutStream.Write(buffer, 0, sourceBytes);
						} while (sourceBytes > 0);
					}
				}
				zipOutStream.Finish();
				zipOutStream.Close();
			}
		}

		public static byte[] Compress(byte[] inData)
		{
			MemoryStream zipFile = new MemoryStream();
			Crc32 crc32Gen = new Crc32();

			crc32Gen.Reset(); 
			crc32Gen.Update(inData);

			ZipOutputStream zipOutStream = new ZipOutputStream(zipFile);
			zipOutStream.SetLevel(6);
			ZipEntry entry = new ZipEntry("voice.wav");
			entry.DateTime = DateTime.Now;
			// Size and CRC are set from the whole input before the entry is started.
			entry.Size = inData.Length;
			entry.Crc  = crc32Gen.Value;
            
			zipOutStream.PutNextEntry(entry);
			zipOutStream.Write(inData, 0, inData.Length);
			zipOutStream.Finish();
			// Taken after Finish so the archive's closing records are in the array.
			byte[] outData = zipFile.ToArray();
			zipOutStream.Close();
			return outData;
		}

		public static byte[] DeCompress(byte[] inData)
		{
			MemoryStream zipFile = new MemoryStream(inData);
			MemoryStream outStream = new MemoryStream();
			ZipInputStream zipInStream = new ZipInputStream(zipFile);
			// Only the first entry is read; any later entries are ignored.
			zipInStream.GetNextEntry();
			int size = 2048;
			byte[] buffer = new byte[2048];
			while (true)
			{
				size = zipInStream.Read(buffer, 0, buffer.Length);
				if (size > 0)
					outStream.Write(buffer, 0, size);
				else
					break;
			}
			byte[] retData = outStream.ToArray();
			outStream.Close();
			zipInStream.Close();
			return retData;
		}
	}
}

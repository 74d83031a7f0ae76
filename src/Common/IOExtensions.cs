/*
 * File and stream helpers. One collects every file under a directory tree; the other reads a whole
 * stream into a byte array that starts at 4096 bytes, doubles as needed and is trimmed to the
 * exact length. A seekable stream is read from position 0 and restored to its earlier position
 * even if reading throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	public static class IOExtensions
	{
		public static List<FileInfo> GetFilesRecursively(this DirectoryInfo directory)
		{
			List<FileInfo> files = new List<FileInfo>();

			// Files in this directory come before those in its subdirectories, which are visited
			// depth-first.
			files = files.Concat(directory.GetFiles()).ToList();

			foreach (var subdirectory in directory.GetDirectories())
			{
				files = files.Concat(GetFilesRecursively(subdirectory)).ToList();
			}
			return files;
		}

		public static byte[] ReadAllBytes(this Stream stream)
		{
			long originalPosition = 0;
			if (stream.CanSeek)
			{
				originalPosition = stream.Position;
				stream.Position = 0;
			}

			try
			{
				byte[] readBuffer = new byte[4096];

				int totalBytesRead = 0;
				int bytesRead;

				while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
				{
					totalBytesRead += bytesRead;

					// When the buffer fills, one byte is read to tell the end of the stream from
					// more data; if there is more, the buffer doubles and that byte is stored.
					// Example: for a 5000-byte stream, the first read fills 4096 bytes, the extra
					// byte brings the total to 4097 in an 8192-byte buffer, and the next read gets
					// the remaining 903.
					if (totalBytesRead == readBuffer.Length)
					{
						int nextByte = stream.ReadByte();
						if (nextByte != -1)
						{
							byte[] temp = new byte[readBuffer.Length * 2];
							System.Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
							System.Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
							readBuffer = temp;
							totalBytesRead++;
						}
					}
				}

				byte[] buffer = readBuffer;
				// A stream that exactly fills the buffer returns that buffer without copying; any
				// other length is copied into an array of exactly that size.
				if (readBuffer.Length != totalBytesRead)
				{
					buffer = new byte[totalBytesRead];
					System.Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
				}
				return buffer;
			}
			finally
			{
				if (stream.CanSeek)
				{
					stream.Position = originalPosition;
				}
			}
		}
	}
}

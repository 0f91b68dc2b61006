/*
 * Writes MIX1 archives into fresh temp folders and makes repeatable test bytes; Open writes one
 * and opens it, leaving disposal to the caller.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using IxriNo.W3D.Mix;

namespace IxriNo.W3DEx.Tests
{
	/// <summary>
	/// Writes small MIX1 archives for the tests, in a folder of their own.
	/// </summary>
	internal static class MixTestFiles
	{
		public static string NewDirectory() => Directory.CreateTempSubdirectory("w3dex-tests").FullName;

		public static string Write(string path, params (string Name, byte[] Data)[] files)
		{
			using(var writer = new BinaryWriter(File.Create(path)))
			{
				writer.Write(Encoding.ASCII.GetBytes("MIX1"));
				// Twelve zero bytes hold the two table offsets and a zero, filled in by the seek
				// at the end.
				writer.Write(new byte[12]);
				var offsets = new List<int>();
				foreach(var file in files)
				{
					offsets.Add((int)writer.BaseStream.Position);
					writer.Write(file.Data);
				}

				int fileTableOffset = (int)writer.BaseStream.Position;
				writer.Write(files.Length);
				for(int i = 0; i < files.Length; i++)
				{
					// The id is the entry's index, not the CRC-32 name hash that MixArchive.Save
					// writes.
					writer.Write((uint)i);
					writer.Write(offsets[i]);
					writer.Write(files[i].Data.Length);
				}

				int namesTableOffset = (int)writer.BaseStream.Position;
				writer.Write(files.Length);
				foreach(var file in files)
				{
					// The length byte counts the closing NUL.
					writer.Write((byte)(file.Name.Length + 1));
					writer.Write(Encoding.ASCII.GetBytes(file.Name));
					writer.Write((byte)0);
				}

				writer.Seek(4, SeekOrigin.Begin);
				writer.Write(fileTableOffset);
				writer.Write(namesTableOffset);
			}

			return path;
		}

		public static MixArchive Open(string archiveName, params (string Name, byte[] Data)[] files)
		{
			return new MixArchive(Write(Path.Combine(NewDirectory(), archiveName), files));
		}

		public static byte[] Bytes(int length, byte seed)
		{
			var data = new byte[length];
			for(int i = 0; i < length; i++)
				data[i] = (byte)(seed + i * 7);
			return data;
		}
	}
}

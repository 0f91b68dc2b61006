// Stand-in for the maker's IxriNo.W3D.Mix library: reads, extracts from and writes MIX1 archives,
// with only the members that the program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Utilities.IO;

namespace IxriNo.W3D.Mix
{
	/// <summary>
	/// One entry of a MIX archive; its bytes are read from the archive's file on demand.
	/// </summary>
	public class MixArchiveFileBase : IFileArchiveEntry
	{
		internal MixArchive Archive { get; set; }

		internal long Offset { get; set; }

		public string FileName { get; }

		public long FileSize { get; }

		internal MixArchiveFileBase(MixArchive archive, string fileName, long offset, long fileSize)
		{
			this.Archive = archive;
			this.FileName = fileName;
			this.Offset = offset;
			this.FileSize = fileSize;
		}

		public Stream OpenRead()
		{
			return new MemoryStream(this.Archive.ReadEntry(this), false);
		}
	}

	/// <summary>
	/// A MIX1 archive: "MIX1", the file table offset, the names table offset and a zero, then the
	/// file data; the file table holds (id, offset, size) per entry and the names table a
	/// length-prefixed, NUL-terminated name per entry in the same order.
	/// </summary>
	public class MixArchive : IFileArchive, IDisposable
	{
		private const int cBlockSize = 81920;

		private static readonly Encoding cNameEncoding = Encoding.Latin1;

		private readonly string mPath;

		private FileStream mStream;

		private List<MixArchiveFileBase> mFiles;

		public string Filename => Path.GetFileName(this.mPath);

		public IReadOnlyList<MixArchiveFileBase> MixFiles => this.mFiles;

		public IReadOnlyList<IFileArchiveEntry> Files => this.mFiles;

		public MixArchive(string path)
		{
			this.mPath = path ?? throw new ArgumentNullException(nameof(path));
			this.mStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);

			try
			{
				this.mFiles = this.ReadEntries();
			}
			catch
			{
				this.mStream.Dispose();
				throw;
			}
		}

		private List<MixArchiveFileBase> ReadEntries()
		{
			var reader = new BinaryReader(this.mStream, cNameEncoding, true);
			if(cNameEncoding.GetString(reader.ReadBytes(4)) != "MIX1")
				throw new InvalidDataException("The file is not a MIX1 archive.");

			int fileTableOffset = reader.ReadInt32();
			int namesTableOffset = reader.ReadInt32();

			this.mStream.Position = fileTableOffset;
			var entries = new (uint Offset, uint Size)[reader.ReadInt32()];
			for(int i = 0; i < entries.Length; i++)
			{
				reader.ReadUInt32();
				entries[i] = (reader.ReadUInt32(), reader.ReadUInt32());
			}

			this.mStream.Position = namesTableOffset;
			reader.ReadInt32();
			var files = new List<MixArchiveFileBase>(entries.Length);
			foreach(var entry in entries)
			{
				// The length counts the closing NUL, which is not part of the name.
				int length = reader.ReadByte();
				var name = cNameEncoding.GetString(reader.ReadBytes(length), 0, length - 1);
				files.Add(new MixArchiveFileBase(this, name, entry.Offset, entry.Size));
			}

			return files;
		}

		internal byte[] ReadEntry(MixArchiveFileBase file)
		{
			var data = new byte[file.FileSize];
			lock(this.mStream)
			{
				this.mStream.Position = file.Offset;
				this.mStream.ReadExactly(data);
			}

			return data;
		}

		public Task ExtractFileAsync(IFileArchiveEntry file, string destinationPath, IProgress<FileArchiveExtractProgress> progress, CancellationToken cancellationToken)
		{
			return Task.Run(() => ExtractFile((MixArchiveFileBase)file, destinationPath, FileMode.Create, p => progress?.Report(p), cancellationToken), cancellationToken);
		}

		/// <summary>
		/// Writes each entry to the directory under its own name; without overwrite an existing
		/// file fails the extract.
		/// </summary>
		public Task ExtractFilesToDirectoryAsync(IReadOnlyList<IFileArchiveEntry> files, string destinationDirectory, bool overwrite, IProgress<FileArchiveBatchExtractProgress> progress, CancellationToken cancellationToken)
		{
			return Task.Run(() =>
			{
				var mode = overwrite ? FileMode.Create : FileMode.CreateNew;
				for(int i = 0; i < files.Count; i++)
				{
					var destinationPath = Path.Combine(destinationDirectory, files[i].FileName);
					var fileProgress = ExtractFile((MixArchiveFileBase)files[i], destinationPath, mode,
						p => progress?.Report(new FileArchiveBatchExtractProgress(p, i)), cancellationToken);
					progress?.Report(new FileArchiveBatchExtractProgress(fileProgress, i + 1));
				}
			}, cancellationToken);
		}

		private static FileArchiveExtractProgress ExtractFile(MixArchiveFileBase file, string destinationPath, FileMode mode, Action<FileArchiveExtractProgress> report, CancellationToken cancellationToken)
		{
			var progress = new FileArchiveExtractProgress(file, 0L);
			using(var source = file.OpenRead())
			using(var destination = new FileStream(destinationPath, mode, FileAccess.Write))
			{
				var buffer = new byte[cBlockSize];
				int read;
				while((read = source.Read(buffer, 0, buffer.Length)) > 0)
				{
					cancellationToken.ThrowIfCancellationRequested();
					destination.Write(buffer, 0, read);
					progress = new FileArchiveExtractProgress(file, progress.BytesExtracted + read);
					report(progress);
				}
			}

			return progress;
		}

		public void ReplaceFiles(IEnumerable<MixArchiveFileBase> files)
		{
			this.mFiles = files.ToList();
		}

		/// <summary>
		/// Writes the entries back to the archive's own file, sorted by the CRC-32 of their upper
		/// case names; the new archive is written beside it first, so a failed save leaves the old
		/// file as it was.
		/// </summary>
		public void Save()
		{
			var entries = this.mFiles
				.Select(f => (Id: Crc32.HashToUInt32(cNameEncoding.GetBytes(f.FileName.ToUpperInvariant())), File: f, Data: f.Archive.ReadEntry(f)))
				.OrderBy(e => e.Id)
				.ToList();
			var offsets = new long[entries.Count];
			var temporaryPath = this.mPath + ".tmp";

			using(var writer = new BinaryWriter(File.Create(temporaryPath), cNameEncoding))
			{
				writer.Write(cNameEncoding.GetBytes("MIX1"));
				writer.Write(new byte[12]);
				for(int i = 0; i < entries.Count; i++)
				{
					offsets[i] = writer.BaseStream.Position;
					writer.Write(entries[i].Data);
				}

				int fileTableOffset = (int)writer.BaseStream.Position;
				writer.Write(entries.Count);
				for(int i = 0; i < entries.Count; i++)
				{
					writer.Write(entries[i].Id);
					writer.Write((uint)offsets[i]);
					writer.Write((uint)entries[i].Data.Length);
				}

				int namesTableOffset = (int)writer.BaseStream.Position;
				writer.Write(entries.Count);
				foreach(var entry in entries)
				{
					var name = cNameEncoding.GetBytes(entry.File.FileName);
					writer.Write((byte)(name.Length + 1));
					writer.Write(name);
					writer.Write((byte)0);
				}

				writer.Seek(4, SeekOrigin.Begin);
				writer.Write(fileTableOffset);
				writer.Write(namesTableOffset);
			}

			this.mStream.Dispose();
			File.Move(temporaryPath, this.mPath, true);
			this.mStream = new FileStream(this.mPath, FileMode.Open, FileAccess.Read, FileShare.Read);

			for(int i = 0; i < entries.Count; i++)
			{
				entries[i].File.Archive = this;
				entries[i].File.Offset = offsets[i];
			}

			this.mFiles = entries.Select(e => e.File).ToList();
		}

		public void Dispose()
		{
			this.mStream.Dispose();
		}
	}
}

// Stand-in for the maker's IxriNo.Utilities.IO library: the archive and extract progress types
// that the program uses, with only the members that it calls.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IxriNo.Utilities.IO
{
	public interface IFileArchiveEntry
	{
		string FileName { get; }

		long FileSize { get; }
	}

	public interface IFileArchive
	{
		Task ExtractFileAsync(IFileArchiveEntry file, string destinationPath, IProgress<FileArchiveExtractProgress> progress, CancellationToken cancellationToken);

		Task ExtractFilesToDirectoryAsync(IReadOnlyList<IFileArchiveEntry> files, string destinationDirectory, bool overwrite, IProgress<FileArchiveBatchExtractProgress> progress, CancellationToken cancellationToken);
	}

	public class FileArchiveExtractProgress
	{
		public IFileArchiveEntry File { get; }

		public long BytesExtracted { get; }

		public FileArchiveExtractProgress(IFileArchiveEntry file, long bytesExtracted)
		{
			this.File = file;
			this.BytesExtracted = bytesExtracted;
		}
	}

	public class FileArchiveBatchExtractProgress
	{
		public FileArchiveExtractProgress CurrentFileProgress { get; }

		public int NumberOfFilesExtracted { get; }

		public FileArchiveBatchExtractProgress(FileArchiveExtractProgress currentFileProgress, int numberOfFilesExtracted)
		{
			this.CurrentFileProgress = currentFileProgress;
			this.NumberOfFilesExtracted = numberOfFilesExtracted;
		}
	}
}

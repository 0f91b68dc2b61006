/*
 * Tests the MIX1 archive and the tab and extract progress view models on archives from
 * MixTestFiles; extraction runs in the background once the progress view model is built, so its
 * tests poll for up to 20 seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using IxriNo.W3D.Mix;
using IxriNo.Utilities.IO;
using IxriNo.W3DEx.Controls;
using IxriNo.W3DEx.Dialogs;
using Xunit;

namespace IxriNo.W3DEx.Tests
{
	public class ArchiveTests
	{
		private static readonly TimeSpan cTimeLimit = TimeSpan.FromSeconds(20);

		[Fact]
		public void TabListsEveryFileByNameInNameOrder()
		{
			using var archive = MixTestFiles.Open("always.dat", ("b.tga", new byte[3]), ("C.wav", new byte[7]), ("a.w3d", new byte[5]));

			var tab = new MixArchiveTabViewModel(archive);

			// Files are sorted by name ignoring case, so C.wav follows b.tga; the archive opens
			// though its name ends in .dat.
			Assert.Equal(new[] { "a.w3d 5", "b.tga 3", "C.wav 7" }, tab.Files.Select(f => f.Name + " " + f.Size));
		}

		[Fact]
		public void OpeningAFileThatIsNoMixArchiveThrows()
		{
			var path = Path.Combine(MixTestFiles.NewDirectory(), "readme.mix");
			File.WriteAllText(path, "not an archive at all");

			Assert.ThrowsAny<Exception>(() => new MixArchive(path));
		}

		[Fact]
		public void ExtractsOneFileToThePathGiven()
		{
			var data = MixTestFiles.Bytes(100000, 1);
			using var archive = MixTestFiles.Open("one.mix", ("small.tga", new byte[4]), ("big.dds", data));
			var destinationPath = Path.Combine(MixTestFiles.NewDirectory(), "saved.dds");
			// A plain context runs posted callbacks on the thread pool, so progress updates need
			// no UI thread.
			SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

			// Building the view model starts extracting big.dds.
			var progress = new ArchiveExtractProgressViewModel(archive, archive.MixFiles[1], destinationPath);

			Assert.True(SpinWait.SpinUntil(() => progress.CurrentFileBytesExtracted == data.Length
				&& File.Exists(destinationPath) && File.ReadAllBytes(destinationPath).SequenceEqual(data), cTimeLimit));
			Assert.Equal("big.dds", progress.CurrentFileName);
		}

		[Fact]
		public void ExtractsSeveralFilesToTheFolderGiven()
		{
			var first = MixTestFiles.Bytes(90000, 2);
			var second = MixTestFiles.Bytes(10, 3);
			using var archive = MixTestFiles.Open("many.mix", ("first.tga", first), ("second.wav", second));
			var destinationDirectory = MixTestFiles.NewDirectory();
			// An older second.wav already exists, so the batch extract must overwrite it.
			File.WriteAllText(Path.Combine(destinationDirectory, "second.wav"), "an older file");
			SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

			var progress = new ArchiveExtractProgressViewModel(archive, archive.Files.ToList(), destinationDirectory);

			Assert.True(SpinWait.SpinUntil(() => progress.NumFilesExtracted == 2, cTimeLimit));
			Assert.Equal(first, File.ReadAllBytes(Path.Combine(destinationDirectory, "first.tga")));
			Assert.Equal(second, File.ReadAllBytes(Path.Combine(destinationDirectory, "second.wav")));
			// The current file bytes end at the last file's 10 bytes.
			Assert.Equal(second.Length, progress.CurrentFileBytesExtracted);
		}

		[Fact]
		public void SavedArchiveReadsBackAsTheEntriesKept()
		{
			var kept = MixTestFiles.Bytes(300, 4);
			var directory = MixTestFiles.NewDirectory();
			// empty.wav has no bytes, so a zero-length entry must survive the save.
			var path = MixTestFiles.Write(Path.Combine(directory, "saved.mix"), ("gone.tga", new byte[9]), ("kept.w3d", kept), ("empty.wav", new byte[0]));

			using(var archive = new MixArchive(path))
			{
				archive.ReplaceFiles(archive.MixFiles.Where(f => f.FileName != "gone.tga").ToList());
				// Entries taken from MixFiles must still read after Save rewrites the file.
				archive.Save();

				using var stream = archive.MixFiles.Single(f => f.FileName == "kept.w3d").OpenRead();
				// ReadBytes(1000) stops at the end of the stream, so this also shows no extra
				// bytes.
				Assert.Equal(kept, new BinaryReader(stream).ReadBytes(1000));
			}

			using var reopened = new MixArchive(path);
			// Sorted here, since the saved entry order need not match the written one.
			Assert.Equal(new[] { "empty.wav", "kept.w3d" }, reopened.MixFiles.Select(f => f.FileName).OrderBy(n => n));
			using var reopenedStream = reopened.MixFiles.Single(f => f.FileName == "kept.w3d").OpenRead();
			Assert.Equal(kept, new BinaryReader(reopenedStream).ReadBytes(1000));
		}
	}
}

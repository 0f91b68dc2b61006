/*
 * Shows progress while files are extracted from an archive. The dialog's data context is the view
 * model, which starts the extraction in its constructor and passes itself to the archive as the
 * progress receiver. When the task ends, a continuation on the UI thread reports any real error
 * and asks the window to close. Closing the window, or disposing the view model, cancels the
 * shared token so a running extraction can stop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using IxriNo.UIToolkit;
using IxriNo.Utilities.IO;

namespace IxriNo.W3DEx.Dialogs
{
	/// <summary>
	/// Interaction logic for ArchiveExtractProgressDialog.xaml
	/// </summary>
	public partial class ArchiveExtractProgressDialog : IxriNoWindow
	{
		public ArchiveExtractProgressDialog(ArchiveExtractProgressViewModel viewModel)
		{
			// A null view model throws before InitializeComponent runs, so the XAML never loads
			// without a context.
			this.ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
			InitializeComponent();
		}

		public ArchiveExtractProgressViewModel ViewModel
		{
			// Stored as the DataContext, so the getter returns null if the context has been
			// replaced with another type.
			get => this.DataContext as ArchiveExtractProgressViewModel;
			set => this.DataContext = value;
		}

	}

	public sealed class ArchiveExtractProgressViewModel : WindowViewModelBase,
		IProgress<FileArchiveExtractProgress>,
		IProgress<FileArchiveBatchExtractProgress>,
		IDisposable
	{
		public int NumFilesToExtract { get; }

		private int mNumFilesExtracted = 0;
		public int NumFilesExtracted
		{
			get => this.mNumFilesExtracted;
			set => this.SetProperty(ref this.mNumFilesExtracted, value);
		}

		private IFileArchiveEntry mCurrentFile = null;
		/// <summary>
		/// Name and size are derived from mCurrentFile, so they change only through
		/// UpdateCurrentFile, which raises their notifications.
		/// </summary>
		public string CurrentFileName => this.mCurrentFile?.FileName ?? string.Empty;

		public long CurrentFileSize => this.mCurrentFile?.FileSize ?? 0L;

		private long mCurrentFileBytesExtracted = 0L;
		public long CurrentFileBytesExtracted
		{
			get => this.mCurrentFileBytesExtracted;
			set => this.SetProperty(ref this.mCurrentFileBytesExtracted, value);
		}

		/// <summary>
		/// Shared by the extraction task and its continuation; it is cancelled when the window
		/// closes or on Dispose.
		/// </summary>
		private readonly System.Threading.CancellationTokenSource mCancellationTokenSource =
			new System.Threading.CancellationTokenSource();

		public ArchiveExtractProgressViewModel(IFileArchive archive, IReadOnlyList<IFileArchiveEntry> files, string destinationDirectory)
		{
			if(archive == null)
				throw new ArgumentNullException(nameof(archive));

			if(files == null)
				throw new ArgumentNullException(nameof(files));

			this.NumFilesToExtract = files.Count;

			var cancellationToken = mCancellationTokenSource.Token;

			// FromCurrentSynchronizationContext captures the constructing thread's context, so the
			// continuation runs back on that UI thread. The token plus NotOnCanceled means a
			// cancelled run skips AfterExtractCompleted.
			archive.ExtractFilesToDirectoryAsync(files, destinationDirectory, true, this, cancellationToken)
				.ContinueWith(this.AfterExtractCompleted,
					cancellationToken,
					System.Threading.Tasks.TaskContinuationOptions.NotOnCanceled,
					System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
		}

		public ArchiveExtractProgressViewModel(IFileArchive archive, IFileArchiveEntry file, string destinationPath)
		{
			if(archive == null)
				throw new ArgumentNullException(nameof(archive));

			if(file == null)
				throw new ArgumentNullException(nameof(file));

			// A single-file extraction counts as one file in the progress display.
			this.NumFilesToExtract = 1;

			var cancellationToken = mCancellationTokenSource.Token;

			archive.ExtractFileAsync(file, destinationPath, this, cancellationToken)
				.ContinueWith(this.AfterExtractCompleted,
					cancellationToken,
					System.Threading.Tasks.TaskContinuationOptions.NotOnCanceled,
					System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
		}

		public void Dispose()
		{
			// Cancel comes before Dispose so a running extraction sees the cancellation; calling
			// Cancel on a disposed source would throw.
			this.mCancellationTokenSource.Cancel();
			this.mCancellationTokenSource.Dispose();
		}

		private void AfterExtractCompleted(System.Threading.Tasks.Task extractTask)
		{
			if(extractTask.IsFaulted)
			{
				// A fault caused by cancellation is not shown. Any other fault shows its inner
				// message, or the aggregate's own message if there is none. Successful and faulted
				// runs alike then close the window.
				if(!(extractTask.Exception?.InnerException is OperationCanceledException))
				{
					System.Windows.MessageBox.Show(
						$"An error occurred whilst extracting files: {extractTask.Exception?.InnerException?.Message ?? extractTask.Exception?.Message}",
						"Error during file extract",
						System.Windows.MessageBoxButton.OK,
						System.Windows.MessageBoxImage.Hand);
				}
			}

			this.RequestCloseWindow();
		}

		public void Report(FileArchiveExtractProgress value)
		{
			if(value == null)
				return;

			// Passing the same entry again raises no name or size notifications; only the byte
			// count updates.
			this.UpdateCurrentFile(value.File);

			this.CurrentFileBytesExtracted = value.BytesExtracted;
		}

		public void Report(FileArchiveBatchExtractProgress value)
		{
			if(value == null)
				return;

			// Forwards the current file's progress first, then the count, so
			// NumberOfFilesExtracted 3 with NumFilesToExtract 5 shows 3 of 5; a null
			// CurrentFileProgress is ignored by the other overload.
			this.Report(value.CurrentFileProgress);
			this.NumFilesExtracted = value.NumberOfFilesExtracted;
		}

		private void UpdateCurrentFile(IFileArchiveEntry file)
		{
			if(!ReferenceEquals(this.mCurrentFile, file))
			{
				this.mCurrentFile = file;

				this.NotifyPropertyChanged(nameof(this.CurrentFileName));
				this.NotifyPropertyChanged(nameof(this.CurrentFileSize));
			}
		}
		
		public override void OnWindowClosed(IxriNoWindow window)
		{
			base.OnWindowClosed(window);
			// Closing the dialog cancels any running extraction; the token source itself is
			// disposed only through Dispose.
			this.mCancellationTokenSource.Cancel();
		}
	}
}

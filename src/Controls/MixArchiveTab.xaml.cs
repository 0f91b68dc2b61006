/*
 * Presents one opened MIX archive as a tab: the control binds to a view model that lists the
 * archive's entries sorted by name, previews a selected .dds or .tga entry, and extracts entries
 * through a progress dialog. Extraction goes from the command to either a save-file dialog for one
 * entry or a folder picker for several, and both paths then hand off to
 * ArchiveExtractProgressViewModel. Closing the tab asks about saving when IsArchiveDirty is set,
 * writes the entry list back into the archive on Yes, and raises TabClosed so the owner can remove
 * the tab and dispose the archive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxriNo.W3D.Mix;
using IxriNo.UIToolkit;
using IxriNo.Utilities.IO;
using IxriNo.W3DEx.ViewModels;
using Pfim;
using System.IO;
using IxriNo.W3DEx.Dialogs;

namespace IxriNo.W3DEx.Controls
{
	/// <summary>
	/// Interaction logic for MixArchiveTab.xaml
	/// </summary>
	public partial class MixArchiveTab : UserControl
	{
		public MixArchiveTab(MixArchive mixArchive)
		{
			// The view model is set before InitializeComponent, so bindings created while the XAML
			// loads find it at once.
			this.DataContext = new MixArchiveTabViewModel(mixArchive);
			InitializeComponent();
		}
	}

	public class MixArchiveTabViewModel : ViewModelBase
	{
		public MixArchive MixArchive { get; }

		/// <summary>
		/// Sorted view models for the archive's entries; Files is a read-only live view over this
		/// list, and SaveArchive writes this list back into the archive.
		/// </summary>
		private readonly ObservableCollection<MixArchiveFileViewModel> mArchiveFiles;
		public ReadOnlyObservableCollection<MixArchiveFileViewModel> Files { get; }

		private readonly ObservableCollection<MixArchiveFileViewModel> mPendingDeletions = new ObservableCollection<MixArchiveFileViewModel>();
		public ReadOnlyObservableCollection<MixArchiveFileViewModel> DeletedFiles { get; }

		private readonly ObservableCollection<AddedFileViewModel> mPendingAdditions = new ObservableCollection<AddedFileViewModel>();
		public ReadOnlyObservableCollection<AddedFileViewModel> AddedFiles { get; }

		private readonly ObservableCollection<UpdatedFileViewModel> mPendingReplacements = new ObservableCollection<UpdatedFileViewModel>();
		public ReadOnlyObservableCollection<UpdatedFileViewModel> UpdatedFiles { get; }

		private MixArchiveFileViewModel mSelectedFile;
		public MixArchiveFileViewModel SelectedFile
		{
			get => this.mSelectedFile;
			set => this.SetProperty(ref this.mSelectedFile, value, this.OnSelectedFileChanged);
		}

		/// <summary>
		/// Rebuilds the preview on each selection: it refreshes the extract command's can-execute
		/// state, clears the old image, and decodes a .dds or .tga entry with Pfim. Other files, or
		/// no selection, leave the preview empty. A decode or unsupported-format error propagates
		/// out of the SelectedFile setter.
		/// </summary>
		private void OnSelectedFileChanged()
		{
			this.ExtractFilesCommand.NotifyCanExecuteChanged();

			var selectedFile = this.SelectedFile;
			this.SelectedFilePreviewImage = null;

			if(selectedFile != null)
			{
				if(selectedFile.ArchiveFile.FileName.EndsWith(".dds", StringComparison.OrdinalIgnoreCase))
				{
					using(var stream = selectedFile.ArchiveFile.OpenRead())
					{
						IImage dds = Dds.Create(stream, new PfimConfig(decompress: true));
						this.SelectedFilePreviewImage = LoadImage(dds);
					}
				}

				if(selectedFile.ArchiveFile.FileName.EndsWith(".tga", StringComparison.OrdinalIgnoreCase))
				{
					using(var stream = selectedFile.ArchiveFile.OpenRead())
					{
						IImage tga = Targa.Create(stream, new PfimConfig(decompress: true));
						this.SelectedFilePreviewImage = LoadImage(tga);
					}
				}
			}
		}

		/// <summary>
		/// Wraps Pfim's decoded pixels in a WPF bitmap at 96 dpi with no palette, using the image's
		/// own stride; only the three listed Pfim formats are mapped, and any other format throws.
		/// </summary>
		private static System.Windows.Media.Imaging.BitmapSource LoadImage(IImage image)
		{
			System.Windows.Media.PixelFormat format;
			switch(image.Format)
			{
				case Pfim.ImageFormat.Rgb24:
					format = System.Windows.Media.PixelFormats.Bgr24;
					break;
				case Pfim.ImageFormat.Rgba32:
					format = System.Windows.Media.PixelFormats.Bgr32;
					break;
				case Pfim.ImageFormat.R5g5b5:
					format = System.Windows.Media.PixelFormats.Bgr555;
					break;
				default:
					throw new Exception($"PFIM image format {image.Format} not supported");
			}

			return System.Windows.Media.Imaging.BitmapSource.Create(
				image.Width,
				image.Height,
				96, 96,
				format,
				null,
				image.Data,
				image.Stride);
			
		}

		private System.Windows.Media.ImageSource mSelectedFilePreviewImage;
		public System.Windows.Media.ImageSource SelectedFilePreviewImage
		{
			get => this.mSelectedFilePreviewImage;
			set => this.SetProperty(ref this.mSelectedFilePreviewImage, value);
		}

		public DelegateCommand CloseTabCommand { get; }

		public DelegateCommand ExtractFilesCommand { get; }

		public bool IsArchiveDirty { get; set; }
		public event Action<object, EventArgs> TabClosed;

		internal MixArchiveTabViewModel(MixArchive mixArchive)
		{
			this.MixArchive = mixArchive ?? throw new ArgumentNullException(nameof(mixArchive));

			// Keeps only entries of type MixArchiveFileBase and orders them by name using
			// invariant-culture comparison.
			var archiveFiles = this.MixArchive.Files
				.OfType<MixArchiveFileBase>()
				.OrderBy(af => af.FileName, StringComparer.InvariantCulture)
				.Select(af => new MixArchiveFileViewModel(af));

			this.mArchiveFiles = new ObservableCollection<MixArchiveFileViewModel>(archiveFiles);
			this.Files = new ReadOnlyObservableCollection<MixArchiveFileViewModel>(this.mArchiveFiles);

			this.DeletedFiles = new ReadOnlyObservableCollection<MixArchiveFileViewModel>(mPendingDeletions);

			this.AddedFiles = new ReadOnlyObservableCollection<AddedFileViewModel>(mPendingAdditions);

			this.UpdatedFiles = new ReadOnlyObservableCollection<UpdatedFileViewModel>(mPendingReplacements);

			this.IsArchiveDirty = false;

			this.CloseTabCommand = new DelegateCommand(this.ExecuteCloseTab);
			this.ExtractFilesCommand = new DelegateCommand(this.ExecuteExtractFiles);
		}

		private void ExecuteCloseTab(object parameter)
		{
			// A tab without changes closes at once; one with changes asks whether to save first.
			if(this.IsArchiveDirty)
			{
				// Yes saves and then closes, No closes without saving, and Cancel keeps the tab
				// open; a failed save reports the error and returns, so the tab and its unsaved
				// changes stay.
				var result = MessageBox.Show("Do you want to save your changes to this MIX archive?", "Save Changes", MessageBoxButton.YesNoCancel);
				if(result == MessageBoxResult.Yes)
				{
					try
					{
						this.SaveArchive();
					}
					catch(Exception saveEx)
					{
						MessageBox.Show("Failed to save changes, error: " + saveEx.Message);
						return;
					}
				}

				if(result != MessageBoxResult.Cancel)
				{
					this.NotifyTabClosed();
				}
			}
			else
			{
				this.NotifyTabClosed();
			}
		}

		private void ExecuteExtractFiles(object parameter)
		{
			// The parameter is either a list, such as a multi-selection, or a single view model. A
			// list of one goes to the save-file dialog, a longer list to the folder picker and
			// batch extract, and an empty list does nothing; null items are dropped first.
			var archiveFiles = (parameter as System.Collections.IList)
				?.Cast<MixArchiveFileViewModel>()
				.Where(af => af != null)
				.ToList();

			if(archiveFiles == null)
			{
				if(parameter is MixArchiveFileViewModel selectedFile)
				{
					this.ExtractFile(selectedFile.ArchiveFile);
				}
			}
			else
			{
				if(archiveFiles.Count == 1)
				{
					this.ExtractFile(archiveFiles.Single().ArchiveFile);
				}
				else
				{
					if(archiveFiles.Count > 0)
					{
						this.ExtractFiles(archiveFiles.Select(af => af.ArchiveFile));
					}
				}
			}
		}

		private void ExtractFile(IFileArchiveEntry archiveFile)
		{
			// Offers the entry's own name as the default and asks before overwriting; cancelling
			// the dialog extracts nothing.
			var sfd = new Microsoft.Win32.SaveFileDialog
			{
				FileName = archiveFile.FileName,
				OverwritePrompt = true,
				ValidateNames = true
			};
			
			if(sfd.ShowDialog() == true)
			{
				this.ExtractArchiveFile(archiveFile, sfd.FileName);
			}
		}

		private void ExtractFiles(IEnumerable<IFileArchiveEntry> archiveFiles)
		{
			var fbd = new System.Windows.Forms.FolderBrowserDialog
			{
				ShowNewFolderButton = true
			};

			if(fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				var destinationDirectory = fbd.SelectedPath;
				
				// The entries are materialised here so the progress view model gets a fixed count;
				// it starts extracting as it is built, and ShowDialog blocks until the window
				// closes.
				var progressVm = new ArchiveExtractProgressViewModel(this.MixArchive, archiveFiles.ToList(), destinationDirectory);
				var progressDialog = new ArchiveExtractProgressDialog(progressVm);
				progressDialog.ShowDialog();
			}
		}

		private void ExtractArchiveFile(IFileArchiveEntry archiveFile, string path)
		{
			// Extraction starts when the view model is constructed; ShowDialog blocks until the
			// progress window closes itself or the user closes it.
			var progressVm = new ArchiveExtractProgressViewModel(this.MixArchive, archiveFile, path);
			var progressDialog = new ArchiveExtractProgressDialog(progressVm);
			progressDialog.ShowDialog();
		}

		private void SaveArchive()
		{
			// update the archive data.
			this.MixArchive.ReplaceFiles(this.mArchiveFiles.Select(af => af.ArchiveFile).ToList());
			// Save runs after ReplaceFiles so the written archive holds the current entry list; an
			// exception from either one reaches ExecuteCloseTab, which reports it.
			this.MixArchive.Save();
		}

		public void NotifyTabClosed()
		{
			// The main window's handler removes the tab and disposes the archive; with no
			// subscriber, nothing happens.
			this.TabClosed?.Invoke(this, new EventArgs());
		}
	}

	public class AddedFileViewModel : ViewModelBase
	{
		/// <summary>
		/// Source and Size can be set only inside this assembly.
		/// </summary>
		public string Source { get; internal set; }

		public int Size { get; internal set; }
	}

	public class UpdatedFileViewModel : AddedFileViewModel
	{
		/// <summary>
		/// Extends the added-file data with a link to an existing archive entry view model.
		/// </summary>
		public MixArchiveFileViewModel ReplacedFile { get; internal set; }
	}
}

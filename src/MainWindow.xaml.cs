/*
 * Runs the main window: opening a file loads it as a MIX archive and shows it in a new tab, which
 * becomes the selected tab. Each tab's close event removes the tab and disposes its archive. A
 * failed open disposes whatever archive was created and reports the exception type and message.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using IxriNo.UIToolkit;
using IxriNo.W3D.Mix;
using IxriNo.Utilities.IO;
using IxriNo.W3DEx.Controls;
using System.Windows.Media.Converters;

namespace IxriNo.W3DEx
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : IxriNoWindow
	{
		public MainWindow()
		{
			InitializeComponent();

			// The view model is set after InitializeComponent, so bindings made while loading the
			// XAML start without it.
			this.DataContext = new MainWindowViewModel();
		}
	}

	internal class MainWindowViewModel : ViewModelBase
	{
		private MixArchiveTab mSelectedTab;

		public DelegateCommand FileNewCommand { get; }

		public DelegateCommand FileOpenCommand { get; }

		public DelegateCommand AboutCommand { get; }

		/// <summary>
		/// Tab items bound to the window; each one wraps a MixArchiveTab and uses the archive's
		/// file name as its header.
		/// </summary>
		public ObservableCollection<TabItem> OpenArchives { get; }

		public MixArchiveTab SelectedTab
		{
			get => this.mSelectedTab;
			set => this.SetProperty(ref this.mSelectedTab, value);
		}

		public MainWindowViewModel()
		{
			this.OpenArchives = new ObservableCollection<TabItem>();
			
			this.FileOpenCommand = new DelegateCommand(this.ExecuteFileOpenCommand);
			this.AboutCommand = new DelegateCommand(this.ExecuteAboutCommand);
		}

		public void ExecuteFileOpenCommand(object sender)
		{
			var ofd = new Microsoft.Win32.OpenFileDialog
			{
				Filter = "MIX Archives|*.dat;*.mix|All Files|*.*"
			};
			
            if(ofd.ShowDialog() != true)
				return;

			// mix stays null if the MixArchive constructor throws, so the catch disposes only an
			// archive that was actually created.
			MixArchive mix = null;

			try
			{
				mix = new MixArchive(ofd.FileName);
				var tab = new MixArchiveTab(mix);
				var tabItem = new TabItem()
				{
					Header = mix.Filename,
					Content = tab,
				};
				this.OpenArchives.Add(tabItem);
				// A closed tab leaves the window and releases its archive file.
				var tabViewModel = (MixArchiveTabViewModel)tab.DataContext;
				// The handler captures this tabItem and this view model, so it removes exactly
				// this tab and disposes only its archive.
				tabViewModel.TabClosed += (closedTab, e) =>
				{
					this.OpenArchives.Remove(tabItem);
					tabViewModel.MixArchive.Dispose();
				};
				this.SelectedTab = tab;
			}
			catch (Exception archiveOpenError)
			{
				mix?.Dispose();

				MessageBox.Show("Failed to open file as MIX archive, error;" + Environment.NewLine +
					archiveOpenError.GetType().Name + Environment.NewLine +
					archiveOpenError.Message,
					"Error opening file", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		public void ExecuteAboutCommand(object sender)
		{
			Window window = new Dialogs.AboutDialog();
			// No owner is set, so the dialog is not tied to the main window.
			window.Owner = null;
			window.ShowDialog();
		}
	}
}

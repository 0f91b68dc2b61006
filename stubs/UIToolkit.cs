// Stand-in for the maker's IxriNo.UIToolkit library: the view model, window and command types
// that the program uses, with only the members that it calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace IxriNo.UIToolkit
{
	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Sets the field and, only when the value changes, raises PropertyChanged for the calling
		/// property and then calls onChanged.
		/// </summary>
		protected bool SetProperty<T>(ref T field, T value, Action onChanged = null, [CallerMemberName] string propertyName = null)
		{
			if(EqualityComparer<T>.Default.Equals(field, value))
				return false;

			field = value;
			this.NotifyPropertyChanged(propertyName);
			onChanged?.Invoke();
			return true;
		}
	}

	public abstract class WindowViewModelBase : ViewModelBase
	{
		internal event Action CloseWindowRequested;

		protected void RequestCloseWindow()
		{
			this.CloseWindowRequested?.Invoke();
		}

		public virtual void OnWindowClosed(IxriNoWindow window)
		{
		}
	}

	/// <summary>
	/// Closes itself when its WindowViewModelBase data context asks, and tells that view model
	/// once it has closed.
	/// </summary>
	public class IxriNoWindow : Window
	{
		public IxriNoWindow()
		{
			this.DataContextChanged += this.OnDataContextChanged;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if(e.OldValue is WindowViewModelBase oldViewModel)
				oldViewModel.CloseWindowRequested -= this.Close;

			if(e.NewValue is WindowViewModelBase newViewModel)
				newViewModel.CloseWindowRequested += this.Close;
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			if(this.DataContext is WindowViewModelBase viewModel)
			{
				viewModel.CloseWindowRequested -= this.Close;
				viewModel.OnWindowClosed(this);
			}
		}
	}

	public class DelegateCommand : ICommand
	{
		private readonly Action<object> mExecute;

		public event EventHandler CanExecuteChanged;

		public DelegateCommand(Action<object> execute)
		{
			this.mExecute = execute ?? throw new ArgumentNullException(nameof(execute));
		}

		public bool CanExecute(object parameter) => true;

		public void Execute(object parameter)
		{
			this.mExecute(parameter);
		}

		public void NotifyCanExecuteChanged()
		{
			this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}

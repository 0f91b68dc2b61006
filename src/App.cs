/*
 * Entry point: on an STA thread, which WPF requires, it builds the application, sets
 * MainWindow.xaml as the startup window and runs the message loop.
 */
using System;
using System.Windows;

namespace IxriNo.W3DEx
{
    public class App : Application
    {
        public void InitializeComponent()
        {
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
        }

		[STAThread]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
	}
}

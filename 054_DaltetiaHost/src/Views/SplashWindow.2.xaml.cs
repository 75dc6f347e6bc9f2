/*
 * Splash window shown and closed through two static methods that share one static instance; both
 * run their work synchronously on the application dispatcher, so either can be called from any
 * thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Daltetia.Host.Views
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window
    {
        private static SplashWindow _window;

        public SplashWindow()
        {
            InitializeComponent();
        }
        public static void ShowSplash()
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                _window = new SplashWindow();
                _window.VersionInfo.Text = "Build: " + BuildInfo.BuildNo;
                // The splash becomes the application's main window.
                Application.Current.MainWindow = _window;
                Application.Current.MainWindow.Show();
            }));
        }
        /// <summary>
        /// Closes the splash window.
        /// </summary>
        public static void CloseSplash()
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                // Does nothing if no splash is open; clearing the field lets a later ShowSplash
                // start fresh.
                _window?.Close();
                _window = null;
            }));
        }

    }
}

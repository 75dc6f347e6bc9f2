/*
 * Shows and closes one static splash window on the application dispatcher, filling its version
 * text from BuildInfo and making it the application's main window.
 */
using System.Windows;

namespace Daltetia.Host.Views
{
    public partial class SplashWindow:Window {

        private static SplashWindow _window = null;

        public SplashWindow() {
            InitializeComponent();
        }

        public static void ShowSplash() {
            // Invoke runs the work on the UI thread, so either method can be called from a
            // background thread.
            Application.Current.Dispatcher.Invoke(() => {
                _window = new SplashWindow();
                if (BuildInfo.IsPublic) {
                    _window.VersionInfo.Text = "Build: " + BuildInfo.BuildNo;
                } else {
                    _window.VersionInfo.Text = "Proj. milestone: " +
                        BuildInfo.MileStone +
                        " Build: " + BuildInfo.BuildNo;
                }
                Application.Current.MainWindow = _window;
                Application.Current.MainWindow.Show();
            });
        }

        public static void CloseSplash() {
            Application.Current.Dispatcher.Invoke(() => {
                    // ShowSplash must have run first; otherwise _window is null here.
                    _window.Close();
                    _window = null;
            });
        }
    }
}

/*
 * Main window whose custom title bar closes or minimizes it.
 */
namespace VoiceChanger {
	using System.Windows;

	public partial class MainWindow : Window {
		public MainWindow() {
			InitializeComponent();
			titleBar.CloseEvent += Close;
			titleBar.HideEvent += () => WindowState = WindowState.Minimized;
		}
	}
}

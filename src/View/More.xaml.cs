namespace VoiceChanger.View {
	using System.Diagnostics;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Navigation;

	/// <summary>
	/// The settings page: save folder, version, sign-in and the other products.
	/// </summary>
	public partial class More : UserControl {
		private readonly UIElement previous;

		public More() {
			InitializeComponent();
			previous = App.Locator.Main.Content;
		}

		// Puts back the screen that the More button replaced.
		private void Back_Click(object sender, RoutedEventArgs e) {
			App.Locator.Main.Content = previous;
		}

		private void Store_RequestNavigate(object sender, RequestNavigateEventArgs e) {
			Process.Start(e.Uri.AbsoluteUri);
			e.Handled = true;
		}
	}
}

/*
 * A window showing customer-service text, which its close handler shuts.
 */
namespace VoiceChanger.View {
	using System.Windows;

	/// <summary>
	/// The customer-service text.
	/// </summary>
	public partial class ComplainWindows : Window {
		public ComplainWindows() {
			InitializeComponent();
		}

		private void Close_Click(object sender, RoutedEventArgs e) {
			Close();
		}
	}
}

namespace VoiceChanger.View {
	using System.Windows;

	/// <summary>
	/// A message with an OK button that closes it.
	/// </summary>
	public partial class Remind : Window {
		public Remind(string message) {
			InitializeComponent();
			messageText.Text = message;
		}

		private void Ok_Click(object sender, RoutedEventArgs e) {
			Close();
		}
	}
}

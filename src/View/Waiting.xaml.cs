namespace VoiceChanger.View {
	using System.Windows;

	/// <summary>
	/// Shown while the changed voice is written, then that it is done.
	/// </summary>
	public partial class Waiting : Window {
		public Waiting() {
			InitializeComponent();
		}
	}
}

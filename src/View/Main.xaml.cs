namespace VoiceChanger.View {
	using System.Windows.Controls;

	/// <summary>
	/// The voice screen: add or record a clip, pick a voice, save the changed voice.
	/// </summary>
	public partial class Main : UserControl {
		public Main() {
			InitializeComponent();
			Drop += (sender, e) => App.Locator.Voice.DropAddFileCmd.Execute(e);
		}
	}
}

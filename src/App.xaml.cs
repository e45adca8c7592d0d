namespace VoiceChanger {
	using System;
	using System.Reflection;
	using System.Windows;
	using VoiceChanger.ViewModel;

	public partial class App : Application {
		/// <summary>
		/// The application resource "Locator" that the bindings use.
		/// </summary>
		public static ViewModelLocator Locator { get; private set; }

		public static Version PackageVersion => Assembly.GetExecutingAssembly().GetName().Version;

		protected override void OnStartup(StartupEventArgs e) {
			// MainViewModel reads the distribution channel when it is built; 0 is no channel.
			AppDomain.CurrentDomain.SetData("ChannelName", 0);
			Locator = (ViewModelLocator)Resources["Locator"];
			base.OnStartup(e);
		}
	}
}

/*
 * A recording window with a VoiceRecordViewModel as its DataContext. When the model raises
 * RecordStop or the user confirms, the window copies the captured file name into FileName and
 * closes. DialogResult is true only if some time was recorded.
 */
namespace VoiceChanger.View {
	using NAudio.Wave;
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using VoiceChanger.ViewModel;

	/// <summary>
	/// VoiceRecord.xaml 的交互逻辑
	/// </summary>
	public partial class VoiceRecord : Window {
		public string FileName{ get; set; }
		public VoiceRecord() {
			InitializeComponent();
			context = new VoiceRecordViewModel();
			DataContext = context;
			context.RecordStop += recordStop;
		}

		private VoiceRecordViewModel context;

		private void recordStop() {
			FileName = context.captureDeviceFileName;
			// A zero RecordTime gives DialogResult false, so the caller can ignore FileName.
			DialogResult = context.RecordTime != TimeSpan.Zero;
			Close();
		}

		private void btnConfirm_Click(object sender, RoutedEventArgs e) {
			FileName = context.captureDeviceFileName;
			DialogResult = context.RecordTime != TimeSpan.Zero;
			Close();
		}
		// 取消
		private void btnCancel_Click(object sender, RoutedEventArgs e) {
			// Closing without setting DialogResult makes ShowDialog return false.
			Close();
		}
	}
}

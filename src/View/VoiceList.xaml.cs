namespace VoiceChanger.View {
	using EasyPay.View;
	using FactoryControl;
	using GalaSoft.MvvmLight.Messaging;
	using HandyControl.Controls;
	using HandyControl.Tools.Extension;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using Common.Core;
	using EasyPay;

	public partial class VoiceList : UserControl {
		private List<TextBlock> textlength;
		public VoiceList() {
			InitializeComponent();
			// Only messages sent with the "CancelReturn" token reach this handler. It unchecks
			// every CustomRadioButton inside this control.
			Messenger.Default.Register<object>(this, "CancelReturn", obj => {
				var all = TreeHelper.GetChildObjects<CustomRadioButton>(this, typeof(CustomRadioButton));
				foreach(var key in all) {
					key.IsChecked = false;
				}
			}, false);

			UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
			UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged += DefaultAccount_CurrentPrivilegeStatusChanged;
			Loaded += VoiceList_Loaded;
		}
		/// <summary>
		/// 窗口加载完成时触发
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void VoiceList_Loaded(object sender, RoutedEventArgs e) {
			// The list is rebuilt on every Loaded; sw reads it, so it must be filled first.
			// OpenVipBtn is not part of it.
			textlength = new List<TextBlock>();
			textlength.Add(text1);
			textlength.Add(text2);
			textlength.Add(text3);
			textlength.Add(text4);
			textlength.Add(text5);
			textlength.Add(text6);
			textlength.Add(text7);
			textlength.Add(text8);
			textlength.Add(text9);
			textlength.Add(text10);
			textlength.Add(text11);
			textlength.Add(text12);
			textlength.Add(text13);
			textlength.Add(text14);
			textlength.Add(text15);
			textlength.Add(text16);
			textlength.Add(text17);
			textlength.Add(text18);

			sw();
		}
		/// <summary>
		/// 该方法会统计出最大的文本类的长度，然后将所有文本类的文字缩小，从而使其不会超出边框
		/// </summary>
		private void sw() {

			// The pairwise loop yields the longest Text length, e.g. lengths 3, 7, 16 give 16.
			// With fewer than two blocks the inner loop never runs and max stays 0. A null Text
			// throws.
			int max = 0;
			for(int z = 0; z < textlength.Count; z++) {
				for(int i = z + 1; i < textlength.Count; i++) {
					if(textlength[z].Text.Length>textlength[i].Text.Length) {
						max = Math.Max(max, textlength[z].Text.Length);
					} else {
						max = Math.Max(max, textlength[i].Text.Length);
					}
				}
			}
			// Longest over 15 gives 8pt, 5 to 15 gives 9pt, and 4 or less keeps the XAML font
			// size. Every block gets the same size.
			if(max > 15) {
				for(int z = 0; z < textlength.Count; z++) {
					textlength[z].FontSize = 8;
				}
			}
			if(15 >= max && max > 4) {
				for(int z = 0; z < textlength.Count; z++) {
					textlength[z].FontSize = 9;

				}
			}


		}

		private void Button_Click(object sender, RoutedEventArgs e) {
			HandyControl.Tools.Extension.DialogExtension.GetResultAsync<object>(HandyControl.Controls.Dialog.Show<EasyPay.View.BuyVIP>());
		}
		/// <summary>
		/// 监测账号登录状态
		/// </summary>
		/// <param name="obj"></param>
		private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj) {
			if(obj == LoginStatus.Logged) {

			}
		}
		/// <summary>
		/// 监测账户付费状态
		/// </summary>
		/// <param name="obj"></param>
		private void DefaultAccount_CurrentPrivilegeStatusChanged(PrivilegeStatus obj) {


		}
		//打开VIP界面
		private void OpenVipBtn_Click(object sender, RoutedEventArgs e) {
			//统计
			NetPower.AnalysisReport.AnalysisReportHelper.Report_OpenVipPage("中间提示打开");

			// Unlike the title bar, this opens the purchase dialog without checking login.
			HandyControl.Tools.Extension.DialogExtension.GetResultAsync<object>(HandyControl.Controls.Dialog.Show<EasyPay.View.BuyVIP>());


		}
	}
}

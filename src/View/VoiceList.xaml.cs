/*
 * A panel of voice choices. On Loaded it collects eighteen labels and sets one shared font size
 * from the longest text among them. A "CancelReturn" message sent through the MvvmLight messenger
 * unchecks every CustomRadioButton in the panel. Two buttons open the BuyVIP dialog, and only
 * OpenVipBtn reports the click to analytics.
 */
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
		private List<TextBlock> textBlocks;
		public VoiceList() {
			InitializeComponent();
			// Any object message sent with the "CancelReturn" token clears the selection, so no
			// voice button stays checked.
			Messenger.Default.Register<object>(this, "CancelReturn", obj => {
				var all = TreeHelper.GetChildObjects<CustomRadioButton>(this, typeof(CustomRadioButton));
				foreach(var radioButton in all) {
					radioButton.IsChecked = false;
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
			// The list is rebuilt on every Loaded; FitTextSize reads it, so it must be filled
			// first. OpenVipBtn is not part of it.
			textBlocks = new List<TextBlock>();
			textBlocks.Add(text1);
			textBlocks.Add(text2);
			textBlocks.Add(text3);
			textBlocks.Add(text4);
			textBlocks.Add(text5);
			textBlocks.Add(text6);
			textBlocks.Add(text7);
			textBlocks.Add(text8);
			textBlocks.Add(text9);
			textBlocks.Add(text10);
			textBlocks.Add(text11);
			textBlocks.Add(text12);
			textBlocks.Add(text13);
			textBlocks.Add(text14);
			textBlocks.Add(text15);
			textBlocks.Add(text16);
			textBlocks.Add(text17);
			textBlocks.Add(text18);

			FitTextSize();
		}
		/// <summary>
		/// 该方法会统计出最大的文本类的长度，然后将所有文本类的文字缩小，从而使其不会超出边框
		/// </summary>
		private void FitTextSize() {

			// Comparing every pair leaves max equal to the longest text length. With fewer than
			// two labels the inner loop never runs and max stays 0.
			int max = 0;
			for(int z = 0; z < textBlocks.Count; z++) {
				for(int i = z + 1; i < textBlocks.Count; i++) {
					if(textBlocks[z].Text.Length>textBlocks[i].Text.Length) {
						max = Math.Max(max, textBlocks[z].Text.Length);
					} else {
						max = Math.Max(max, textBlocks[i].Text.Length);
					}
				}
			}
			// For example, a longest label of 20 characters sets every label to 8, and 10
			// characters sets 9. A length of 4 or less keeps the sizes set in XAML.
			if(max > 15) {
				for(int z = 0; z < textBlocks.Count; z++) {
					textBlocks[z].FontSize = 8;
				}
			}
			if(15 >= max && max > 4) {
				for(int z = 0; z < textBlocks.Count; z++) {
					textBlocks[z].FontSize = 9;

				}
			}


		}

		private void Button_Click(object sender, RoutedEventArgs e) {
			// The dialog result task is discarded, so the click returns without waiting for the
			// purchase view to close.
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

			HandyControl.Tools.Extension.DialogExtension.GetResultAsync<object>(HandyControl.Controls.Dialog.Show<EasyPay.View.BuyVIP>());


		}
	}
}

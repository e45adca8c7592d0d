/*
 * A title-bar control that passes its close, maximize and hide clicks to the host window through
 * CloseEvent, MaxEvent and HideEvent. It also keeps the account area in step with the shared
 * default account. A worker thread shows the login icon and text one second after Loaded, and the
 * account's login and privilege events refresh that area and the VIP button label. Every UI change
 * goes through App.Current.Dispatcher, because these paths run off the UI thread or on whatever
 * thread raised the event.
 */
namespace VoiceChanger.View {
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;

	/// <summary>
	/// Title.xaml 的交互逻辑
	/// </summary>
	public partial class Title : UserControl {
		public event Action CloseEvent;
		public event Action MaxEvent;
		public event Action HideEvent;
		public event Action DoubleClickEvent;
		public Title() {
			InitializeComponent();
			MouseDoubleClick += Title_MouseDoubleClick;
			Loaded += Title_Loaded;
			// These subscriptions are on a shared account object, so the handlers can be called
			// from the account's own thread; that is why each one marshals to the dispatcher.
			EasyPay.UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
			EasyPay.UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged += DefaultAccount_CurrentPrivilegeStatusChanged;
			// Under the UWP environment check, the settings and complaint buttons are collapsed
			// before the control is first shown.
			if (EasyPay.Tool.EnvironmentHelper.IsUWPEnvironment) {
				btnMore.Visibility = Visibility.Collapsed;
				ComplainBtn.Visibility = Visibility.Collapsed;
			}
		}
		/// <summary>
		/// 窗口启动完成时调用
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Title_Loaded(object sender, RoutedEventArgs e) {
			// ShowLoginStatus sleeps for a second, so it runs on a worker thread to keep that pause
			// off the UI thread.
			System.Threading.Thread thread = new System.Threading.Thread(ShowLoginStatus);
			thread.Start();
		}
		/// <summary>
		/// 用户账户状态
		/// </summary>
		private void ShowLoginStatus() {
			System.Threading.Thread.Sleep(1000);

			// Only the Logged status shows the logged-in icon and LoggedinText; every other status
			// falls to the not-logged image and NotLoggedinText.
			if (EasyPay.UserAccountHelper.DefaultAccount.CurrentLoginStatus == EasyPay.LoginStatus.Logged) {
				// Dispatcher.Invoke is synchronous, so the calling thread waits until the brush
				// and text are set.
				App.Current.Dispatcher.Invoke(delegate {
					userbutton.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/Img/personal_logged.png", UriKind.Absolute)));
					Logintext.Text = Application.Current.FindResource("LoggedinText").ToString();
				});
			} else {
				App.Current.Dispatcher.Invoke(delegate {
					userbutton.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/Img/personal.png", UriKind.Absolute)));
					Logintext.Text = Application.Current.FindResource("NotLoggedinText").ToString();
				});
			}
		}
		/// <summary>
		/// 双击
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Title_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
		}
		/// <summary>
		/// 检查账户登录状态
		/// </summary>
		/// <param name="obj"></param>
		private void DefaultAccount_CurrentLoginStatusChanged(EasyPay.LoginStatus obj) {
			App.Current.Dispatcher.Invoke(delegate {
				// A VIP label needs both a non-null User and IsVIP; a null User, as after logout,
				// shows the OpenVip text.
				if (EasyPay.UserAccountHelper.DefaultAccount.User != null && EasyPay.UserAccountHelper.DefaultAccount.User.IsVIP) {
					OpenVipButton.Content = Application.Current.FindResource("Opened").ToString();
				} else {
					OpenVipButton.Content = Application.Current.FindResource("OpenVip").ToString();
				}
			});
			// Here ShowLoginStatus runs on whichever thread raised the event, and that thread is
			// blocked for its one-second pause.
			ShowLoginStatus();
		}
		/// <summary>
		/// 改变用户按钮内容
		/// </summary>
		/// <param name="obj"></param>
		private void DefaultAccount_CurrentPrivilegeStatusChanged(EasyPay.PrivilegeStatus obj) {
			// This repeats the login handler's label logic, but a privilege change does not touch
			// the login icon or text.
			App.Current.Dispatcher.Invoke(delegate {
				if (EasyPay.UserAccountHelper.DefaultAccount.User != null && EasyPay.UserAccountHelper.DefaultAccount.User.IsVIP) {
					OpenVipButton.Content = Application.Current.FindResource("Opened").ToString();
				} else {
					OpenVipButton.Content = Application.Current.FindResource("OpenVip").ToString();
				}
			});
		}

		//关闭
		private void btnClose_Click(object sender, RoutedEventArgs e) {
			// With the null-conditional call, a click does nothing when no host has subscribed.
			CloseEvent?.Invoke();
		}
		//最大化
		private void btnMax_Click(object sender, RoutedEventArgs e) {
			MaxEvent?.Invoke();
		}
		//隐藏
		private void btnHide_Click(object sender, RoutedEventArgs e) {
			HideEvent?.Invoke();
		}
		//反馈
		private void btnEvalution_Click(object sender, RoutedEventArgs e) {
			// Opens a Windows Store review URI through the shell's protocol handler.
			System.Diagnostics.Process.Start("ms-windows-store://review/?ProductId=YOUR_PRODUCT_ID");
		}
		//跳转到设置界面
		private void btnMore_Click(object sender, RoutedEventArgs e) {
			// Each click builds a new More view and swaps it into the main view model's Content.
			App.Locator.Main.Content = new More();
		}
		//账户登录
		private void user_Click(object sender, RoutedEventArgs e) {
			//统计
			NetPower.AnalysisReport.AnalysisReportHelper.Report_ClickLogin();

			// Login status is read right after ShowLoginView returns, and only a Logged result
			// updates the icon here. Other changes arrive through CurrentLoginStatusChanged.
			App.Current.Dispatcher.Invoke(delegate {
				EasyPay.UserAccountHelper.DefaultAccount.ShowLoginView();
				if (EasyPay.UserAccountHelper.DefaultAccount.CurrentLoginStatus == EasyPay.LoginStatus.Logged) {
					userbutton.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/Img/personal_logged.png", UriKind.Absolute)));
					Logintext.Text = Application.Current.FindResource("LoggedinText").ToString();
				}
			});
		}
		private void VIP_Click(object sender, RoutedEventArgs e) {

		}
		//打开VIP界面
		private void OpenVip_Click(object sender, RoutedEventArgs e) {
			//统计
			NetPower.AnalysisReport.AnalysisReportHelper.Report_OpenVipPage("首页打开");

			// With no user, login is shown first and BuyVIP opens only if that login succeeded. A
			// VIP user gets UserInfo and a non-VIP user gets BuyVIP. GetResultAsync is not
			// awaited, so the handler returns at once.
			if (EasyPay.UserAccountHelper.DefaultAccount.User == null) {
				EasyPay.UserAccountHelper.DefaultAccount.ShowLoginView();
				if (EasyPay.UserAccountHelper.DefaultAccount.CurrentLoginStatus == EasyPay.LoginStatus.Logged) {
					HandyControl.Tools.Extension.DialogExtension.GetResultAsync<object>(HandyControl.Controls.Dialog.Show<EasyPay.View.BuyVIP>());
				}
			} else {
				if (EasyPay.UserAccountHelper.DefaultAccount.User.IsVIP) {
					HandyControl.Tools.Extension.DialogExtension.GetResultAsync<object>(HandyControl.Controls.Dialog.Show<EasyPay.View.UserInfo>());
				} else {
					HandyControl.Tools.Extension.DialogExtension.GetResultAsync<object>(HandyControl.Controls.Dialog.Show<EasyPay.View.BuyVIP>());
				}
			}
		}
	}
}

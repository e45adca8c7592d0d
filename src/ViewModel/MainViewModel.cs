/*
 * Main window view model: the constructor shows the main view, subscribes to the default account's
 * login, privilege and VIP purchase events, then starts the default login and collapses the custom
 * service entry under UWP. Account events arrive through the dispatcher and recompute IsLogin from
 * whether a user object exists. VIP purchases are turned into a privilege category and reported.
 * OtherProducts loads on first read from Products.json beside the executable, picks each product's
 * text for the UI language with en-US as fallback, and sets TitleModel as a side effect.
 */
using Common.Core;
using EasyPay;
using EasyPay.Tool;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using HandyControl.Tools.Extension;
using NetPower.AnalysisReport;
using NetPower.Common.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using VoiceChanger.View;

namespace VoiceChanger.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class MainViewModel:ViewModelBase
    {
        /// <summary>
        /// Changed only by the account event handlers, always on the UI thread.
        /// </summary>
        bool islogin = false;
        public bool IsLogin
        {
            get { return islogin; }
            set { islogin = value; RaisePropertyChanged("IsLogin"); }
        }
        string version = App.PackageVersion.ToString();
        public string Version
        {
            get { return version; }
            set { version = value; RaisePropertyChanged("Version"); }
        }

        /// <summary>
        /// Visible by default; the constructor collapses it when running as a UWP package.
        /// </summary>
        private Visibility customServiceVisibility = Visibility.Visible;
        public Visibility CustomServiceVisibility
        {
            get
            {
                return customServiceVisibility;
            }
            set
            {
                customServiceVisibility = value;
                RaisePropertyChanged("CustomServiceVisibility");
            }
        }

        private RelayCommand _loginCommand;
        public RelayCommand LoginCommand
        {
            get
            {
                // Created on first read and reused after that, unless the setter replaces it.
                if (_loginCommand == null) _loginCommand = new RelayCommand(
                    () => LoginMethod());
                return _loginCommand;
            }
            set { _loginCommand = value; }
        }

        private RelayCommand _complainCommand;
        public RelayCommand ComplainCommand
        {
            get
            {
                if (_complainCommand == null) _complainCommand = new RelayCommand(() =>
                Complain()
                , false);
                return _complainCommand;
            }
            set { _complainCommand = value; }
        }

        public MainViewModel()
        {

            Content = new View.Main();
            // "ChannelName" must already hold a boxed int in the AppDomain data; a missing entry
            // makes this unboxing cast throw.
            var channelid = (int)AppDomain.CurrentDomain.GetData("ChannelName");

            // Handlers are attached before the login call below, so status changes raised by that
            // login reach them.
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged += DefaultAccount_CurrentPrivilegeStatusChanged;
            UserAccountHelper.DefaultAccount.VipPurchased += DefaultAccount_VipPurchased;
            // Called without awaiting, so the constructor returns before login completes and
            // IsLogin is updated later by the events.
            UserAccountHelper.DefaultAccount.DefaultUserLoginAsync(true);


            if (EasyPay.Tool.EnvironmentHelper.IsUWPEnvironment)
            {
                CustomServiceVisibility = Visibility.Collapsed;
            }
        }
        public void LoginMethod()
        {
            UserAccountHelper.DefaultAccount.ShowLoginView();
        }
        private void DefaultAccount_VipPurchased(int price, string unit, int kind, string channel, string orderNo, bool isSuc)
        {
            // Stays Nul for any kind other than 1, 3, 12 or 13; for example kind 3 becomes VipYear
            // and kind 2 is reported as Nul.
            var privilegeCategory = PrivilegeCategory.Nul;

            if (kind == 1)
            {
                privilegeCategory = PrivilegeCategory.VipBefull;
            }
            if (kind == 3)
            {
                privilegeCategory = PrivilegeCategory.VipYear;
            }
            if (kind == 12)
            {
                privilegeCategory = PrivilegeCategory.VipOnce1;
            }
            if (kind == 13)
            {
                privilegeCategory = PrivilegeCategory.VipOnce2;
            }

            // Every purchase event is reported, failed ones included, because isSuc is passed
            // through rather than checked.
            AnalysisReportHelper.Report_VipBuy(privilegeCategory, price, unit, channel, orderNo, isSuc, "直接购买");

        }

        /// <summary>
        /// Maps a channel id to a two-letter code, e.g. 16 gives "WH"; ids 5, 6 and any unlisted id
        /// fall through to an empty string.
        /// </summary>
        private string ChangedChannelName(int channelId)
        {
            switch (channelId)
            {
                case 3:
                    return "WT";
                case 4:
                    return "WL";
                case 2:
                    return "WQ";
                case 1:
                    return "WO";
                case 7:
                    return "WK";
                case 16:
                    return "WH";
                case 5:
                    break;
                case 6:
                    break;
            }
            return "";
        }
        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            // Only the Login status updates IsLogin; any other status leaves it as it was.
            if (obj == LoginStatus.Login)
            {
                // Invoke blocks the raising thread until the UI thread has set the bound property.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsLogin = UserAccountHelper.DefaultAccount.User != null;
                });
            }
        }
        private void DefaultAccount_CurrentPrivilegeStatusChanged(PrivilegeStatus obj)
        {
            // Unlike the login handler, every privilege status recomputes IsLogin.
            Application.Current.Dispatcher.Invoke(() =>
            {
                IsLogin = UserAccountHelper.DefaultAccount.User != null;
            });

        }


        UIElement content;
        public UIElement Content
        {
            get
            {
                return content;
            }

            set
            {
                // Set raises PropertyChanged only when the new element differs from the current
                // one.
                Set(ref content, value);
            }
        }
        /// <summary>
        /// 其他产品
        /// </summary>
        private ObservableCollection<Product> otherProducts;
        public ObservableCollection<Product> OtherProducts
        {
            get
            {
                // The first read loads from disk, so a missing or malformed Products.json throws
                // out of this getter.
                if (otherProducts == null)
                    InitLoadOtherProducts();

                return otherProducts;
            }

            set
            {
                Set(ref otherProducts, value);
            }
        }
        private TitleModel titleModel;
        public TitleModel TitleModel
        {
            get { return titleModel; }
            set { Set(ref titleModel, value); }
        }
        private void Complain()
        {
            // Modal, owned by the main window and centred on it; ShowDialog blocks until the
            // dialog closes.
            ComplainWindows complainWindows = new ComplainWindows();
            complainWindows.Owner = App.Current.MainWindow;
            complainWindows.ShowInTaskbar = false;
            complainWindows.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            complainWindows.ShowDialog();
        }
        public void InitLoadOtherProducts()
        {
            string configJson = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Products.json"));
            List<ProductModel> productInfoModels = JsonConvert.DeserializeObject<List<ProductModel>>(configJson);

            string lang = LanguageHelper.GetLanguage(LanguageHelper.Getlanguage);
            TitleModel = ProductService.GetTitleModel(lang);

            List<string> supportLanguages = new List<string>()
            {
                "zh-CN",
                "ja-JP",
                "ko-KR",
                "ru-RU",
                "fr-FR",
                "de-DE",
                "th-TH",
                "vi-VN",
                "es-ES",
                "pt-PT",
                "en-US"
            };

            // Widens a language prefix to the first full culture name in list order that starts
            // with it, e.g. "pt" gives "pt-PT"; Find gives null when nothing matches.
            lang = supportLanguages.Find(item => item.StartsWith(lang));
            List<Product> list = new List<Product>();
            foreach (var item in productInfoModels)
            {


                ProductInformationModel productInformationModel = null;
                // Any product without the chosen language must carry an "en-US" entry, or the
                // indexer below fails.
                if (item.MultiLanguageDictionary.Keys.Contains(lang))
                {
                    productInformationModel = item.MultiLanguageDictionary[lang];
                }
                else
                    productInformationModel = item.MultiLanguageDictionary["en-US"];


                list.Add(new Product
                {
                    Title = productInformationModel.DisplayName,
                    Description = productInformationModel.Description,
                    StoreAddresss = item.ProductHyperLink,
                    Image = item.ThumbBitmapSource
                });

            }
            // Replacing the whole collection through the setter notifies bindings once instead of
            // once per item.
            OtherProducts = new ObservableCollection<Product>(list);


        }
    }
}

// Stand-in for Common.Core, the maker's shared helpers, which no registry serves: a working
// replacement for the visual tree search, the string and language look-ups, the settings file,
// opening a file's folder, and the product models read from Products.json.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Common.Core
{
    public static class TreeHelper
    {
        /// <summary>
        /// Every descendant of the given type in the visual tree below obj.
        /// </summary>
        public static List<T> GetChildObjects<T>(DependencyObject obj, Type typename) where T : DependencyObject
        {
            var found = new List<T>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child is T match && typename.IsInstanceOfType(child))
                {
                    found.Add(match);
                }
                found.AddRange(GetChildObjects<T>(child, typename));
            }
            return found;
        }
    }

    public static class LanguageHelper
    {
        private static readonly string[] SupportedLanguages = { "zh", "ja", "ko", "ru", "fr", "de", "th", "vi", "es", "pt", "en" };

        /// <summary>
        /// The string under key in the application's resources.
        /// </summary>
        public static string GetValue(string key)
        {
            return Application.Current.TryFindResource(key) as string;
        }

        /// <summary>
        /// The user's UI language, such as "pt-BR".
        /// </summary>
        public static string Getlanguage => CultureInfo.CurrentUICulture.Name;

        /// <summary>
        /// The two-letter language of name where it is supported, else "en".
        /// </summary>
        public static string GetLanguage(string name)
        {
            string language = name.Split('-')[0].ToLowerInvariant();
            return Array.IndexOf(SupportedLanguages, language) >= 0 ? language : "en";
        }
    }

    public class BinaryFile
    {
        public string Path { get; set; }
    }

    public static class OpenFileHelper
    {
        public static void Save(string path, BinaryFile file)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(file.Path);
            }
        }

        /// <summary>
        /// Null when the file is absent or can't be read.
        /// </summary>
        public static BinaryFile Load(string path)
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(path)))
                {
                    return new BinaryFile { Path = reader.ReadString() };
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// Opens Explorer on the file's folder with the file selected; nothing for an empty path.
        /// </summary>
        public static void OpenFileLocation(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            Process.Start("explorer.exe", "/select,\"" + file + "\"");
        }
    }

    public class ProductInformationModel
    {
        public string DisplayName { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// One entry of Products.json.
    /// </summary>
    public class ProductModel
    {
        /// <summary>
        /// Language name, such as "en-US", to the product's name and description in it.
        /// </summary>
        public Dictionary<string, ProductInformationModel> MultiLanguageDictionary { get; set; }

        public string ProductHyperLink { get; set; }

        /// <summary>
        /// The thumbnail's path, relative to the program's folder.
        /// </summary>
        public string Thumb { get; set; }

        public BitmapSource ThumbBitmapSource => new BitmapImage(new Uri(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Thumb)));
    }

    public class Product
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public string StoreAddresss { get; set; }

        public ImageSource Image { get; set; }
    }

    public class TitleModel
    {
        public string Title { get; set; }
    }

    public static class ProductService
    {
        /// <summary>
        /// The heading of the product list. It comes from the application's string dictionary,
        /// which is in the language that the program ships with.
        /// </summary>
        public static TitleModel GetTitleModel(string lang)
        {
            return new TitleModel { Title = LanguageHelper.GetValue("OtherProductsTitle") };
        }
    }
}

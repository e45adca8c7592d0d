using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace VoiceChanger.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // The provider must be set before any GetInstance call below.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // SimpleIoc hands back one shared instance per registered type, so Main and Voice
            // always return the same objects.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<VoiceViewModel>();
        }

        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public VoiceViewModel Voice
        {
            get
            {
                return ServiceLocator.Current.GetInstance<VoiceViewModel>();
            }
        }
        /// <summary>
        /// Cleans up all the resources.
        /// </summary>
        public static void Cleanup()
        {
        }
    }
}

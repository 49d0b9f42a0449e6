/*
 * Registers the subject repository and five view models in the shared SimpleIoc container when the
 * locator is constructed, then hands them out through properties. The constructor must run before
 * any property is read, because it points ServiceLocator at SimpleIoc.Default and performs the
 * registrations. The repository class is decided once: by design mode, and outside design mode by
 * the configuration's database setting.
 */
using Quavelix.Domain.Configuration;
using Quavelix.Domain.Repositories;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace Quavelix.Domain.ViewModels
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Passes through MvvmLight's static design-mode flag, so it can be read without an
        /// instance.
        /// </summary>
        public static bool IsInDesignModeStatic
        {
            get { return GalaSoft.MvvmLight.ViewModelBase.IsInDesignModeStatic; }
        }

        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // This must come first, because every property getter below resolves through
            // ServiceLocator.Current, which uses this provider.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            if (GalaSoft.MvvmLight.ViewModelBase.IsInDesignModeStatic)
            {
                // Each registration is guarded because SimpleIoc.Default is shared across the
                // whole process. A second locator keeps whatever was registered first, so a later
                // configuration change does not swap the repository.
                if (!SimpleIoc.Default.IsRegistered<ISubjectViewModelRepository>())
                {
                    SimpleIoc.Default.Register<ISubjectViewModelRepository, DesignSubjectViewModelRepository>();
                }
            }
            else
            {
                if (!SimpleIoc.Default.IsRegistered<ISubjectViewModelRepository>())
                {
                    // This flag is read only at registration time: the XML repository is chosen
                    // when it is set, the other repository otherwise.
                    if (ConfigurationManager.Instance.IsXmlDatabase)
                    {
                        SimpleIoc.Default.Register<ISubjectViewModelRepository, XmlSubjectViewModelRepository>();
                    }
                    else
                    {
                        SimpleIoc.Default.Register<ISubjectViewModelRepository, SubjectViewModelRepository>();
                    }
                }
            }

            if (!SimpleIoc.Default.IsRegistered<ErrorViewModel>())
            {
                SimpleIoc.Default.Register<ErrorViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<MainViewModel>())
            {
                SimpleIoc.Default.Register<MainViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<NewSubjectViewModel>())
            {
                SimpleIoc.Default.Register<NewSubjectViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<ModifyNotesViewModel>())
            {
                SimpleIoc.Default.Register<ModifyNotesViewModel>();
            }

            if (!SimpleIoc.Default.IsRegistered<WelcomeViewModel>())
            {
                SimpleIoc.Default.Register<WelcomeViewModel>();
            }
        }

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel MainViewModel
        {
            // SimpleIoc creates the default instance on the first request and returns that same
            // instance afterwards, so all bindings share one view model.
            get { return ServiceLocator.Current.GetInstance<MainViewModel>(); }
        }

        /// <summary>
        /// Gets the New Subject property.
        /// </summary>
        public NewSubjectViewModel NewSubjectViewModel
        {
            get { return ServiceLocator.Current.GetInstance<NewSubjectViewModel>(); }
        }

        /// <summary>
        /// Gets the Modify Notes property.
        /// </summary>
        public ModifyNotesViewModel ModifyNotesViewModel
        {
            get { return ServiceLocator.Current.GetInstance<ModifyNotesViewModel>(); }
        }

        /// <summary>
        /// Gets the Welcome property.
        /// </summary>
        public WelcomeViewModel WelcomeViewModel
        {
            get { return ServiceLocator.Current.GetInstance<WelcomeViewModel>(); }
        }

        /// <summary>
        /// Gets the Error property.
        /// </summary>
        public ErrorViewModel ErrorViewModel
        {
            get { return ServiceLocator.Current.GetInstance<ErrorViewModel>(); }
        }
    }
}

namespace PassMate
{
    using aFx;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using PassMate.Services;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Navigation;
    
    /// <summary>
    /// Provides easy access to the root frame of the Phone Application.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Data.
        /// </summary>
        private static MainViewModel viewModel = null;

        /// <summary>
        /// Account service.
        /// </summary>
        private static IAccountService _accountService;

        /// <summary>
        /// Context to pass for view models.
        /// </summary>
        private static object _viewModelContext;

        /// <summary>
        /// Main view model for the phone.
        /// </summary>
        public static MainViewModel ViewModel
        {
            // Return the instance or create one.
            get
            {
                // Delay creation of the view model until necessary.
                if (viewModel == null)
                {
                    // The first read builds the model, which immediately loads data from
                    // AccountService and subscribes to its account changes.
                    viewModel = new MainViewModel(AccountService);
                }

                return viewModel;
            }
        }

        /// <summary>
        /// Gets the account service.
        /// </summary>
        public static IAccountService AccountService
        {
            get
            {
                // This is one shared instance. MainViewModel and PinUnlockControl both read it, so
                // they see the same lock state and accounts.
                if (_accountService == null)
                {
                    _accountService = new PinEncryptedAccountService();
                }

                return _accountService;
            }
        }

        /// <summary>
        /// Dark icons.
        /// </summary>
        private static List<BitmapImage> _smallDarkIcons;

        /// <summary>
        /// Gets small dark icons.
        /// </summary>
        public static IEnumerable<BitmapImage> SmallIcons
        {
            // The position of each image in this list is the icon id that accounts store, because
            // MainViewModel resolves an id with ElementAt(id). Reordering or inserting entries
            // changes the icon of saved accounts, so new icons go at the end. The list is built on
            // first read and reused after that.
            get
            {
                // Return image list if exist.
                if (_smallDarkIcons != null)
                {
                    return _smallDarkIcons;
                }

                // Create image list.
                _smallDarkIcons = new List<BitmapImage>()
                    {
                        new BitmapImage(new Uri("/Images/Key73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Padlock73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/CreditCard73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Bank73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Money73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Gear73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Email73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Home73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Info73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Laptop73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Star73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Telephone73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/WP73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/World73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Airplane73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Alarm73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Book73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Camera73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Coffee73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Database73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Facebook73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Folder73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Food73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Graph73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Map73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Music73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Notes73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Pencil73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Skype73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Twitter73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/WiFi73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Windows73x73-Dark.png", UriKind.Relative)),
                        new BitmapImage(new Uri("/Images/Dropbox73x73-Dark.png", UriKind.Relative))
                    };

                // Return finished icon list.
                return _smallDarkIcons;
            }
        }
        
        /// <summary>
        /// View model to context.
        /// </summary>
        /// <returns>Object.</returns>
        public static object GetViewModelContext()
        {
            // This is a one-shot handoff. Reading clears the value, so a second read returns null
            // until SetViewModelContext is called again.
            var context = _viewModelContext;
            _viewModelContext = null;
            return context;
        }

        /// <summary>
        /// Sets a view model context.
        /// </summary>
        /// <param name="context">Object.</param>
        public static void SetViewModelContext(object context)
        {
            // A later call overwrites a context that was never read, so the last set wins.
            _viewModelContext = context;
        }

        /// <summary>
        /// Gets the Phone Application's root frame.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization.
            InitializeComponent();

            // Phone-specific initialization.
            InitializePhoneApplication();

            // Show graphics profiling information while debugging.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Disable the application idle detection by setting the UserIdleDetectionMode property of the
                // application's PhoneApplicationService object to Disabled.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        /// <summary>
        /// App launch.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Args.</param>
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        /// <summary>
        /// App activated.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Args.</param>
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Removing the handler before adding it leaves exactly one attached.
            // RootFrame_Navigating may already have removed itself, and removing a handler that is
            // not attached does nothing, so activation always re-arms the first MainPage check.
            RootFrame.Navigating -= new NavigatingCancelEventHandler(RootFrame_Navigating);
            RootFrame.Navigating += new NavigatingCancelEventHandler(RootFrame_Navigating);
        }

        /// <summary>
        /// App deactivated.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Save data.
            AccountService.Save();
        }

        /// <summary>
        /// App closing.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Save data.
            AccountService.Save();
        }

        /// <summary>
        /// Code to execute if a navigation fails.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Without a debugger attached, a failed navigation is silently ignored.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger.
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Code to execute on Unhandled Exceptions.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Setting Handled keeps the app running, so every unhandled exception ends on the
            // error page instead of closing the app.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger.
                System.Diagnostics.Debugger.Break();
            }

            // Handle error and redirect to error page.
            e.Handled = true;
            
            // Reading ViewModel here creates the model and the account service if they do not
            // exist yet. The error page reads the wrapped exception from this property.
            ViewModel.ErrorPageException = new SerializableException(e.ExceptionObject);
            // Setting Source navigates the frame, so this goes through RootFrame_Navigating like
            // any other navigation.
            RootFrame.Source = new Uri("/Views/ErrorPage.xaml", UriKind.Relative);
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The handlers below are attached only once, even if this method is called again.
            if (phoneApplicationInitialized)
            {
                return;
            }

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            // This handler assigns RootVisual on the first completed navigation and then removes
            // itself.
            RootFrame.Navigated += new NavigatedEventHandler(CompleteInitializePhoneApplication);

            // Handle navigation failures
            RootFrame.NavigationFailed += new NavigationFailedEventHandler(RootFrame_NavigationFailed);

            // Access to pin screen.
            RootFrame.Navigating += new NavigatingCancelEventHandler(RootFrame_Navigating);

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        /// <summary>
        /// Root frame navigation.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void RootFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Check for password initialization, if not, redirect to setup screen.
            if (e.Uri.ToString().Contains("/MainPage.xaml"))
            {
                // If service pin is not set, redirect to pin setup
                if (!AccountService.IsLockDefined)
                {
                    // Careful about re-entrancy!
                    e.Cancel = true;
                    // Starting a navigation inside a Navigating handler would re-enter it, so this
                    // one is cancelled and the redirect is queued for a later dispatcher pass.
                    // Only a URI containing "/MainPage.xaml" is checked. The handler then removes
                    // itself whether or not it redirected, so the check runs once per launch or
                    // activation.
                    RootFrame.Dispatcher.BeginInvoke(() => RootFrame.Navigate(new Uri("/Views/PinSetupPage.xaml", UriKind.Relative)));
                }

                // Remove the event.
                RootFrame.Navigating -= new NavigatingCancelEventHandler(RootFrame_Navigating);
            }
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
            {
                // The comparison avoids reassigning RootVisual when it already holds the frame.
                RootVisual = RootFrame;
            }

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= new NavigatedEventHandler(CompleteInitializePhoneApplication);
        }

        #endregion
    }
}

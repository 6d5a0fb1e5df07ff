/*
 * Hosts the main panorama, bound to the shared App.ViewModel, and steers the user around it. A
 * one-shot first-visit flag is set only on a fresh launch. If there are no accounts when the
 * account service finishes loading, or when the page is reached with FirstTimeIn=1, the panorama
 * opens on its second item and the application bar is expanded; either path clears the flag.
 * Jump-list group views get a flip-in and flip-out animation, and the open selector is kept so the
 * close can be animated and finished later. Recent buttons and list taps open the detail page with
 * the account Id in the query string, and the add button opens the add page.
 */
namespace PassMate
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using PassMate.Models;

    public partial class MainPage : BasePhoneApplicationPage
    {
        /// <summary>
        /// True only when the app was started by a fresh launch rather than resumed, and only until
        /// the first of the two first-visit checks has run; both checks clear it.
        /// </summary>
        private bool _firstTimeIn;
        /// <summary>
        /// The jump list whose group view is open. It is set when the view opens and cleared once
        /// the closing animation ends, so leaving the page can still close it.
        /// </summary>
        private LongListSelector currentSelector;

        /// <summary>
        /// Constructor
        /// </summary>
        public MainPage()
        {
            this.InitializeComponent();

            this.DataContext = App.ViewModel;
            this.RegisterViewModel(App.ViewModel);

            this._firstTimeIn = PhoneApplicationService.Current.StartupMode == StartupMode.Launch;
            // The service is reached through App rather than owned by the page, so this
            // subscription stays attached until OnNavigatedFrom removes it on back navigation.
            App.AccountService.LoadingComplete += AccountService_LoadingComplete;
            this.Loaded += new RoutedEventHandler(this.MainPage_Loaded);
        }

        /// <summary>
        /// Runs when the account service finishes loading. On a fresh launch with no accounts, the
        /// panorama item at index 1 is shown first and the app bar is expanded. The flag is cleared
        /// either way, so this happens at most once per launch.
        /// </summary>
        private void AccountService_LoadingComplete(object sender, EventArgs e)
        {
            if (_firstTimeIn && App.ViewModel.AllItems.Count == 0 && null != this.Panorama && null != this.Panorama.Items && this.Panorama.Items.Count > 0)
            {
                this.Panorama.DefaultItem = this.Panorama.Items[1];
                this.ApplicationBar.Mode = ApplicationBarMode.Default;
            }

            _firstTimeIn = false;
        }

        /// <summary>
        /// Chooses the light or dark background image by reading the PhoneLightThemeVisibility
        /// theme resource; the two branches differ only in the image Uri.
        /// </summary>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Use the light background for the light theme.
            if (((Visibility)this.Resources["PhoneLightThemeVisibility"]) == Visibility.Visible)
            {
                System.Windows.Media.Imaging.BitmapImage backgroundImageWhisker = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/WhiskersPanoramaBackground-Light.png", UriKind.Relative));
                System.Windows.Media.ImageBrush backgroundWhiskerBrush = new System.Windows.Media.ImageBrush();
                backgroundWhiskerBrush.ImageSource = backgroundImageWhisker;
                this.Panorama.Background = backgroundWhiskerBrush;
            }
            else
            {
                System.Windows.Media.Imaging.BitmapImage backgroundImageWhisker = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/WhiskersPanoramaBackground.png", UriKind.Relative));
                System.Windows.Media.ImageBrush backgroundWhiskerBrush = new System.Windows.Media.ImageBrush();
                backgroundWhiskerBrush.ImageSource = backgroundImageWhisker;
                this.Panorama.Background = backgroundWhiskerBrush;
            }
        }

        /// <summary>
        /// Second route into the first-visit check, driven by the FirstTimeIn query value. Only the
        /// exact string "1" switches the panorama, but the mere presence of the key clears the
        /// flag: for example, FirstTimeIn=0 stops any later LoadingComplete from switching it.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            string launchType = string.Empty;
            if (this.NavigationContext.QueryString.TryGetValue("FirstTimeIn", out launchType))
            {
                if (string.Compare("1", launchType) == 0
                    && _firstTimeIn
                    && App.ViewModel.AllItems.Count == 0
                    && null != this.Panorama
                    && null != this.Panorama.Items
                    && this.Panorama.Items.Count > 0)
                {
                    this.Panorama.DefaultItem = this.Panorama.Items[1];
                    this.ApplicationBar.Mode = ApplicationBarMode.Default;
                }

                _firstTimeIn = false;
            }
        }

        /// <summary>
        /// Closes any open group view before the page is left, so it is not carried over onto the
        /// next page.
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            if (this.currentSelector != null)
            {
                this.currentSelector.CloseGroupView();
            }
            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Unsubscribes only on back navigation, when this page leaves the stack; on forward
            // navigation the page stays in the back stack and keeps listening.
            if (e.NavigationMode == NavigationMode.Back)
            {
                App.AccountService.LoadingComplete -= AccountService_LoadingComplete;
            }
        }

        /// <summary>
        /// Builds the open animation. Every item in the group view gets a RotationX keyframe
        /// animation on its projection, running from -60 to 0 degrees over 125 ms with a quadratic
        /// ease-out, and all of them start together in one storyboard. Items that have no generated
        /// container, or whose first visual child is not a ListBoxItem, are skipped.
        /// </summary>
        private void LongListSelector_GroupViewOpened(object sender, GroupViewOpenedEventArgs e)
        {
            // Remembered so the closing handler and OnNavigatingFrom can reach this selector.
            this.currentSelector = sender as LongListSelector;

            IEasingFunction easing =
                    new QuadraticEase
                    {
                        EasingMode = EasingMode.EaseOut
                    };

            Storyboard sb = new Storyboard();

            ItemsControl itemsControl = e.ItemsControl;
            foreach (object item in itemsControl.Items)
            {
                UIElement container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                if (container != null)
                {
                    ListBoxItem listBoxItem = VisualTreeHelper.GetChild(container, 0) as ListBoxItem;
                    if (listBoxItem != null)
                    {
                        DoubleAnimationUsingKeyFrames da = new DoubleAnimationUsingKeyFrames();
                        EasingDoubleKeyFrame kf1 = new EasingDoubleKeyFrame
                        {
                            KeyTime = TimeSpan.FromMilliseconds(0),
                            Value = -60,
                            EasingFunction = easing
                        };
                        EasingDoubleKeyFrame kf2 = new EasingDoubleKeyFrame
                        {
                            KeyTime = TimeSpan.FromMilliseconds(125),
                            Value = 0.0,
                            EasingFunction = easing
                        };

                        da.KeyFrames.Add(kf1);
                        da.KeyFrames.Add(kf2);

                        Storyboard.SetTargetProperty(da, new PropertyPath(PlaneProjection.RotationXProperty));
                        Storyboard.SetTarget(da, listBoxItem.Projection);
                        sb.Children.Add(da);
                    }
                }
            }

            sb.Begin();
        }

        /// <summary>
        /// Cancels the normal close so the items can animate out first. The work is deferred with
        /// BeginInvoke: it scrolls to the chosen group, if there is one, then rotates each item
        /// from 0 to -60 degrees, the reverse of the open animation.
        /// </summary>
        private void LongListSelector_GroupViewClosing(object sender, GroupViewClosingEventArgs e)
        {
            e.Cancel = true;

            Dispatcher.BeginInvoke(() =>
            {
                if (e.SelectedGroup != null)
                {
                    this.currentSelector.ScrollToGroup(e.SelectedGroup);
                }

                IEasingFunction easing =
                        new QuadraticEase
                        {
                            EasingMode = EasingMode.EaseOut
                        };

                Storyboard sb = new Storyboard();

                ItemsControl itemsControl = e.ItemsControl;
                foreach (object item in itemsControl.Items)
                {
                    UIElement container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                    if (container != null)
                    {
                        ListBoxItem listBoxItem = VisualTreeHelper.GetChild(container, 0) as ListBoxItem;
                        if (listBoxItem != null)
                        {
                            DoubleAnimationUsingKeyFrames da = new DoubleAnimationUsingKeyFrames();
                            EasingDoubleKeyFrame kf1 = new EasingDoubleKeyFrame
                            {
                                KeyTime = TimeSpan.FromMilliseconds(0),
                                Value = 0.0,
                                EasingFunction = easing
                            };
                            EasingDoubleKeyFrame kf2 = new EasingDoubleKeyFrame
                            {
                                KeyTime = TimeSpan.FromMilliseconds(125),
                                Value = -60,
                                EasingFunction = easing
                            };

                            da.KeyFrames.Add(kf1);
                            da.KeyFrames.Add(kf2);

                            Storyboard.SetTargetProperty(da, new PropertyPath(PlaneProjection.RotationXProperty));
                            Storyboard.SetTarget(da, listBoxItem.Projection);
                            sb.Children.Add(da);
                        }
                    }
                }

                // The real close happens only here, after the items have finished turning away,
                // and the stored selector is then released.
                sb.Completed += (s, args) =>
                {
                    if (this.currentSelector != null)
                    {
                        this.currentSelector.CloseGroupView();
                        this.currentSelector = null;
                    }
                };

                sb.Begin();
            });        
        }

        /// <summary>
        /// The button's Tag holds the account Id and is formatted straight into the detail page
        /// query; for example, a Tag of 7 gives /Views/DetailPage.xaml?Id=7.
        /// </summary>
        private void RecentButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (null != btn)
            {
                object tag = btn.Tag;

                string navUrl = string.Format("/Views/DetailPage.xaml?Id={0}", tag);

                this.NavigationService.Navigate(new Uri(navUrl, UriKind.Relative));
            }
        }

        /// <summary>
        /// Expands the application bar when arriving at the panorama item whose header is "all" and
        /// minimises it when leaving that item. Moves between any other items leave the mode
        /// unchanged. The change is queued on the dispatcher rather than made inside the event.
        /// </summary>
        private void Panorama_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            PanoramaItem nextPanoramaItem = e.AddedItems[0] as PanoramaItem;
            PanoramaItem prevPanoramaItem = e.RemovedItems[0] as PanoramaItem;

            Dispatcher.BeginInvoke(() =>
            {
                if (null != nextPanoramaItem && string.Compare("all", nextPanoramaItem.Header.ToString()) == 0)
                {
                    this.ApplicationBar.Mode = ApplicationBarMode.Default;
                }
                else if (null != prevPanoramaItem && string.Compare("all", prevPanoramaItem.Header.ToString()) == 0)
                {
                    this.ApplicationBar.Mode = ApplicationBarMode.Minimized;
                }
            });
        }

        private void ApplicationBarAddIconButton_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/Views/Add/AddPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Opens the detail page for the account selected in the tapped jump list; a tap that
        /// leaves no Account selected does nothing.
        /// </summary>
        private void LongListSelector_Tap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            Microsoft.Phone.Controls.LongListSelector selector = sender as Microsoft.Phone.Controls.LongListSelector;
            if (null != selector)
            {
                Account selectedAccount = selector.SelectedItem as Account;
                if (null != selectedAccount)
                {
                    string navUrl = string.Format("/Views/DetailPage.xaml?Id={0}", selectedAccount.Id);

                    this.NavigationService.Navigate(new Uri(navUrl, UriKind.Relative));
                }
            }
        }
    }
}

/*
 * Runs a PIN keypad that builds a hidden PIN one key at a time and asks PinUnlockViewModel to
 * unlock once it reports the PIN complete. The view model is bound as DataContext and replaced on
 * every Loaded. Unloaded releases the key-tap sound and cleans up the view model. A one-shot
 * LayoutUpdated handler switches the background image and key styles for the light theme, and a
 * gesture listener plays the tap sound.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using PassMate.ViewModels;

namespace PassMate.Controls
{
    public partial class PinUnlockControl : UserControl
    {
        /// <summary>
        /// Replaced on each Loaded; the constructor's instance only serves until the first load.
        /// </summary>
        private PinUnlockViewModel _vm;
        private SoundEffect _effect;
        /// <summary>
        /// Created in Loaded outside the designer and disposed together with _effect in Unloaded;
        /// while it is null no sound is played.
        /// </summary>
        private SoundEffectInstance _effectInstance;

        public PinUnlockControl()
        {
            InitializeComponent();

            _vm = new PinUnlockViewModel(App.AccountService);
            DataContext = _vm;

            LayoutUpdated += new EventHandler(PinUnlockControl_LayoutUpdated);
            Loaded += new RoutedEventHandler(PinUnlockControl_Loaded);
            Unloaded += new RoutedEventHandler(PinUnlockControl_Unloaded);
        }

        /// <summary>
        /// Removes itself at the end, so the theme check runs on the first layout pass only;
        /// removing with a new delegate works because delegates compare by target and method.
        /// </summary>
        private void PinUnlockControl_LayoutUpdated(object sender, EventArgs e)
        {
            if (!DesignerProperties.IsInDesignTool)
            {
                Visibility lightThemeVisibility = (Visibility)this.Resources["PhoneLightThemeVisibility"];
                // Only the light theme changes anything here; in the dark theme the XAML defaults
                // stay.
                if (lightThemeVisibility == Visibility.Visible)
                {
                    BackgroundImage.Source = new BitmapImage(new Uri("/Images/Whiskers173x173Light.png", UriKind.Relative));
                    Keypad.Style = this.Resources["KeypadStyleLight"] as Style;

                    Style adjustedButtonStyle = this.Resources["ButtonStyleLight"] as Style;
                    // Only direct children of Digits that are buttons get the light style; other
                    // elements are skipped.
                    foreach (var child in this.Digits.Children)
                    {
                        Button descendantButton = child as Button;
                        if (descendantButton != null)
                        {
                            descendantButton.Style = adjustedButtonStyle;
                        }
                    }
                }
            }

            LayoutUpdated -= new EventHandler(PinUnlockControl_LayoutUpdated);
        }

        private void PinUnlockControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unloaded cleans up the view model, so each load takes a new one.
            _vm.Cleanup();
            _vm = new PinUnlockViewModel(App.AccountService);
            DataContext = _vm;

            if (!DesignerProperties.IsInDesignTool)
            {
                // When using XNA sound effects in a Silverlight application,
                // call FrameworkDispatcher.Update to update state periodically
                // to enable buffer management and other events

                var stream = TitleContainer.OpenStream("Controls/KbdKeyTap.wav");
                _effect = SoundEffect.FromStream(stream);
                stream.Dispose();
                FrameworkDispatcher.Update(); // Do this once only.
                _effectInstance = _effect.CreateInstance();
                _effectInstance.IsLooped = false;
            }
        }

        private void PinUnlockControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_effectInstance != null)
            {
                _effectInstance.Dispose();
                _effectInstance = null;
                // _effect is disposed only when an instance exists, which matches Loaded creating
                // both together.
                _effect.Dispose();
            }

            _vm.Cleanup();
        }

        /// <summary>
        /// Resets the prompt and clears the displayed PIN on the text box directly, without going
        /// through the view model's HiddenPin.
        /// </summary>
        public void ParentPageIsNavigatedFrom()
        {
            this.Message.Text = "enter your pin";
            this.Message.Opacity = 1.0;
            this.HiddenPin.Text = string.Empty;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button key = sender as Button;
            if (key != null)
            {
                // Each key carries its digit or the word Backspace in Tag, so every key needs a
                // Tag.
                if (key.Tag.ToString().CompareTo("Backspace") == 0)
                {
                    // Deleting the last digit, or pressing backspace on an empty PIN, clears it
                    // and shows the prompt again; for "123" the else branch leaves "12".
                    if (_vm.HiddenPin.Length <= 1)
                    {
                        _vm.HiddenPin = string.Empty;
                        Message.Text = "enter your pin";
                        Message.Opacity = 1.0;
                    }
                    else
                    {
                        _vm.HiddenPin = _vm.HiddenPin.Substring(0, _vm.HiddenPin.Length - 1);
                    }
                    return;
                }

                // Appends to the text box's current text rather than the view model value, so the
                // two are kept equal by binding; for "12" and tag "3" the PIN becomes "123".
                _vm.HiddenPin = string.Format("{0}{1}", HiddenPin.Text, key.Tag);

                if (_vm.HiddenPin.Length > 0)
                    Message.Opacity = 0.0;

                // Unlock is queued on the dispatcher and runs after this handler returns; the
                // prompt then reads "invalid pin" on failure and the entered digits are cleared
                // either way.
                if (_vm.TryUnlock())
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        if (!_vm.Unlock())
                        {
                            Message.Text = "invalid pin";
                        }
                        else
                        {
                            Message.Text = "enter your pin";
                        }
                        Message.Opacity = 1.0;
                        HiddenPin.Text = string.Empty;
                    });
                }
            }
        }

        /// <summary>
        /// Plays the tap sound on each gesture start; nothing plays before Loaded or after
        /// Unloaded, since the instance is null then.
        /// </summary>
        private void GestureListener_GestureBegin(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            if (_effectInstance != null)
                _effectInstance.Play();
        }
    }
}

/*
 * Tests the PIN through Phone runs and directly on its classes. The job tests run SetUp first, so
 * a second Run on the same data folder starts at the locked main page. Printed checks that given
 * texts appear in order. PinRuleTests exercises PinEncryptedAccountService and PinLockViewModel,
 * where a new service sees a pin set by an earlier instance. This is why it belongs to the Store
 * collection.
 */
using System;
using System.Threading;
using PassMate.Services;
using PassMate.ViewModels;
using Xunit;

namespace PassMate.Tests
{
    /// <summary>The PIN: set up on first start, unlock, change, and lock when the app is left.</summary>
    public class PinTests
    {
        private const string SetUp = "tap pin; type HiddenPin 1234; tap confirm pin; type HiddenConfirmPin 1234; tap save";

        /// <summary>
        /// Taps each field by name before typing into it, then saves.
        /// </summary>
        private static string Pins(string pin, string confirmPin)
        {
            return string.Format("tap PinTextBox; type HiddenPin {0}; tap ConfirmPinTextBox; type HiddenConfirmPin {1}; tap save", pin, confirmPin);
        }

        /// <summary>Asserts that the texts were printed in this order.</summary>
        private static void Printed(string output, params string[] texts)
        {
            // Each search starts just past the previous match, so the texts must appear in the
            // given order without overlapping.
            var at = 0;
            foreach (var text in texts)
            {
                var found = output.IndexOf(text, at, StringComparison.Ordinal);
                Assert.True(found >= 0, "not printed (in this order): " + text + "\n" + output);
                at = found + text.Length;
            }
        }

        [Fact]
        public void SetUpThePinOnFirstStart()
        {
            using (var phone = new Phone())
            {
                // Four attempts in turn: lengths 2 and 3, a mismatch, a matching pin that is too
                // short, then a valid pin; back then leaves the main page.
                var output = phone.Run("tap pin; type HiddenPin 12; tap confirm pin; type HiddenConfirmPin 123; tap save; "
                    + Pins("1234", "1235") + "; " + Pins("12", "12") + "; " + Pins("1234", "1234") + "; back");

                // A failed save keeps the page with its message and save disabled. Hidden fields
                // print one dot per digit.
                Printed(output,
                    "=== /Views/PinSetupPage.xaml ===\nset up your pin\n[1] pin\n[2] confirm pin\n(save) (disabled)",
                    "pin not long enough\n(save) (disabled)",
                    "pins do not match\n(save) (disabled)",
                    "[1] ●●\n[2] ●●\npin not long enough\n(save) (disabled)",
                    "=== /MainPage.xaml?RemoveBackStack=1&FirstTimeIn=1 ===\nwhiskers\nrecent [all]");
                Assert.DoesNotContain("message box", output);
                Assert.Contains("app bar: [add]", Phone.Last(output));
                Assert.EndsWith("the app closed", Phone.Last(output).Trim());
            }
        }

        [Fact]
        public void UnlockWithTheKeypad()
        {
            using (var phone = new Phone())
            {
                phone.Run(SetUp);
                // 1235 is wrong and is rejected after the fourth digit. Then 1, 2, Backspace, 2,
                // 3, 4 enters 1234.
                var output = phone.Run("tap 1; tap 2; tap 3; tap 5; tap 1; tap 2; tap Backspace; tap 2; tap 3; tap 4");

                // After "invalid pin" the entry starts over, so two taps show two dots and
                // Backspace brings it to one.
                Printed(output, "=== /MainPage.xaml (locked) ===\nimage /Images/Whiskers173x173.png\nenter your pin\n(1)",
                    "●●●\n", "invalid pin\n", "●●\n", "=== /MainPage.xaml (locked) ===\nimage /Images/Whiskers173x173.png\n●\n(1)", "●●●\n");
                // The locked screen has no app bar.
                Assert.DoesNotContain("app bar", output.Split("=== ")[1]);
                Assert.StartsWith("=== /MainPage.xaml ===\nwhiskers", Phone.Last(output));
                Assert.Contains("app bar", Phone.Last(output));
            }
        }

        [Fact]
        public void ChangeThePin()
        {
            using (var phone = new Phone())
            {
                phone.Run(SetUp);
                var output = phone.Run("tap 1; tap 2; tap 3; tap 4; tap all; tap change pin; "
                    + Pins("12", "123") + "; " + Pins("9876", "9875") + "; " + Pins("9876", "9876"));

                Printed(output, "=== /Views/PinChangePage.xaml ===\nchange your pin\n[1] pin\n[2] confirm pin\n(save) (disabled)",
                    "pin not long enough\n(save) (disabled)", "pins do not match\n(save) (disabled)");
                Assert.StartsWith("=== /MainPage.xaml ===", Phone.Last(output));

                // A fresh run checks that the new pin stuck: 1234 is now invalid and 9876 unlocks.
                output = phone.Run("tap 1; tap 2; tap 3; tap 4; tap 9; tap 8; tap 7; tap 6");
                Printed(output, "invalid pin", "=== /MainPage.xaml ===\nwhiskers");
            }
        }

        [Fact]
        public void LeavingTheAppLocksIt()
        {
            using (var phone = new Phone())
            {
                phone.Run(SetUp);
                // "switch" leaves the app and comes back. The page stays PinChangePage but prints
                // as locked until the pin is entered.
                var output = phone.Run("tap 1; tap 2; tap 3; tap 4; tap all; tap change pin; switch; tap 1; tap 2; tap 3; tap 4");

                Printed(output, "=== /Views/PinChangePage.xaml ===\nchange your pin", "=== /Views/PinChangePage.xaml (locked) ===\nimage");
                Assert.StartsWith("=== /Views/PinChangePage.xaml ===\nchange your pin", Phone.Last(output));
            }
        }
    }

    /// <summary>The rules the PIN jobs rest on.</summary>
    [Collection(Store.Name)]
    public class PinRuleTests
    {
        [Theory]
        [InlineData("123", false)]
        [InlineData("12345", false)]
        [InlineData("9876", true)]
        public void TryUnlockChecksTheLength(string pin, bool expected)
        {
            // The pin is set on one instance and checked on another.
            new PinEncryptedAccountService().ChangeLock("1234");

            // 9876 passes though the lock is 1234, so the result here follows the pin's length,
            // not its digits.
            Assert.Equal(expected, new PinEncryptedAccountService().TryUnlock(pin));
        }

        [Fact]
        public void UnlockTakesTheRightPinOnceAndLoads()
        {
            new PinEncryptedAccountService().ChangeLock("1234");
            var service = new PinEncryptedAccountService();
            var loading = false;
            var loaded = new ManualResetEventSlim();
            service.Loading += (sender, e) => loading = true;
            service.LoadingComplete += (sender, e) => loaded.Set();

            Assert.False(service.Unlock("1235"));
            Assert.True(service.IsLocked);
            Assert.True(service.Unlock("1234"));
            Assert.False(service.IsLocked);
            Assert.True(loading);
            // Loading was already raised when Unlock returned; LoadingComplete is awaited for up
            // to ten seconds.
            Assert.True(loaded.Wait(TimeSpan.FromSeconds(10)));
            // Unlocking a service that is already unlocked throws.
            Assert.Throws<aFx.ApplicationException>(() => service.Unlock("1234"));
        }

        [Fact]
        public void ChangeLockRefusesAShortPin()
        {
            var service = new PinEncryptedAccountService();
            service.ChangeLock("1234");

            // A refused short pin leaves the earlier pin 1234 in place.
            Assert.False(service.ChangeLock("12"));
            Assert.True(new PinEncryptedAccountService().TryUnlock("1234"));
        }

        [Theory]
        [InlineData("12", "123", false, "pin not long enough")]
        [InlineData("1234", "1235", false, "pins do not match")]
        [InlineData("1234", "", false, "")]
        [InlineData("1234", "1234", true, "")]
        public void IsValidTellsWhatIsWrong(string pin, string confirmPin, bool valid, string message)
        {
            // The constructor argument is null here, because IsValid and ValidationError depend
            // only on the two pins.
            var vm = new PinLockViewModel(null) { HiddenPin = pin, HiddenConfirmPin = confirmPin };

            Assert.Equal(valid, vm.IsValid);
            Assert.Equal(message, vm.ValidationError);
        }
    }
}

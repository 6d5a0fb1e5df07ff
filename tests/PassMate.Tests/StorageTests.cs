/*
 * Checks that accounts, the stored database and saved page state stay encrypted and only come back
 * once the pin is entered. StorageTests drive a scripted phone through whole runs, where each
 * run's printed output is a chain of screens that each start with "=== ". StorageRuleTests call
 * PinEncryptedAccountService and the view models directly against the isolated store. They run in
 * the Store collection, one at a time, in the data folder that Store's module initializer sets up.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PassMate.Models;
using PassMate.Services;
using PassMate.ViewModels;
using PassMate.ViewModels.Add;
using PassMate.ViewModels.States;
using Xunit;

namespace PassMate.Tests
{
    public class StorageTests
    {
        /// <summary>
        /// Types the same pin into both pin fields and saves it, so later runs start locked with
        /// this pin.
        /// </summary>
        private const string SetPin = "type HiddenPin 1234; type HiddenConfirmPin 1234; tap save; tap recent; ";
        /// <summary>
        /// Unlocks a new run by tapping the four digits that SetPin stored.
        /// </summary>
        private const string Pin = "tap 1; tap 2; tap 3; tap 4; ";

        private static string Add(string name, string user, string pass)
        {
            // Names the account, then fills field 1 with the user and field 2 with the password.
            // The last two saves close the password page and then the add page.
            return "tap add; tap name; type NameTextBox " + name + "; tap save; tap password; type 1 " + user + "; type 2 " + pass + "; tap save; tap save; ";
        }

        /// <summary>The n-th screen printed (0: the one at start).</summary>
        private static string Screen(string output, int n)
        {
            // Splitting on "=== " leaves any text before the first header at index 0, so screen n
            // is at n + 1. For "=== A ===\nx\n=== B ===\n", n = 1 gives "=== B ===\n". Each
            // header's closing "===" is followed by a newline, not a space, so it does not split.
            return "=== " + output.Split("=== ")[n + 1];
        }

        [Fact]
        public void AccountsAreKeptEncryptedAndLoadedAfterThePin()
        {
            using (var phone = new Phone())
            {
                phone.Run(SetPin + Add("Alpha", "alice", "secret1") + Add("Beta", "bob", "secret2"));

                // Single fails the test unless exactly one whisker.db exists anywhere under the
                // data folder. Decoding it as UTF-8 lets plain-text names and passwords be
                // searched for.
                var db = Encoding.UTF8.GetString(File.ReadAllBytes(Directory.GetFiles(phone.DataFolder, "whisker.db", SearchOption.AllDirectories).Single()));
                Assert.DoesNotContain("Alpha", db);
                Assert.DoesNotContain("secret1", db);

                var output = phone.Run(Pin);
                Assert.StartsWith("=== /MainPage.xaml (locked) ===", output);
                // The name must not appear on screen 3, while the pin is still being tapped in.
                Assert.DoesNotContain("Alpha", Screen(output, 3));
                var main = Phone.Last(output);
                Assert.StartsWith("=== /MainPage.xaml ===", main);
                Assert.Contains("(Alpha | alice | secret1)", main);
                Assert.Contains("(Beta | bob | secret2)", main);
            }
        }

        /// <summary>
        /// Each case gives the typing to cut short, the page expected back, the text that must come
        /// back on it, the steps that finish saving, and the page and text shown after the save.
        /// </summary>
        [Theory]
        [InlineData("tap add; tap name; type NameTextBox Gamma; tap save; tap password; type 1 carl; type 2 secret3; tap save",
            "/Views/Add/AddPage.xaml", "secret3", "tap save", "=== /MainPage.xaml", "(Gamma | carl | secret3)")]
        [InlineData("tap Alpha | alice | secret1; tap edit; tap note; type 1 my note; tap save",
            "/Views/Edit/EditPage.xaml?Id=1", "my note", "tap save", "=== /Views/DetailPage.xaml?Id=1", "my note")]
        [InlineData("tap add; tap name; type NameTextBox Gam",
            "/Views/Edit/EditNamePage.xaml", "[1] Gam", "type NameTextBox Gamma; tap save; tap save", "=== /MainPage.xaml", "(Gamma)")]
        public void AnEndedPageComesBackWithItsUnsavedValues(string typing, string page, string typed, string saving, string savedPage, string saved)
        {
            using (var phone = new Phone())
            {
                // Ending the app in the middle of the typing forces the page state to be written
                // to tombstone.xml.
                phone.Run(SetPin + Add("Alpha", "alice", "secret1") + typing + "; tombstone");

                var kept = File.ReadAllText(Path.Combine(phone.DataFolder, "Phone", "tombstone.xml"));
                // Each Base64 string value is decoded and appended, so the checks below also
                // search the decoded state.
                foreach (Match state in Regex.Matches(kept, ">([A-Za-z0-9+/]+=*)</string>"))
                    kept += Encoding.UTF8.GetString(Convert.FromBase64String(state.Groups[1].Value));
                // The "[1] " prefix comes only from how the screen shows the field, so it is
                // removed before searching the stored text.
                Assert.DoesNotContain(typed.Replace("[1] ", ""), kept);
                Assert.DoesNotContain("alice", kept);

                var output = phone.Run(Pin + saving);
                Assert.StartsWith("=== " + page + " (locked) ===", output);
                // Screen 4 follows the four pin taps and must be the same page, restored with the
                // unfinished input.
                Assert.StartsWith("=== " + page + " ===", Screen(output, 4));
                Assert.Contains(typed, Screen(output, 4));
                Assert.StartsWith(savedPage, Phone.Last(output));
                Assert.Contains(saved, Phone.Last(output));
            }
        }

        [Fact]
        public void AnEndedDetailPageShowsItsAccountAfterThePin()
        {
            using (var phone = new Phone())
            {
                phone.Run(SetPin + "tap add; tap name; type NameTextBox Alpha; tap save; tap url; type 1 http://x.com; tap save; "
                    + "tap note; type 1 my note; tap save; tap save; tap Alpha; tombstone");

                // The last screen must show the stored url and note, followed by the end-of-run
                // line.
                Assert.Equal("=== /Views/DetailPage.xaml?Id=1 ===\nAlpha\nhttp://x.com\nmy note\napp bar: [edit] [delete]\n\nthe app closed\n",
                    Phone.Last(phone.Run(Pin)));
            }
        }

        [Fact]
        public void ADatabaseThatCannotBeReadShowsWhyOnTheErrorPage()
        {
            using (var phone = new Phone())
            {
                phone.Run(SetPin + Add("Alpha", "alice", "secret1"));
                // Overwriting the database with unencrypted text makes it unreadable at the next
                // unlock.
                File.WriteAllText(Directory.GetFiles(phone.DataFolder, "whisker.db", SearchOption.AllDirectories).Single(), "garbage");

                var output = phone.Run(Pin + "tap email support");

                Assert.Contains("=== /Views/ErrorPage.xaml ===", output);
                Assert.Contains("innerException message: The data is not protected data.", output);
            }
        }
    }

    [Collection(Store.Name)]
    public class StorageRuleTests
    {
        private static byte[] Database()
        {
            // Reads the whole stored database as bytes, so one save can be compared with the next.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var file = store.OpenFile("whisker.db", FileMode.Open))
            using (var copy = new MemoryStream())
            {
                file.CopyTo(copy);
                return copy.ToArray();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SaveWritesOnlyAfterAChange(bool change)
        {
            var service = new PinEncryptedAccountService();
            service.ChangeLock("1234");
            service.AddAccount(new Account { Name = "Alpha" });
            service.Save();
            var before = Database();

            if (change)
                service.AddAccount(new Account { Name = "Beta" });
            service.Save();

            // The bytes must change exactly when an account was added between the two saves.
            Assert.Equal(change, !before.SequenceEqual(Database()));
        }

        [Fact]
        public void AViewModelStateSurvivesEncryptAndDecrypt()
        {
            var service = new PinEncryptedAccountService();
            service.ChangeLock("1234");
            var vm = new AddViewModel(service) { Name = "Gamma" };
            vm.Password.Add(new DetailsItemViewModel(Account.USERNAME_KEY, "carl"));
            vm.Password.Add(new DetailsItemViewModel(Account.PASSWORD_KEY, "secret3"));

            var state = vm.State;
            var restored = new AddViewModel(service) { State = state };

            // State is Base64 text, and the decoded bytes must not hold the name in plain text.
            Assert.DoesNotContain("Gamma", Encoding.UTF8.GetString(Convert.FromBase64String(state)));
            Assert.Equal("Gamma", restored.Name);
            Assert.Equal(new[] { "carl", "secret3" }, restored.Password.Select(d => d.Value));
        }

        [Fact]
        public void DecryptBeforeThePinThrows()
        {
            var service = new PinEncryptedAccountService();
            service.ChangeLock("1234");
            var state = service.Encrypt(new EditNameViewModelState { Name = "Gamma" });

            // A new service whose lock was never set or entered must refuse to decrypt state made
            // by another service.
            Assert.Throws<aFx.ApplicationException>(() => new PinEncryptedAccountService().Decrypt<EditNameViewModelState>(state));
        }
    }
}

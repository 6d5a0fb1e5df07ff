/*
 * Tests accounts at two levels. AccountJobTests drives the Phone process with scripts of tap and
 * type commands, splits what it prints into screens and checks them from the end, where the newest
 * screens are. Each job script starts with Pin. Accounts are then built with AddAll or AddNamed on
 * a fresh data folder, so ids count from 1 in the order accounts are added. AccountRuleTests calls
 * PinEncryptedAccountService, the view models and the converters directly, starting from Service,
 * which sets the lock "1234" before adding any account. Its tests belong to the Store collection,
 * so xunit runs them one after another with the other tests of that collection.
 */
using System;
using System.Linq;
using PassMate.Converters;
using PassMate.Models;
using PassMate.Services;
using PassMate.ViewModels;
using PassMate.ViewModels.Add;
using PassMate.ViewModels.Edit;
using Xunit;

namespace PassMate.Tests
{
    /// <summary>Accounts through the app's own pages: add, the main page, details, edit, delete.</summary>
    public class AccountJobTests
    {
        /// <summary>
        /// Sets and confirms PIN 1234 on the first-start page, then picks the recent list on the
        /// main page, which later screens print as "[recent] all".
        /// </summary>
        private const string Pin = "type HiddenPin 1234; type HiddenConfirmPin 1234; tap save; tap recent; ";

        private const string AddAll = "tap add; tap name; type NameTextBox Bank of X; tap save; "
            + "tap password; type 1 joe; type 2 secret; tap save; tap url; type 1 http://x.com; tap save; "
            + "tap note; type 1 my note; tap save; tap card; type 1 378282246310005; type 2 12/25; type 3 123; tap save; "
            + "tap bank; type 1 987654; type 2 021000; tap save; "
            + "tap other; type Key pin; type Value 9999; tap save; tap other; type Key color; type Value blue; tap save; "
            + "tap icon; tap /Images/Bank73x73-Dark.png; ";

        private static string AddNamed(string name)
        {
            // The first save leaves EditNamePage and the second saves AddPage, giving an account
            // with only a name.
            return "tap add; tap name; type NameTextBox " + name + "; tap save; tap save; ";
        }

        /// <summary>Each screen the phone printed, the last one at the end.</summary>
        private static string[] Screens(string output)
        {
            // Splitting on "=== " removes that prefix, so each element starts with the page path
            // followed by " ===". Element 0 holds whatever was printed before the first screen.
            return output.Split("=== ");
        }

        [Fact]
        public void AddAnAccountWithEveryPart()
        {
            using (var phone = new Phone())
            {
                // save is disabled without a name (a tap would leave AddPage), also on EditNamePage with an emptied name
                var s = Screens(phone.Run(Pin + "tap add; tap save; tap name; type NameTextBox x; type NameTextBox ; tap save; tap cancel; "
                    + AddAll.Substring("tap add; ".Length)
                    + "tap pin | 9999; type Value 1111; tap save; tap color | blue; tap Delete; "
                    + "tap name; type NameTextBox zzz; tap cancel; tap password; type 2 zzz; tap cancel; "
                    + "tap url; type 1 zzz; tap cancel; tap note; type 1 zzz; tap cancel; tap card; type 1 zzz; tap cancel; "
                    + "tap bank; type 1 zzz; tap cancel; tap pin | 1111; type Value zzz; tap cancel; "
                    + "tap other; type Key zzz; tap cancel; tap icon; tap cancel; "
                    + "tap icon; tap delete; tap save"));

                // Counting back from the main page (s[^1]): s[^2] is AddPage after the icon was
                // deleted, s[^3] the icon page, and s[^4] AddPage after the icon page was
                // cancelled, so the icon is still set.
                var added = s[^4];
                Assert.StartsWith("/Views/Add/AddPage.xaml ===", added);
                // The 15-digit card number prints grouped 4-6-5. Other items print as "key |
                // value" entries, followed by the icon entry.
                foreach (var shown in new[] { "Bank of X", "joe\nsecret", "http://x.com", "my note", "3782 822463 10005\n12/25\n123",
                    "987654\n021000", "<pin | 1111>\n<icon>", "image /Images/Bank73x73-Dark.png", "[cancel] [save]" })
                    Assert.Contains(shown, added);
                // Each cancel threw away its zzz edit.
                Assert.DoesNotContain("zzz", added);
                Assert.DoesNotContain("color", added);
                Assert.DoesNotContain("/Images/", s[^2]);
                // The recent entry shows name, username and password with no image, since the icon
                // was deleted before saving. "the app closed" follows once the input runs out.
                Assert.Equal("/MainPage.xaml?RemoveBackStack=1&FirstTimeIn=1 ===\nwhiskers\n[recent] all\n(Bank of X | joe | secret)\n"
                    + "app bar (minimized): [add]\n\nthe app closed\n", s[^1]);
            }
        }

        [Fact]
        public void MainPageListsAllByLetterAndRecent()
        {
            using (var phone = new Phone())
            {
                // The bank account gets a password and the Key icon. Then 9lives and apple are
                // added, and the script jumps by letter, opens bank, returns and opens 9lives.
                var s = Screens(phone.Run(Pin + "tap add; tap name; type NameTextBox bank; tap save; tap password; type 1 bob; type 2 pw; tap save; "
                    + "tap icon; tap /Images/Key73x73-Dark.png; tap save; " + AddNamed("9lives") + AddNamed("apple")
                    + "tap all; tap #; tap B; tap bank; back; tap recent; tap 9lives"));

                // s[^8] is the recent list right after the third add, newest first; only bank has
                // parts, so only its row carries an image and details.
                Assert.Contains("[recent] all\n(apple)\n(9lives)\n(image /Images/Key73x73-Dark.png | bank | bob | pw)\napp bar (minimized): [add]", s[^8]);
                // The printed all view shows headers only for letters that have accounts, here #,
                // A and B.
                Assert.Contains("recent [all]\n-- # --\n9lives\n-- A --\napple\n-- B --\nbank\n<change pin>\n<about>\napp bar: [add]\n", s[^7]);
                // Tapping # opens the group view, which lists every key: # then A to Z.
                Assert.StartsWith("/MainPage.xaml?RemoveBackStack=1&FirstTimeIn=1 (group view) ===\n#\nA\nB\nC\n", s[^6]);
                Assert.Contains("\nX\nY\nZ\n", s[^6]);
                // Tapping B returns to the all view, now printed from the B group on.
                Assert.Contains("recent [all]\n-- B --\nbank\n<change pin>", s[^5]);
                Assert.StartsWith("/Views/DetailPage.xaml?Id=1 ===\nbank\n", s[^4]);
                // Opening bank moved it to the top of recent, ahead of the newer apple and 9lives.
                Assert.Contains("[recent] all\n(image /Images/Key73x73-Dark.png | bank | bob | pw)\n(apple)\n(9lives)\napp bar (minimized)", s[^2]);
                Assert.StartsWith("/Views/DetailPage.xaml?Id=2 ===\n9lives\n", s[^1]);
            }
        }

        [Fact]
        public void DetailsShowEachPartWithContent()
        {
            using (var phone = new Phone())
            {
                // The card number is swapped for a 16-digit one to check the 4-4-4-4 grouping.
                // s[^3] is bank's detail page, s[^2] the recent list after back, s[^1] beta's
                // detail page.
                var s = Screens(phone.Run(Pin + AddAll.Replace("378282246310005", "4111222233334444") + "tap save; "
                    + AddNamed("beta") + "tap Bank of X; back; tap beta"));

                // Sections come in the order name, image, password, credit card, banking, other,
                // then url and note. Known keys print as labels, while other items print their own
                // key.
                Assert.Equal("/Views/DetailPage.xaml?Id=1 ===\nBank of X\nimage /Images/Bank73x73-Dark.png\n"
                    + "password\nusername\njoe\npassword\nsecret\n"
                    + "credit card\ncc #\n4111 2222 3333 4444\nexpiration\n12/25\nsecurity code\n123\n"
                    + "banking\naccount #\n987654\nrouting #\n021000\n"
                    + "other\npin\n9999\ncolor\nblue\nhttp://x.com\nmy note\napp bar: [edit] [delete]\n\n", s[^3]);
                Assert.Contains("[recent] all\n(image /Images/Bank73x73-Dark.png | Bank of X | joe | secret)\n(beta)\n", s[^2]);
                // An account with only a name prints no sections.
                Assert.Equal("/Views/DetailPage.xaml?Id=2 ===\nbeta\napp bar: [edit] [delete]\n\nthe app closed\n", s[^1]);
            }
        }

        [Fact]
        public void EditAnAccount()
        {
            using (var phone = new Phone())
            {
                // The first edit renames to zzz on EditNamePage and then cancels EditPage. The
                // second edit changes name, password, pin and icon, and deletes url, card and
                // color.
                var s = Screens(phone.Run(Pin + AddAll + "tap save; tap Bank of X; "
                    + "tap edit; tap name; type NameTextBox zzz; tap save; tap cancel; "
                    + "tap edit; tap name; type NameTextBox Bank of Y; tap save; tap password; type 2 newpass; tap save; "
                    + "tap url; tap Delete; tap card; tap Delete; tap pin | 9999; type Value 1111; tap save; "
                    + "tap color | blue; tap Delete; tap icon; tap /Images/Key73x73-Dark.png; tap save"));

                // This finds the first detail screen, the one printed right after "tap Bank of X".
                var opened = Array.FindIndex(s, screen => screen.StartsWith("/Views/DetailPage.xaml?Id=1 ===\n"));
                Assert.Contains("Bank of X\nimage /Images/Bank73x73-Dark.png\npassword", s[opened]);
                // Five commands later (edit, name, type, save, cancel) the detail screen is
                // printed unchanged, so cancelling EditPage also drops the name saved on
                // EditNamePage.
                Assert.Equal(s[opened], s[opened + 5]);
                // Banking and note were not touched and stay. The removed url, card and color
                // sections are gone.
                Assert.Equal("/Views/DetailPage.xaml?Id=1 ===\nBank of Y\nimage /Images/Key73x73-Dark.png\n"
                    + "password\nusername\njoe\npassword\nnewpass\n"
                    + "banking\naccount #\n987654\nrouting #\n021000\n"
                    + "other\npin\n1111\nmy note\napp bar: [edit] [delete]\n\nthe app closed\n", s[^1]);
            }
        }

        [Fact]
        public void DeleteAnAccount()
        {
            using (var phone = new Phone())
            {
                // Deleting from the detail page returns to the main page's recent list.
                var screen = Phone.Last(phone.Run(Pin + AddNamed("one") + AddNamed("two") + "tap one; tap delete"));

                Assert.Contains("[recent] all\n(two)\napp bar", screen);
                Assert.DoesNotContain("one", screen);
            }
        }
    }

    /// <summary>The rules the account jobs rest on, on the app's own account service.</summary>
    [Collection(Store.Name)]
    public class AccountRuleTests
    {
        /// <summary>
        /// Ids follow the order of names, starting at 1.
        /// </summary>
        private static PinEncryptedAccountService Service(params string[] names)
        {
            var service = new PinEncryptedAccountService();
            service.ChangeLock("1234");
            foreach (var name in names)
                service.AddAccount(new Account { Name = name });
            return service;
        }

        private static Account Full()
        {
            var account = new Account { Name = "Bank", Url = "http://x.com", Note = "note", Icon = 3 };
            account.AddPassword("joe", "secret");
            account.AddCreditCard("4111222233334444", "12/25", "123");
            account.AddBanking("987654", "021000");
            account.AddOtherItem("pin", "9999");
            account.AddOtherItem("color", "blue");
            return account;
        }

        private static string Parts(Account a)
        {
            Func<System.Collections.Generic.IEnumerable<AccountDetail>, string> list = details => string.Join(",", details.Select(d => d.Key + "=" + d.Value));
            return string.Join("|", a.Name, a.Key, a.Url, a.Note, a.Icon, list(a.Password), list(a.CreditCard), list(a.Banking), list(a.OtherItems));
        }

        [Fact]
        public void NameSetsKey()
        {
            // Key is the first letter upper-cased; any name not starting with a letter, including
            // an empty one, goes under "#".
            Assert.Equal("A", new Account { Name = "apple" }.Key);
            Assert.Equal("Z", new Account { Name = "Zed" }.Key);
            Assert.Equal("#", new Account { Name = "9lives" }.Key);
            Assert.Equal("#", new Account { Name = "_x" }.Key);
            Assert.Equal("#", new Account { Name = "" }.Key);
        }

        [Fact]
        public void MainGroupsEveryLetterUnderHashAndAToZ()
        {
            var groups = new MainViewModel(Service("zebra", "9lives", "apple", "Avocado", "_under")).AllItems;

            // With at least one account there is one group per entry of Account.KEYS, in that
            // order: # at 0, A at 1, Z at 26.
            Assert.Equal(Account.KEYS, groups.Select(g => g.Title));
            Assert.Equal(new[] { "9lives", "_under" }, groups[0].Select(a => a.Name));
            // Letter case does not split a group: apple and Avocado both fall under A.
            Assert.Equal(new[] { "apple", "Avocado" }, groups[1].Select(a => a.Name));
            Assert.Equal(new[] { "zebra" }, groups[26].Select(a => a.Name));
            // Letters without accounts still get a group, with HasItems false.
            Assert.False(groups[2].HasItems);
            Assert.Empty(groups[2]);
            Assert.True(groups[1].HasItems);
            // With no accounts at all, AllItems is empty rather than 27 empty groups.
            Assert.Empty(new MainViewModel(Service()).AllItems);
        }

        [Fact]
        public void RecentListsTheTenNewestFirst()
        {
            var service = Service(Enumerable.Range(0, 12).Select(i => "a" + i).ToArray());
            var start = new DateTime(2020, 1, 1);
            foreach (var account in service.Accounts)
                account.LastAccessed = start.AddMinutes(int.Parse(account.Name.Substring(1)) * (account.Name == "a3" ? 10 : 1));

            var recent = new MainViewModel(service).RecentItems;

            Assert.Equal(new[] { "a3", "a11", "a10", "a9", "a8", "a7", "a6", "a5", "a4", "a2" }, recent.Select(r => r.Name));
            // a3 was the fourth account added, so its Id is 4.
            Assert.Equal(4u, recent[0].Id);
        }

        [Fact]
        public void RecentShowsTheFirstPartWithContent()
        {
            // The recent list shows the first part with content, in the order password, card,
            // banking, other, url. Each account here tests one step of that order.
            var service = Service();
            var password = Full();
            var card = new Account { Name = "card" };
            card.AddCreditCard("4111222233334444", "12/25", "123");
            card.AddBanking("1", "2");
            var bank = new Account { Name = "bank" };
            // Empty username and password count as no content, so banking is shown.
            bank.AddPassword("", "");
            bank.AddBanking("987654", "021000");
            bank.AddOtherItem("k", "v");
            var other = new Account { Name = "other", Url = "http://x.com" };
            other.AddOtherItem("k1", "v1");
            other.AddOtherItem("k2", "v2");
            foreach (var account in new[] { password, card, bank, other, new Account { Name = "url", Url = "http://x.com" }, new Account { Name = "none" } })
                service.AddAccount(account);

            var recent = new MainViewModel(service).RecentItems.ToDictionary(r => r.Name);

            Assert.Equal("joe\nsecret", recent["Bank"].Details);
            Assert.Equal("/Images/Bank73x73-Dark.png", recent["Bank"].Icon.UriSource.OriginalString);
            Assert.Equal("4111222233334444\n12/25\n123", recent["card"].Details);
            Assert.Null(recent["card"].Icon);
            Assert.Equal("987654\n021000", recent["bank"].Details);
            // Only the first other item's value shows, and other items win over the url.
            Assert.Equal("v1", recent["other"].Details);
            Assert.Equal("http://x.com", recent["url"].Details);
            // Full's Icon 3 gives the bank image; card has no icon, so Icon is null.
            Assert.Equal("", recent["none"].Details);
        }

        [Fact]
        public void AddSaveMapsEveryPart()
        {
            var service = Service();
            var add = new AddViewModel(service) { Name = "Bank", Url = "http://x.com", Note = "note", IconId = 3 };
            // Full is called once per collection, each time a new account. Its password and card
            // details are split between Password and CreditCard by key.
            foreach (var detail in Full().Password.Concat(Full().CreditCard))
                (detail.Key == Account.USERNAME_KEY || detail.Key == Account.PASSWORD_KEY ? add.Password : add.CreditCard).Add(new DetailsItemViewModel(detail.Key, detail.Value));
            foreach (var detail in Full().Banking)
                add.Banking.Add(new DetailsItemViewModel(detail.Key, detail.Value));
            // Id 0 adds a new other item.
            add.UpdateOtherItem(new OtherDetailsItemViewModel(0, "pin", "9999"), false);
            add.UpdateOtherItem(new OtherDetailsItemViewModel(0, "color", "blue"), false);

            Assert.True(add.Save());

            // As the service's first account, the saved one gets Id 1.
            Assert.Equal(Parts(Full()), Parts(service.GetAccount(1)));
        }

        [Fact]
        public void EditSaveMapsEveryPart()
        {
            // "other" takes Id 1, so Full becomes Id 2.
            var service = Service("other");
            service.AddAccount(Full());
            var edit = new EditViewModel(service);
            edit.LoadAccount(2);
            edit.Name = "Changed";
            edit.Url = "http://y.com";
            edit.Note = "new";
            edit.IconId = 5;
            // Password[1] is the password, CreditCard[0] the number and Banking[1] the routing
            // number, in the order Full added them.
            edit.Password[1].Value = "newpass";
            edit.CreditCard[0].Value = "378282246310005";
            edit.Banking[1].Value = "1";
            // Id 2 names the second other item, color, which is changed to red.
            edit.UpdateOtherItem(new OtherDetailsItemViewModel(2, "color", "red"), false);

            Assert.True(edit.Save());

            // Key follows the new name "Changed" to C.
            Assert.Equal("Changed|C|http://y.com|new|5|USERNAME=joe,PASSWORD=newpass|CC=378282246310005,CCEXPIRY=12/25,CCV=123|"
                + "BANKACCOUNT=987654,BANKROUTE=1|pin=9999,color=red", Parts(service.GetAccount(2)));
            // Save updates account 2 in place instead of adding a third account.
            Assert.Equal(new[] { 1u, 2u }, service.Accounts.Select(a => a.Id).OrderBy(id => id));
        }

        [Fact]
        public void UpdateOtherItemAddsChangesAndDeletes()
        {
            var add = new AddViewModel(Service());

            add.UpdateOtherItem(new OtherDetailsItemViewModel(0, "pin", "9999"), false);
            add.UpdateOtherItem(new OtherDetailsItemViewModel(0, "color", "blue"), false);
            // Items added with Id 0 are numbered 1, 2 in the order they are added.
            Assert.Equal("1 pin 9999, 2 color blue", string.Join(", ", add.OtherItems.Select(o => o.Id + " " + o.Key + " " + o.Value)));

            add.UpdateOtherItem(new OtherDetailsItemViewModel(1, "pin", "1111"), false);
            // A nonzero Id with false replaces that item; with true it deletes it.
            add.UpdateOtherItem(new OtherDetailsItemViewModel(2, "color", "blue"), true);
            Assert.Equal("1 pin 1111", string.Join(", ", add.OtherItems.Select(o => o.Id + " " + o.Key + " " + o.Value)));
        }

        [Theory]
        [InlineData("4111222233334444", "4111 2222 3333 4444")]
        [InlineData("378282246310005", "3782 822463 10005")]
        [InlineData("41112222333", "41112222333")]
        public void CardNumberIsGroupedFor16And15Digits(string number, string shown)
        {
            var add = new AddViewModel(Service());
            var edit = new EditViewModel(Service());
            add.CreditCard.Add(new DetailsItemViewModel(Account.CREDITCARDNUMBER_KEY, number));
            edit.CreditCard.Add(new DetailsItemViewModel(Account.CREDITCARDNUMBER_KEY, number));

            // 16 digits group 4-4-4-4 and 15 digits 4-6-5; 11 digits stay as typed. Both view
            // models' CreditCardDetails use the same grouping.
            Assert.Equal(shown, new FormatCreditCardNumber().Convert(number, typeof(string), null, null));
            Assert.Equal(shown, add.CreditCardDetails);
            Assert.Equal(shown, edit.CreditCardDetails);
        }

        [Fact]
        public void DetailKeysShowAsLabels()
        {
            var converter = new DetailKeyToStringConverter();
            Func<string, object> label = key => converter.Convert(key, typeof(string), null, null);

            // Any key without a label, such as an other item's "pin", maps to "".
            Assert.Equal(new object[] { "username", "password", "cc #", "expiration", "security code", "account #", "routing #", "" },
                new[] { "USERNAME", "PASSWORD", "CC", "CCEXPIRY", "CCV", "BANKACCOUNT", "BANKROUTE", "pin" }.Select(label));
        }

        [Fact]
        public void EditChangesAndDeletesTheFirstOtherItemOfASavedAccount()
        {
            var service = Service();
            service.AddAccount(Full());
            var edit = new EditViewModel(service);
            edit.LoadAccount(1);
            var first = edit.OtherItems[0];

            // Items loaded from a saved account carry nonzero ids, so the update below changes an
            // item instead of adding one, as Id 0 would.
            Assert.True(first.Id > 0);
            edit.UpdateOtherItem(new OtherDetailsItemViewModel(first.Id, "pin", "1111"), false);
            // The change keeps the item's place in the list.
            Assert.Equal(new[] { "pin=1111", "color=blue" }, edit.OtherItems.Select(o => o.Key + "=" + o.Value));
            edit.UpdateOtherItem(new OtherDetailsItemViewModel(first.Id, "pin", "1111"), true);
            Assert.Equal(new[] { "color=blue" }, edit.OtherItems.Select(o => o.Key + "=" + o.Value));
        }

        [Fact]
        public void AnAccountReAddedAloneKeepsItsId()
        {
            // "one" gets Id 1 and "two" Id 2; deleting 1 leaves "two" as the only account.
            var service = Service("one", "two");
            service.DeleteAccount(1);
            var details = new DetailsViewModel(service);
            details.LoadAccount(2);

            // Recording the access must still find account 2 under its Id.
            details.UpdateLastAccessed();
            Assert.Equal("two", service.GetAccount(2).Name);

            var edit = new EditViewModel(service);
            edit.LoadAccount(2);
            edit.Name = "second";
            Assert.True(edit.Save());
            Assert.Equal("second", service.GetAccount(2).Name);
            // Saving the edit keeps a single account rather than adding a copy.
            Assert.Single(service.Accounts);
        }
    }
}

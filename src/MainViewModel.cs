/*
 * Builds the two lists the main screen binds to from the account service: every account grouped
 * under the fixed keys, and the ten most recently used accounts, each with an icon and a one-line
 * summary. The constructor subscribes to the service's Accounts collection and loads once. Each
 * later change either rebuilds both lists or, while the service is locked, just empties them.
 * Cleanup must run to detach that handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Media.Imaging;
using System.Collections.Specialized;
using System.Linq;
using aFx;
using PassMate.Models;
using PassMate.Services;
using PassMate.ViewModels;

namespace PassMate
{
    public class MainViewModel : BaseViewModel
    {
        public MainViewModel(IAccountService service)
            : base(service)
        {
            RecentItems = new ObservableCollection<RecentItemViewModel>();
            AllItems = new ObservableCollection<GroupedAccount>();

            Service.Accounts.CollectionChanged += Accounts_CollectionChanged;
            LoadData();
        }

        public ObservableCollection<RecentItemViewModel> RecentItems { get; private set; }
        public ObservableCollection<GroupedAccount> AllItems { get; private set; }

        public SerializableException ErrorPageException { get; set; }

        public override void Cleanup()
        {
            base.Cleanup();
            Service.Accounts.CollectionChanged -= Accounts_CollectionChanged;
        }

        /// <summary>
        /// The lock is checked first so no account data is read while locked; the lists are
        /// refilled only when a later change arrives while unlocked.
        /// </summary>
        private void Accounts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Service.IsLocked)
            {
                AllItems.Clear();
                RecentItems.Clear();
            }
            else
            {
                LoadData();
            }
        }

        private void LoadData()
        {
            AllItems.Clear();
            RecentItems.Clear();
            var accounts = Service.GetAllAccounts();

            // Both lists were already cleared, so having no accounts leaves them empty rather than
            // showing empty groups.
            if (accounts.Count() == 0)
                return;

            var skeleton = from key in Account.KEYS
                           select new GroupedAccount(key, new List<Account>());

            var groups = from account in accounts
                         group account by account.Key into c
                         orderby c.Key
                         select new GroupedAccount(c.Key, c);

            // Left join of the fixed keys against the groups that exist. The result follows
            // Account.KEYS order, and a key with no accounts is paired with null but still yields
            // a GroupedAccount.
            var data = from a1 in skeleton
                       join a2 in groups on a1.Title equals a2.Title into j
                       from a2 in j.DefaultIfEmpty()
                       select new GroupedAccount(a1.Title, a2);

            foreach (var group in data)
            {
                AllItems.Add(group);
            }

            // Sorts by LastAccessed, newest first, then keeps at most ten; the query runs lazily
            // inside the foreach below.
            var recentAccounts = (from account in accounts
                                  orderby account.LastAccessed descending
                                  select new RecentItemViewModel()
                                  {
                                      Id = account.Id,
                                      Name = account.Name,
                                      Icon = GetIconForIconId(account.Icon),
                                      Details = GetDetailsForAccount(account)
                                  }).Take(10);

            foreach (var item in recentAccounts)
            {
                RecentItems.Add(item);
            }
        }

        /// <summary>
        /// The summary comes from the first non-empty source in a fixed order: passwords, credit
        /// cards, banking, other items (first value only), then the URL. Example: with no passwords
        /// and card values "A" and "B", the result is "A\nB". If every source is empty, the result
        /// is the empty string.
        /// </summary>
        private string GetDetailsForAccount(Account account)
        {
            string details = string.Empty;

            if (account.Password.Count > 0) 
            {
                details = GetDetailsFromList(account.Password);
                if (details.Length > 0)
                    return details;
            }

            if (account.CreditCard.Count > 0)
            {
                details = GetDetailsFromList(account.CreditCard);
                if (details.Length > 0)
                    return details;
            }

            if (account.Banking.Count > 0)
            {
                details = GetDetailsFromList(account.Banking);
                if (details.Length > 0)
                    return details;
            }

            if (account.OtherItems.Count > 0)
            {
                details = GetDetailsFromList(account.OtherItems, true);
                if (details.Length > 0)  
                    return details;
            }

            if (account.Url.Length > 0) 
            {
                details = account.Url;
                if (details.Length > 0)
                    return details;
            }

            return details;
        }

        /// <summary>
        /// Joins row values with newlines; with limitToOne it stops after the first row that leaves
        /// text. Leading empty values add nothing, so the values "" and "x" give "x" either way.
        /// </summary>
        private string GetDetailsFromList(IEnumerable<AccountDetail> list, bool limitToOne = false)
        {
            StringBuilder details = new StringBuilder();

            foreach (var row in list) 
            {
                if (details.Length > 0)
                    details.Append("\n");
                details.Append(row.Value);
                if (details.Length > 0)
                {
                    if (limitToOne)
                        break;
                }
            }

            return details.ToString();
        }

        private BitmapImage GetIconForIconId(int id)
        {
            // -1 means no icon was chosen; any other id is a position in App.SmallIcons, and
            // ElementAt throws if it is past the end.
            if (id == -1)
                return null;
            
            return App.SmallIcons.ElementAt(id); 
        }
    }
}

/*
 * Keeps the account list in memory behind a pin and stores it as XML protected with ProtectedData
 * in isolated storage. ChangeLock saves an HMAC-SHA256 hex hash of the pin and its length in
 * application settings. Unlock recomputes that hash, and on a match with no accounts in memory it
 * reads and decrypts the file on a BackgroundWorker, raising Loading before and LoadingComplete
 * after. Lookups and edits take a Monitor lock on the collection, which the load worker and Save
 * also hold, and edits mark the data dirty. Save writes only when the data is dirty and no load is
 * running, and it relocks the service on every path once a pin exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using aFx;
using PassMate.Models;
using System.Collections.ObjectModel;
using System.Security.Cryptography;

namespace PassMate.Services {
  public class PinEncryptedAccountService : IAccountService {
    #region Constants

    /// <summary>
    /// File name in the isolated storage store that Save writes and the load worker reads.
    /// </summary>
    private const string ACCOUNT_DB_PATH = "whisker.db";
    /// <summary>
    /// Settings key for the hex pin hash; IsLockDefined reports whether this key is present.
    /// </summary>
    private const string HASH_KEY = "xxx";
    /// <summary>
    /// Settings key for the pin length that TryUnlock compares against.
    /// </summary>
    private const string HASH_KEY_LENGTH = "yyy";

    #endregion

    #region Member variables

    private bool _isLocked;
    private ObservableCollection<Account> _accounts;
    private string _pin;
    private bool _isLoading;
    /// <summary>
    /// Set by add, update and delete and cleared after a successful write; while it is false, Save
    /// writes nothing.
    /// </summary>
    private bool _isDirty;

    /// <summary>
    /// Worker started by Unlock, kept so Save can ask it to cancel.
    /// </summary>
    private BackgroundWorker _backgroundWorker;

    #endregion

    #region Constructor

    public PinEncryptedAccountService() {
      _isLocked = true;
      _accounts = new ObservableCollection<Account>();
      _pin = string.Empty;
      _isLoading = false;
      _isDirty = false;
      _backgroundWorker = null;
    }

    #endregion

    #region Properties

    public ObservableCollection<Account> Accounts {
      get { return _accounts; }
    }

    public bool IsLockDefined {
      get {
        if (System.ComponentModel.DesignerProperties.IsInDesignTool) {
          return false;
        }
        var settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;
        return settings.Contains(HASH_KEY);
      }
    }

    public bool IsLocked {
      get { return _isLocked; }
      private set {
        _isLocked = value;
        NotifyPropertyChanged("IsLocked");
      }
    }

    public bool IsLoading {
      get { return _isLoading; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Checks only that the pin has at least four characters and the stored length; no hash is
    /// computed, so true here does not mean Unlock will succeed. Throws if either settings key is
    /// missing.
    /// </summary>
    public bool TryUnlock(string pin) {
      if (pin.Length < 4) {
        return false;
      }

      var settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;

      if (!settings.Contains(HASH_KEY)) {
        throw new aFx.ApplicationException("TryUnlock called but unable to verify pin.");
      }
      if (!settings.Contains(HASH_KEY_LENGTH)) {
        throw new aFx.ApplicationException("TryUnlock called but unable to verify pin length.");
      }

      var passwordLength = (int)settings[HASH_KEY_LENGTH];

      return (passwordLength == pin.Length);
    }

    /// <summary>
    /// Throws unless the service is locked and a hash is stored. A pin under four characters or
    /// with a different hash returns false and leaves the service locked; a match keeps the pin in
    /// memory, unlocks, and starts a load when the collection is empty.
    /// </summary>
    public bool Unlock(string pin) {

      if (!IsLocked || !IsLockDefined) {
        throw new aFx.ApplicationException("Unlock called but database is not locked.");
      }

      var settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;

      if (!settings.Contains(HASH_KEY)) {
        throw new aFx.ApplicationException("Unlock called but unable to verify pin.");
      }

      if (pin.Length < 4) {
        return false;
      }

      var storedHash = settings[HASH_KEY] as string;

      // The pin is both the HMAC key and the message, as in ChangeLock, so a given pin always
      // yields the same 64-character hex string.
      var key = Encoding.UTF8.GetBytes(pin);
      using (var hmac = new HMACSHA256(key)) {
        var buff = Encoding.UTF8.GetBytes(pin);
        var hashBuff = hmac.ComputeHash(buff);
        var hash = ConvertToString(hashBuff);

        if (string.Compare(storedHash, hash) != 0) {
          return false;
        }
      }

      _pin = pin;
      IsLocked = false;

      // Accounts still in memory from an earlier unlock are kept, not reloaded.
      if (_accounts.Count == 0) {
        _isLoading = true;
        FireOnLoading();
        var bg = new BackgroundWorker { WorkerSupportsCancellation = true };
        bg.DoWork += backgroundWorker_LoadData;
        bg.RunWorkerCompleted += backgroundWorker_LoadDataCompleted;
        bg.RunWorkerAsync();
        _backgroundWorker = bg;
      }

      return true;
    }

    /// <summary>
    /// Sets a new pin without checking the old one: stores its hash and length, keeps it in memory
    /// and leaves the service unlocked. Pins under four characters return false and change nothing.
    /// </summary>
    public bool ChangeLock(string pin) {
      if (pin.Length < 4) {
        return false;
      }

      _pin = pin;
      IsLocked = false;

      var key = Encoding.UTF8.GetBytes(pin);

      using (var hmac = new HMACSHA256(key)) {
        var buff = Encoding.UTF8.GetBytes(pin);
        var hashBuff = hmac.ComputeHash(buff);
        var hash = ConvertToString(hashBuff);

        var settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;
        settings[HASH_KEY] = hash;
        settings[HASH_KEY_LENGTH] = pin.Length;
      }

      // IsLockDefined reads settings directly, so a first pin, which turns it true, is announced
      // here.
      NotifyPropertyChanged("IsLockDefined");

      return true;
    }

    public IEnumerable<Account> GetAllAccounts() {
      return _accounts;
    }

    /// <summary>
    /// Returns null when no account has the id.
    /// </summary>
    public Account GetAccount(uint id) {
      Account result = null;
      try {
        System.Threading.Monitor.Enter(_accounts);
        IEnumerable<Account> allAccounts = GetAllAccounts();
        result = allAccounts.Where(a => a.Id == id).FirstOrDefault();
      } finally {
        System.Threading.Monitor.Exit(_accounts);
      }
      return result;
    }

    /// <summary>
    /// Removes the element equal to a probe Account that carries only the id, so matching rests on
    /// Account's equality. Returns true and marks the data dirty even when nothing was removed.
    /// </summary>
    public bool DeleteAccount(uint id) {
      var result = false;
      try {
        System.Threading.Monitor.Enter(_accounts);
        var acct = new Account { Id = id };
        _accounts.Remove(acct);
        result = true;
        _isDirty = true;
      } finally {
        System.Threading.Monitor.Exit(_accounts);
      }
      return result;
    }

    /// <summary>
    /// Succeeds only if src equals an element already in the list, then deletes and re-adds it,
    /// which moves it to the end. Monitor is reentrant, so the nested locks in DeleteAccount and
    /// AddAccount on this thread do not block.
    /// </summary>
    public bool UpdateAccount(Account src) {
      try {
        System.Threading.Monitor.Enter(_accounts);
        var index = _accounts.IndexOf(src);
        if (index == -1) {
          return false;
        }
        DeleteAccount(src.Id);
        AddAccount(src);
        _isDirty = true;
      } finally {
        System.Threading.Monitor.Exit(_accounts);
      }
      return true;
    }

    /// <summary>
    /// A zero id becomes 1 in an empty list, or one more than the largest id otherwise, so ids 1, 3
    /// and 7 give 8. A nonzero id is kept unchanged.
    /// </summary>
    public bool AddAccount(Account src) {
      try {
        System.Threading.Monitor.Enter(_accounts);
        // If our account list is empty, don't do the max id check. we're starting from 1
        if (_accounts.Count == 0 && src.Id == 0) {
          src.Id = 1;
          _accounts.Add(src);
          _isDirty = true;
          return true;
        }
        // Re-adds from UpdateAccount also pass here and get a fresh access time.
        src.LastAccessed = DateTime.Now;

        // if the new account has an invalid ID, set it to be 1 bigger.
        if (src.Id == 0) {
          var acct = _accounts.OrderByDescending(a => a.Id).Take(1);
          src.Id = acct.First().Id + 1;
        }

        _accounts.Add(src);
        _isDirty = true;
      } finally {
        System.Threading.Monitor.Exit(_accounts);
      }
      return true;
    }

    /// <summary>
    /// Also acts as the lock action. Returns false when no pin has been set.
    /// </summary>
    public bool Save() {
      if (!IsLockDefined) {
        return false;
      }

      // While loading or with no changes, nothing is written: a running load is asked to cancel
      // and dropped, and the service relocks.
      if (_isLoading || !_isDirty) {
        if (_isLoading && (_backgroundWorker != null)) {
          if (_backgroundWorker.IsBusy) {
            _backgroundWorker.CancelAsync();
          }
          _backgroundWorker = null;
        }
        if (IsLockDefined) {
          IsLocked = true;
        }
        return true;
      }

      IsolatedStorageFileStream fs = null;
      System.IO.Stream writeStream = null;
      MemoryStream memoryStream = null;
      try {
        // Waits for a load worker that still holds the lock and keeps edits out during
        // serialization.
        System.Threading.Monitor.Enter(_accounts);

        memoryStream = new MemoryStream();
        var ser = new XmlSerializer(typeof(ObservableCollection<Account>));
        ser.Serialize(memoryStream, _accounts);

        var store = IsolatedStorageFile.GetUserStoreForApplication();
        // Truncate empties the existing file so a shorter payload leaves no old bytes at its end.
        if (store.FileExists(ACCOUNT_DB_PATH)) {
          fs = store.OpenFile(ACCOUNT_DB_PATH, System.IO.FileMode.Truncate);
        } else {
          fs = store.OpenFile(ACCOUNT_DB_PATH, System.IO.FileMode.CreateNew);
        }

        var buff = memoryStream.ToArray();

        // Protected with no extra entropy; the load worker unprotects with the same null entropy.
        var encryptedData = ProtectedData.Protect(buff, null);
        var length = encryptedData.Length;

        writeStream = new StreamWriter(fs).BaseStream;
        writeStream.Write(encryptedData, 0, length);
        _isDirty = false;
      } finally {
        if (memoryStream != null) {
          memoryStream.Close();
        }
        if (writeStream != null) {
          writeStream.Close();
        }
        if (fs != null) {
          fs.Close();
        }
        System.Threading.Monitor.Exit(_accounts);
        // Runs in finally, so the service relocks even when serializing or writing throws.
        if (IsLockDefined) {
          IsLocked = true;
        }
      }
      return true;
    }

    /// <summary>
    /// XML-serializes the object, protects it and returns Base64 text; null gives an empty string.
    /// Needs a defined lock but not an unlocked service.
    /// </summary>
    public string Encrypt<T>(T objToEncrypt) where T : class {
      if (objToEncrypt == null) {
        return string.Empty;
      }

      if (!IsLockDefined) {
        throw new aFx.ApplicationException("Encrypt<T> called but no lock defined.");
      }

      MemoryStream memoryStream = null;
      try {
        memoryStream = new MemoryStream();
        var ser = new XmlSerializer(typeof(T));
        ser.Serialize(memoryStream, objToEncrypt);

        var buff = memoryStream.ToArray();
        var encryptedData = ProtectedData.Protect(buff, null);

        return Convert.ToBase64String(encryptedData);
      } finally {
        if (memoryStream != null) {
          memoryStream.Close();
        }
      }
    }
    /// <summary>
    /// Undoes Encrypt: Base64 to bytes, unprotect, XML-deserialize. Empty input gives null; a pin
    /// must be in memory, which only Unlock or ChangeLock sets.
    /// </summary>
    public T Decrypt<T>(string dataToDecrypt) where T : class {
      if (string.IsNullOrEmpty(dataToDecrypt)) {
        return null;
      }
      if (!IsLockDefined) {
        throw new aFx.ApplicationException("Decrypt<T> called but no lock defined.");
      }
      if (string.IsNullOrEmpty(_pin)) {
        throw new aFx.ApplicationException("Decrypt<T> called but no pin defined.");
      }

      MemoryStream memoryStream = null;
      try {
        var encryptedData = Convert.FromBase64String(dataToDecrypt);
        var buff = ProtectedData.Unprotect(encryptedData, null);

        memoryStream = new MemoryStream(buff);
        var ser = new XmlSerializer(typeof(T));
        object obj = ser.Deserialize(memoryStream);
        return obj as T;
      } finally {
        if (memoryStream != null) {
          memoryStream.Close();
        }
      }
    }

    #endregion

    #region Helper methods

    /// <summary>
    /// A cancelled load returns without merging or raising LoadingComplete. Otherwise accounts are
    /// appended one by one to the existing collection, and LoadingComplete is raised even if
    /// merging throws.
    /// </summary>
    private void backgroundWorker_LoadDataCompleted(object sender, RunWorkerCompletedEventArgs e) {
      // if they press "lock" while the thread is still loading the e will be cancelled
      if (e.Cancelled)
        return;

      try {
        System.Threading.Monitor.Enter(_accounts);
        var result = e.Result as ObservableCollection<Account>;

        if (result != null) {
          foreach (var account in result) {
            _accounts.Add(account);
          }
        }
      } finally {
        System.Threading.Monitor.Exit(_accounts);

        _isLoading = false;
        FireOnLoadingComplete();
      }
    }

    /// <summary>
    /// Holds the collection lock for the whole read, so edits and Save wait. Cancellation is
    /// checked between costly stages; a missing or empty file leaves e.Result null, which the
    /// completion handler treats as nothing to add.
    /// </summary>
    private void backgroundWorker_LoadData(object sender, DoWorkEventArgs e) {
      IsolatedStorageFileStream fs = null;
      Stream readStream = null;
      var bg = sender as BackgroundWorker;
      MemoryStream memoryStream = null;

      try {
        System.Threading.Monitor.Enter(_accounts);

        if (bg.CancellationPending) {
          e.Cancel = true;
          return;
        }
        var store = IsolatedStorageFile.GetUserStoreForApplication();

        if (!store.FileExists(ACCOUNT_DB_PATH)) {
          return;
        }

        fs = store.OpenFile(ACCOUNT_DB_PATH, System.IO.FileMode.Open);

        var length = fs.Length;
        byte[] buff;
        if (length > 0) {
          if (bg.CancellationPending) {
            e.Cancel = true;
            return;
          }
          buff = new byte[length];

          readStream = new StreamReader(fs).BaseStream;
          readStream.Read(buff, 0, (int)length);

          if (bg.CancellationPending) {
            e.Cancel = true;
            return;
          }
          var decryptedData = ProtectedData.Unprotect(buff, null);
          memoryStream = new MemoryStream(decryptedData);

          if (bg.CancellationPending) {
            e.Cancel = true;
            return;
          }

          var ser = new XmlSerializer(typeof(ObservableCollection<Account>));
          object obj = ser.Deserialize(memoryStream);

          // deserialize may take a while, check if the user has cancelled
          if (bg.CancellationPending) {
            e.Cancel = true;
            return;
          }
          e.Result = obj as ObservableCollection<Account>;
        }
      } finally {
        if (memoryStream != null) {
          memoryStream.Close();
        }
        if (readStream != null) {
          readStream.Close();
        }
        if (fs != null) {
          fs.Close();
        }
        System.Threading.Monitor.Exit(_accounts);
      }
    }

    /// <summary>
    /// Writes each byte as two uppercase hex digits, so { 0x0A, 0xFF } gives "0AFF" and a 32-byte
    /// hash gives 64 characters; null gives an empty string.
    /// </summary>
    private static string ConvertToString(byte[] buff) {
      if (buff == null) {
        return string.Empty;
      }

      var result = string.Empty;
      for (var i = 0; i < buff.Length; i++) {
        result += buff[i].ToString("X2");
      }

      return result;
    }

    #endregion

    public event EventHandler Loading;

    private void FireOnLoading() {
      if (Loading != null) {
        Loading(this, new EventArgs());
      }
    }

    public event EventHandler LoadingComplete;

    private void FireOnLoadingComplete() {
      if (LoadingComplete != null) {
        LoadingComplete(this, new EventArgs());
      }
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string propertyName) {
      // Copying the delegate first means a handler removed between the check and the call cannot
      // leave a null to invoke.
      var temp = PropertyChanged;
      if (temp != null) {
        temp(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion
  }
}

/*
 * Declares the contract for a pin-locked account store: unlocking and setting the pin, reading and
 * editing accounts, saving, and Base64 encryption of serializable objects, with loading events and
 * change notification for lock and loading state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PassMate.Models;
using System.Collections.ObjectModel;

namespace PassMate.Services {
  public interface IAccountService : INotifyPropertyChanged {
    ObservableCollection<Account> Accounts { get; }
    bool IsLockDefined { get; }
    bool IsLocked { get; }
    bool IsLoading { get; }

    bool Unlock(string pin);
    bool TryUnlock(string pin);
    bool ChangeLock(string pin);

    IEnumerable<Account> GetAllAccounts();
    Account GetAccount(uint id);

    bool DeleteAccount(uint id);
    bool UpdateAccount(Account src);
    bool AddAccount(Account src);

    bool Save();

    string Encrypt<T>(T objToEncrypt) where T : class;
    T Decrypt<T>(string dataToDecrypt) where T : class;

    event EventHandler Loading;
    event EventHandler LoadingComplete;
  }
}

// Stand-in for the Windows Phone platform: the application's settings, kept in its isolated store.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";

        private static readonly object SyncRoot = new object();
        private static IsolatedStorageSettings _applicationSettings;

        private readonly Dictionary<string, object> _values;

        private IsolatedStorageSettings(Dictionary<string, object> values)
        {
            _values = values;
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (SyncRoot)
                {
                    if (_applicationSettings == null)
                    {
                        _applicationSettings = new IsolatedStorageSettings(Load());
                    }
                    return _applicationSettings;
                }
            }
        }

        public object this[string key]
        {
            get
            {
                lock (SyncRoot)
                {
                    return _values[key];
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    _values[key] = value;
                    // Every assignment writes the whole dictionary to the store at once here. The
                    // platform keeps changes in memory until Save is called or the application
                    // closes.
                    Save();
                }
            }
        }

        public bool Contains(string key)
        {
            lock (SyncRoot)
            {
                return _values.ContainsKey(key);
            }
        }

        private static DataContractSerializer CreateSerializer()
        {
            return new DataContractSerializer(typeof(Dictionary<string, object>));
        }

        private static Dictionary<string, object> Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return new Dictionary<string, object>();
                }
                using (IsolatedStorageFileStream stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                {
                    return (Dictionary<string, object>)CreateSerializer().ReadObject(stream);
                }
            }
        }

        private void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
            {
                CreateSerializer().WriteObject(stream, _values);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using AlriRo.TelmeZa;

namespace AlriRo.PeristentLayer
{
    /// <summary>
    /// This class lets you store and access stored inforamtion about the application
    /// </summary>
    public class PersistentLayer : IPersistanceLayer
    {
        /// <summary>
        /// Every read and every editor works on this one private preferences file, named by PREF.
        /// </summary>
        ISharedPreferences _prefs;
        const string TAG = "PersistentLayer";
        const string PREF = "PreferencesFile";


        /// <summary>
        /// Clas PersistenLayer : single ton
        /// </summary>
        private static PersistentLayer _instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlriRo.PeristentLayer.PersistentLayer" /> class.
        /// 
        /// </summary>
        private PersistentLayer()
        {
            //Preferences Initailize
            _prefs = Application.Context.GetSharedPreferences(PREF, FileCreationMode.Private);
        }

        #region IPreferencesLayer Methods

        /// <summary>
        /// Gets the int.
        /// </summary>
        /// <returns>The int.</returns>
        /// <param name="defVal">Def value.</param>
        /// <param name="key">Key.</param>
        public int GetInt(string key, int defVal = 0)
        {
            return _prefs.GetInt(key, defVal);
        }

        /// <summary>
        /// Gets the long.
        /// </summary>
        /// <returns>The long.</returns>
        /// <param name="defVal">Def value.</param>
        /// <param name="key">Key.</param>
        public long GetLong(string key, long defVal = 0L)
        {
            return _prefs.GetLong(key, defVal);
        }

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="defVal">Def value.</param>
        /// <param name="key">Key.</param>
        public string GetString(string key, string defVal = null)
        {
            return _prefs.GetString(key, defVal);
        }

        /// <summary>
        /// Gets the string set.
        /// </summary>
        /// <returns>The string set.</returns>
        /// <param name="defVal">Def value.</param>
        /// <param name="key">Key.</param>
        public ICollection<string> GetStringSet(string key, ICollection<string> defVal = null)
        {
            return _prefs.GetStringSet(key, defVal);
        }

        /// <summary>
        /// Gets the bool.
        /// </summary>
        /// <returns>The bool.</returns>
        /// <param name="defVal">Def value.</param>
        /// <param name="key">Key.</param>
        public bool GetBool(string key, bool defVal = false)
        {
            return _prefs.GetBoolean(key, defVal);
        }

        /// <summary>
        /// Gets the date time.
        /// </summary>
        /// <returns>The date time.</returns>
        /// <param name="defVal">Def value.</param>
        /// <param name="key">Key.</param>
        public DateTime GetDateTime(string key, DateTime defVal = default(DateTime))
        {
            // This guard is needed. Without it, the long.MinValue fallback would reach
            // FromFileTimeUtc, which throws for negative values.
            if (!HasKey(key)) return defVal;
            
            var longRp = GetLong(key, long.MinValue);
            // The value is stored as a Windows file time in 100-nanosecond ticks, as PutDateTime
            // writes it. The result has Kind Utc. A stored 10,000,000 reads back as one second
            // past the file-time start.
            return DateTime.FromFileTimeUtc(longRp);
        }

        /// <summary>
        /// Determines whether this instance has key the specified key.
        /// </summary>
        /// <returns><c>true</c> if this instance has key the specified key; otherwise, <c>false</c>.</returns>
        /// <param name="key">Key.</param>
        public bool HasKey(string key)
        {
            return _prefs.Contains(key);
        }

        /// <summary>
        /// Edit this instance.
        /// </summary>
        public IPersistanceLayerEditor Edit()
        {
            // Each call wraps a new Android editor. Its changes stay pending until Commit is
            // called.
            return new PersistanceLayerEditor(_prefs.Edit());
        }

        #endregion IPreferencesLayer Methods

        /// <summary>
        /// Gets the instance.
        /// 
        /// </summary>
        /// <value>The instance.</value>
        public static PersistentLayer Instance
        {
            get
            {
                // The instance is created on first access, and later calls return that same
                // instance.
                if (_instance == null)
                {
                    _instance = new PersistentLayer();
                }

                return _instance;
            }
        }


        /// <summary>
        /// Instantiates new persitence layer editor interface
        /// </summary>
        class PersistanceLayerEditor : IPersistanceLayerEditor
        {
            private ISharedPreferencesEditor _editor;
            public PersistanceLayerEditor(ISharedPreferencesEditor editor)
            {
                _editor = editor;
            }

            #region IPersistenceLayerEditor Methods
            public IPersistanceLayerEditor PutInt(string key, int val)
            {
                _editor.PutInt(key, val);
                // Returning this lets several puts be chained before one Commit.
                return this;
            }

            public IPersistanceLayerEditor PutLong(string key, long val)
            {
                _editor.PutLong(key, val);
                return this;
            }

            public IPersistanceLayerEditor PutString(string key, string val)
            {
                _editor.PutString(key, val);
                return this;
            }

            public IPersistanceLayerEditor PutStringSet(string key, ICollection<string> values)
            {
                _editor.PutStringSet(key, values);
                return this;
            }

            public IPersistanceLayerEditor PutBool(string key, bool val)
            {
                _editor.PutBoolean(key, val);
                return this;
            }

            public IPersistanceLayerEditor PutDateTime(string key, DateTime val)
            {
                // ToFileTimeUtc converts local times to UTC first. It throws for values before the
                // file-time start, such as default(DateTime).
                _editor.PutLong(key, val.ToFileTimeUtc());
                return this;
            }

            public IPersistanceLayerEditor RemoveKey(string key)
            {
                _editor.Remove(key);
                return this;
            }

            public void Commit()
            {
                // Apply updates the in-memory preferences at once and writes to disk in the
                // background. It reports no success or failure.
                _editor.Apply();
            }

            #endregion IPersistenceLayerEditor Methods
        }
    }
}

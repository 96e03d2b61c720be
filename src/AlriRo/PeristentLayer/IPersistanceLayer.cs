/*
 * Defines a typed key-value settings store and the chained editor that writes to it. Each getter
 * takes a fallback value from its caller, such as false for "First Load" or null for "Custom Url".
 * Writes go through Edit(), which returns an editor whose Put and Remove calls each return the
 * editor itself.
 */
using System;
using System.Collections.Generic;

namespace AlriRo.PeristentLayer
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member 'IPersistanceLayer'
    public interface IPersistanceLayer
    {
        int GetInt(string key, int defVal);
        long GetLong(string key, long defVal);
        string GetString(string key, string defVal);
        bool GetBool(string key, bool defVal);
        DateTime GetDateTime(string key, DateTime defVal);
        bool HasKey(string key);
        /// <summary>
        /// Callers in this program write in one chain that ends in Commit, as in
        /// Edit().PutBool("flip", false).Commit().
        /// </summary>
        IPersistanceLayerEditor Edit();
    }

    public interface IPersistanceLayerEditor
    {
        IPersistanceLayerEditor PutInt(string key, int val);
        IPersistanceLayerEditor PutLong(string key, long val);
        IPersistanceLayerEditor PutString(string key, string val);
        IPersistanceLayerEditor PutStringSet(string key, ICollection<string> values);
        IPersistanceLayerEditor PutBool(string key, bool val);
        IPersistanceLayerEditor PutDateTime(string key, DateTime val);
        IPersistanceLayerEditor RemoveKey(string key);
        /// <summary>
        /// Commit returns nothing, so a chain of writes always ends here.
        /// </summary>
        void Commit();
    }
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member 'IPersistanceLayer'
}

/*
 * Copies the entries of a NameValueCollection or a StringDictionary into a private dictionary so
 * they can travel inside a serializable object. It later copies them back into a live collection,
 * and a null source gives a null result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net.Mail;
namespace Evvilix.Sys.Lib.Mail;

[Serializable]
internal class SerializableCollection
{
    private readonly Dictionary<string,string> _collection = new();
    internal static SerializableCollection GetSerializableCollection(NameValueCollection col)
    {
        if (col == null) return null;
        SerializableCollection sc = new SerializableCollection();
        // A key with several values is read through the indexer, which joins them with commas, so
        // they come back as one value.
        foreach (string key in col.Keys)
            sc._collection.Add(key, col[key]);

        return sc;
    }

    internal static SerializableCollection GetSerializableCollection(StringDictionary col)
    {
        if (col == null) return null;

        SerializableCollection sc = new SerializableCollection();
        // StringDictionary stores keys in lower case, so the keys copied here and restored later
        // are lower case.
        foreach (string key in col.Keys)
            sc._collection.Add(key, col[key]);

        return sc;
    }

    internal void SetColletion(NameValueCollection scol)
    {
        // NameValueCollection.Add appends, so a key already present in the target ends up with
        // both values.
        foreach (string key in _collection.Keys)
            scol.Add(key, _collection[key]);
    }

    internal void SetColletion(StringDictionary scol)
    {
        foreach (string key in _collection.Keys)
        {
            // An existing key is overwritten instead of added, because StringDictionary.Add throws
            // on a duplicate key.
            if (scol.ContainsKey(key))
                scol[key] = _collection[key];
            else
                scol.Add(key, _collection[key]);
        }
    }
} 

using System;
using System.Collections;

namespace SELVEZA.SharedLibrary.Storage
{
    /// <summary>
    /// Typed key/value settings store, implemented by PrivateProfile and ImageInfoManager.
    /// </summary>
    public interface IPrivateProfile
    {
        object GetProperty(string key);
        object GetProperty(string key, object defaultvalue);
        int GetProperty(string key, int defaultvalue);
        bool GetProperty(string key, bool defaultvalue);
        short GetProperty(string key, short defaultvalue);
        byte GetProperty(string key, byte defaultvalue);
        float GetProperty(string key, float defaultvalue);
        double GetProperty(string key, double defaultvalue);
        string GetProperty(string key, string defaultvalue);
        Enum GetProperty(string key, Enum defaultvalue);
        int[] GetProperty(string key, int[] defaultvalue);
        void SetProperty(string key, object val);
        void RemoveProperty(string key);
        Hashtable GetHashTable();
        IPrivateProfile Clone();
        event PrivateProfileEventHandler PropertyChanged;
    }

    /// <summary>
    /// Tells which key of a profile changed, and from what to what.
    /// </summary>
    public class PrivateProfileEventArgs : EventArgs
    {
        public PrivateProfileEventArgs(object sender, string key, object oldValue, object newValue)
        {
            Sender = sender;
            Key = key;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object Sender { get; private set; }
        public string Key { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    /// <summary>
    /// A profile XML node that is neither a Property nor an XmlConvertableProperty.
    /// </summary>
    public class UnknownPrivateProfileNodeException : Exception
    {
        public UnknownPrivateProfileNodeException(string nodeName)
            : base("Unknown private profile node: " + nodeName)
        {
        }
    }

    /// <summary>
    /// The profile file could not be loaded.
    /// </summary>
    public class PrivateProfileFileLoadException : Exception
    {
        public PrivateProfileFileLoadException()
            : base("The private profile file could not be loaded.")
        {
        }
    }

    /// <summary>
    /// Orders the profile keys (as text, ordinal) for the XML output.
    /// </summary>
    public class MySort : IComparer
    {
        public int Compare(object x, object y)
        {
            return string.CompareOrdinal(x == null ? null : x.ToString(), y == null ? null : y.ToString());
        }
    }
}

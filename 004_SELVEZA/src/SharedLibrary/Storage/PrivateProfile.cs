/*
 * Stores named settings in a Hashtable and moves them to and from XML. Plain values are written as
 * Property elements with key and value text attributes, and values implementing IXmlConvertable as
 * XmlConvertableProperty elements holding their own XML. Loading keeps plain values as text and
 * convertible ones as raw XmlElements, until a GetProperty call with a convertible default turns
 * the element into an object and caches it. The typed GetProperty overloads read the stored object
 * as text and parse it, falling back to the default, and float and double values are formatted and
 * parsed with one fixed culture.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace SELVEZA.SharedLibrary.Storage
{
    public class PrivateProfile : IPrivateProfile, IXmlConvertable
    {
        protected Hashtable privateProfile = new Hashtable();

        /// <summary>
        /// A fixed culture makes numbers written on one machine parse the same on any other,
        /// whatever its regional settings.
        /// </summary>
        private CultureInfo culture
            = CultureInfo.CreateSpecificCulture("en-GB");
        /// <summary>
        /// AllowExponent is needed because a double such as 0.00001 is formatted as 1E-05.
        /// </summary>
        private NumberStyles numberStyle
            = NumberStyles.Number | NumberStyles.AllowExponent;

        public PrivateProfile()
        {
        }

        /// <summary>
        /// The table is copied, so callers can add or remove keys without touching this profile,
        /// but the values themselves are shared.
        /// </summary>
        public Hashtable GetHashTable()
        {
            return (Hashtable)privateProfile.Clone();
        }

        /// <summary>
        /// A missing key with a non-null default stores that default, so ToXmlElement writes it out
        /// later.
        /// </summary>
        public object GetProperty(string key, object defaultvalue)
        {
            if (!privateProfile.ContainsKey(key))
            {
                if(defaultvalue!=null)
                    privateProfile[key] = defaultvalue;
                return defaultvalue;
            }

            object retval = privateProfile[key];

            // An XmlElement here was kept by SetValueFromXmlElement, and its first child is the
            // element ToXmlElement wrote for the object. The converted result replaces it in the
            // table, so the conversion happens only once.
            if(defaultvalue is IXmlConvertable && retval is XmlElement)
            {
                retval = privateProfile[key] = 
                    ((IXmlConvertable)defaultvalue).FromXmlElement(
                    (XmlElement)((XmlElement)retval).FirstChild);
            }

            return retval;
        }

        public object GetProperty(string key)
        {
            return GetProperty(key, (object)null);
        }

        /// <summary>
        /// Gets an int property, or returns the default value if parse fails.
        /// </summary>
        public int GetProperty(string key, int defaultvalue)
        {
            int val;
            // The default is boxed for the object overload, so a missing key is stored as an int.
            // Loaded text such as "42" parses to 42, and text that does not parse gives the
            // default.
            if (int.TryParse(GetProperty(key, (object)defaultvalue).ToString(),
                out val))
                return val;
            else
                return defaultvalue;
        }

        /// <summary>
        /// Gets a bool property, or returns the default value if parse fails.
        /// </summary>
        public bool GetProperty(string key, bool defaultvalue)
        {
            bool val;
            if (bool.TryParse(GetProperty(key, (object)defaultvalue).ToString(),
                out val))
                return val;
            else
                return defaultvalue;
        }

        /// <summary>
        /// Gets a short property, or returns the default value if parse fails.
        /// </summary>
        public short GetProperty(string key, short defaultvalue)
        {
            short val;
            if (short.TryParse(GetProperty(key, (object)defaultvalue).ToString(), 
                out val))
                return val;
            else
                return defaultvalue;
        }

        /// <summary>
        /// Gets a byte property, or returns the default value if parse fails.
        /// </summary>
        public byte GetProperty(string key, byte defaultvalue)
        {
            byte val;
            if (byte.TryParse(GetProperty(key, (object)defaultvalue).ToString(), 
                out val))
                return val;
            else
                return defaultvalue;
        }

        /// <summary>
        /// Gets a float property, or returns the default value if parse fails.
        /// </summary>
        public float GetProperty(string key, float defaultvalue)
        {
            float val;
            // The value is turned into text with the same culture and styles used when saving, so
            // the stored text "0.5" parses back to 0.5.
            string value = 
                SingleValueToString(GetProperty(key, (object)defaultvalue));
            if (float.TryParse(value, numberStyle, culture, out val))
                return val;
            else
                return defaultvalue;
        }

        /// <summary>
        /// Gets a double property, or returns the default value if parse fails.
        /// </summary>
        public double GetProperty(string key, double defaultvalue)
        {
            double val;
            string value = 
               SingleValueToString(GetProperty(key, (object)defaultvalue));
            if (double.TryParse(value, numberStyle, culture, out val))
                return val;
            else
                return defaultvalue;
        }

        /// <summary>
        /// Gets a string property, or returns the default value if it is not set.
        /// </summary>
        public string GetProperty(string key, string defaultvalue)
        {
            return GetProperty(key, (object)defaultvalue).ToString();
        }

        /// <summary>
        /// GetProperty(key) stores nothing, so for a missing key it gives null, the ToString call
        /// throws and the default is returned. Any failure of Enum.Parse is handled the same way.
        /// </summary>
        public Enum GetProperty(string key, Enum defaultvalue)
        {
            Enum retval = defaultvalue;
            try
            {
                retval = (Enum)Enum.Parse(
                    defaultvalue.GetType(), GetProperty(key).ToString());
            }
            catch { }
            return retval;
        }

        public int[] GetProperty(string key, int[] defaultvalue)
        {
            object val = GetProperty(key, (object)defaultvalue);
            string valString = "";
            // A stored array is returned as the same object, not a copy.
            if (val is int[])
                return (int[])val;
            else
                valString = val.ToString();

            // Text written by ArrayToString, such as "1, 2, 3", splits into "1", " 2" and " 3",
            // and int.TryParse accepts the leading spaces, giving {1, 2, 3}. One bad item returns
            // the whole default, and empty text gives an empty array.
            string[] items = valString.Split(new char[] { ',' },
                StringSplitOptions.RemoveEmptyEntries);
            int[] retval = new int[items.Length];
            bool all = true;
            for (int i = 0; i < items.Length; i++)
                if (!int.TryParse(items[i], out retval[i]))
                    all = false;
            if (!all)
                return defaultvalue;
            else
                return retval;
        }

        public event PrivateProfileEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(PrivateProfileEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        /// <summary>
        /// The value is stored and the event raised only when the new value differs by Equals from
        /// the old one. A new key always qualifies, with a null old value. A boxed 5 does not equal
        /// the loaded text "5", so setting it replaces the text and raises the event.
        /// </summary>
        public void SetProperty(string key, object val)
        {
            object old;
            old = privateProfile[key];

            if (!val.Equals(old))
            {
                privateProfile[key] = val;
                OnPropertyChanged(
                    new PrivateProfileEventArgs(this, key, old, val));
            }
        }

        /// <summary>
        /// No event is raised, and Hashtable.Remove ignores a missing key.
        /// </summary>
        public void RemoveProperty(string key)
        {
            privateProfile.Remove(key);
        }

        /// <summary>
        /// Sets the profile values from an XmlElement
        /// </summary>
        public void SetValueFromXmlElement(XmlElement element)
        {
            // Keys from the element overwrite existing entries, and keys not in it stay. A child
            // with any other name stops the load with an exception, and the children before it
            // remain stored.
            XmlNodeList nl = element.ChildNodes;
            foreach (XmlElement el in nl)
            {
                if (el.Name == "Property")
                {
                    // this is a regular property, everything is read as text.
                    // We can convert it later.
                    privateProfile[el.Attributes["key"].InnerText] =
                        el.Attributes["value"].InnerText;
                }
                else if (el.Name == "XmlConvertableProperty")
                {
                    // this is an xml convertable property. We must save 
                    // the XmlConvertable till the first time GetProperty 
                    // with a reference for this property. 
                    privateProfile[el.Attributes["key"].InnerText] = el; 
                }
                else
                    throw new UnknownPrivateProfileNodeException(el.Name);
            }
        }

        /// <summary>
        /// Returns a new PrivateProfile filled from the element rather than loading into this
        /// instance.
        /// </summary>
        public virtual object FromXmlElement(XmlElement element)
        {
            PrivateProfile retval = new PrivateProfile();
            retval.SetValueFromXmlElement(element);
            return retval;
        }

        public virtual XmlElement ToXmlElement(XmlDocument doc)
        {
            XmlElement retval = 
                doc.CreateElement("PrivateProfile");

            // sort the hashtable
            SortedList work = new SortedList(privateProfile,
                new MySort());

            // Entries are emitted in the order set by the MySort comparer, so the output does not
            // depend on the hash table's internal order.
            foreach (DictionaryEntry entry in work)
            {
                // Null values are skipped, so they do not survive a save and reload.
                if (entry.Value == null)
                    continue;

                // An element never converted by GetProperty is copied back unchanged; ImportNode
                // is needed because it belongs to the document it was loaded from.
                if (entry.Value is XmlElement)
                {
                   retval.AppendChild(
                        doc.ImportNode((XmlElement)entry.Value, true));
                   continue;
                }

                if (entry.Value is IXmlConvertable)
                {
                    XmlElement elSub =
                        doc.CreateElement("XmlConvertableProperty");
                    XmlAttribute attrKey =
                        doc.CreateAttribute("key");
                    attrKey.InnerText = entry.Key.ToString();
                    elSub.Attributes.Append(attrKey);

                    elSub.AppendChild(
                        ((IXmlConvertable)entry.Value).ToXmlElement(doc));

                    retval.AppendChild(elSub);

                    continue;
                }

                string valueName = entry.Key.ToString();
                XmlElement el = doc.CreateElement("Property");

                XmlAttribute attr = doc.CreateAttribute("key");
                attr.InnerText = valueName;
                el.Attributes.Append(attr);

                XmlAttribute val = doc.CreateAttribute("value");

                if (entry.Value is int[])
                    val.InnerText = ArrayToString((int[])entry.Value);
                else
                    val.InnerText = SingleValueToString(entry.Value);

                el.Attributes.Append(val);

                retval.AppendChild(el);
            }

            return retval;
        }

        /// <summary>
        /// The copy is a plain PrivateProfile that shares the values and has no PropertyChanged
        /// handlers.
        /// </summary>
        public IPrivateProfile Clone()
        {
            // shallow clone
            PrivateProfile retval = new PrivateProfile();

            retval.privateProfile = (Hashtable)privateProfile.Clone();

            return retval;
        }

        // private methods

        private string SingleValueToString(object value)
        {
            if (value is float)
                return ((float)value).ToString(culture);
            if (value is double)
                return ((double)value).ToString(culture);
            return value.ToString();
        }

        /// <summary>
        /// {1, 2, 3} builds "1, 2, 3, " and the trailing separator is cut to give "1, 2, 3"; an
        /// empty array gives an empty string.
        /// </summary>
        private String ArrayToString(int[] value)
        {
            string sVal = "";
            for (int i = 0; i < value.Length; i++)
                sVal = sVal + value[i].ToString() + ", ";
            if (sVal.Length > 2)
                sVal = sVal.Substring(0, sVal.Length - 2);
            return sVal;
        }
    }
}

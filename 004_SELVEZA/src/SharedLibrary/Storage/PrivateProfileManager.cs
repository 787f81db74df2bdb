/*
 * Keeps a set of profile settings in memory and stores it as an XML file. A PrivateProfileManager
 * owns one PrivateProfile and passes property reads, writes, XML conversion and cloning on to it.
 * The manager's own work is choosing the file path, checking the file version and wrapping the
 * profile's XML in a root element that carries the version. A path must be set by the path
 * constructor, Load or SaveAs before Save or any load can work.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace SELVEZA.SharedLibrary.Storage
{
    public sealed class PrivateProfileManager : IDisposable
    {
        private string privateProfilePath;
        private string ProfilePath
        {
            get
            {
                return privateProfilePath;
            }
        }
        private PrivateProfile Profile
        {
            get
            {
                return privateProfile;
            }
            set
            {
                privateProfile = value;
            }
        }

        /// <summary>
        /// Written as the root's fileversion attribute on save; on load, a file whose attribute has
        /// any other value, such as "1.0", is rejected.
        /// </summary>
        readonly string privateProfileFileVersion = "1.1";
        readonly string privateProfileXmlRootNodeName = "PrivateProfile";

        /// <summary>
        /// Resolves to the user's application data folder followed by .Component and
        /// PrivateProfileConfig; LoadPrivateProfile creates this directory before every load,
        /// whatever directory the profile path itself points to.
        /// </summary>
        private string configDirectory =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                              Path.DirectorySeparatorChar + ".Component" +
                              Path.DirectorySeparatorChar + "PrivateProfileConfig" +
                              Path.DirectorySeparatorChar;
        /// <summary>
        /// Starts as a fresh profile, so a manager built without a path can still get and set
        /// properties in memory.
        /// </summary>
        private PrivateProfile privateProfile = new PrivateProfile();

        public PrivateProfileManager()
        {

        }

        public PrivateProfileManager(string profilePath)
        {
            // With a null or empty path nothing is loaded and the path stays unset.
            if (!(string.IsNullOrEmpty(profilePath)))
            {
                // A relative name such as "app.xml" becomes the startup folder, then a separator,
                // then "app.xml".
                if (!Path.IsPathRooted(profilePath))
                {
                    profilePath = Application.StartupPath + Path.DirectorySeparatorChar + profilePath;
                }

                privateProfilePath = profilePath;

                LoadPrivateProfile();
            }
        }

        ~PrivateProfileManager()
        {

        }


        public void Dispose()
        {
        }

        public void Save()
        {
            SavePrivateProfile();
        }

        /// <summary>
        /// 주어진 경로에 다른 이름으로 저장한다.
        /// </summary>
        /// <param name="filePath">파일패스</param>
        public void SaveAs(string filePath)
        {
            // The path changes before writing, and the reload afterwards reads back from the new
            // file what was just written, throwing if it cannot be read.
            privateProfilePath = filePath;
            SavePrivateProfile();
            LoadPrivateProfile();
        }

        public void Load(string profilePath)
        {
            // Unlike the constructor, a relative path is not resolved against the startup folder,
            // so the file calls treat it as relative to the current directory.
            privateProfilePath = profilePath;

            LoadPrivateProfile();
        }

        public object GetProperty(string key, object defaultValue)
        {
            return privateProfile.GetProperty(key, defaultValue);
        }

        public object GetProperty(string key)
        {
            return privateProfile.GetProperty(key);
        }

        /// <summary>
        /// The overload is picked by the default's static type: GetProperty(k, 5) uses the int
        /// version and 5.0 the double one, while short or byte need a cast.
        /// </summary>
        public int GetProperty(string key, int defaultValue)
        {
            return privateProfile.GetProperty(key, defaultValue);
        }

        public bool GetProperty(string key, bool defaultValue)
        {
            return privateProfile.GetProperty(key, defaultValue);
        }

        public short GetProperty(string key, short defaultValue)
        {
            return privateProfile.GetProperty(key, defaultValue);
        }

        public byte GetProperty(string key, byte defaultValue)
        {
            return privateProfile.GetProperty(key, defaultValue);
        }

        public float GetProperty(string key, float defaultValue)
        {
            return privateProfile.GetProperty(key, defaultValue);
        }

        public double GetProperty(string key, double defaultValue)
        {
            return privateProfile.GetProperty(key, defaultValue);
        }

        public string GetProperty(string key, string defaultValue)
        {
            return privateProfile.GetProperty(key, defaultValue);
        }

        public Enum GetProperty(string key, Enum defaultValue)
        {
            return privateProfile.GetProperty(key, defaultValue);
        }

        public int[] GetProperty(string key, int[] defaultValue)
        {
            return privateProfile.GetProperty(key, defaultValue);
        }

        public void SetProperty(string key, object val)
        {
            privateProfile.SetProperty(key, val);
        }
        
        private void SetValueFromXmlElement(XmlElement element)
        {
            privateProfile.SetValueFromXmlElement(element);
        }

        private void OnPropertyChanged(PrivateProfileEventArgs e)
        {
            privateProfile.OnPropertyChanged(e);
        }

        /// <summary>
        /// Config 디렉터리가 없을 경우 자동으로 만들어 준다.
        /// Config 파일이 없을 경우 새로 저장한 뒤, Config 파일을 Load한다.
        /// </summary>
        private void LoadPrivateProfile()
        {
            if (!Directory.Exists(configDirectory))
            {
                Directory.CreateDirectory(configDirectory);
            }

            // A missing file is first created from the in-memory profile, so the load below reads
            // back the current values instead of failing.
            if (!File.Exists(privateProfilePath))
            {
                SavePrivateProfile();
            }

            // A failed read or a version mismatch surfaces here as an exception rather than a
            // false result.
            if (!LoadPrivateProfileFromFile(privateProfilePath))
            {
                throw new PrivateProfileFileLoadException();
            }
        }

        private void SavePrivateProfile()
        {
            WritePrivateProfileToFile(privateProfilePath);
        }

        // xml 로드/라이트 함수 도메인 
        private bool LoadPrivateProfileFromFile(string fileName)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                // A null resolver keeps Load from fetching external DTDs or entities that the file
                // references.
                document.XmlResolver = null;
                document.Load(fileName);

                try
                {
                    // If the attribute is missing, the indexer gives null and this line throws;
                    // the fallback below throws the same way and is swallowed, so a file without
                    // fileversion still loads.
                    if (document.DocumentElement.Attributes["fileversion"].InnerText != privateProfileFileVersion)
                    {
                        return false;
                    }
                }
                catch
                {
                    try
                    {
                        if (document.DocumentElement.Attributes["fileversion"].Value != privateProfileFileVersion)
                        {
                            return false;
                        }
                    }
                    catch
                    {
                        ;
                    }
                }

                // Only a child element named PrivateProfile under the root is handed to the
                // profile; other children are ignored here.
                SetValueFromXmlElement(document.DocumentElement[privateProfileXmlRootNodeName]);
            }
            catch (Exception exc)
            {
                // Any exception, including one from a malformed or missing file, is logged to the
                // console and reported as false.
                Console.WriteLine("Exception while load PrivateProfile from stream :\n " + exc.ToString());

                return false;
            }

            return true;
        }

        private void WritePrivateProfileToFile(string fileName)
        {
            XmlDocument document = new XmlDocument();
            // Builds an empty root carrying fileversion="1.1", then nests the profile's own XML
            // beneath it before saving to the path.
            document.LoadXml("<?xml version=\"1.0\"?>\n" +
                             "<" + privateProfileXmlRootNodeName +
                             " fileversion = \"" + privateProfileFileVersion + "\"" + " />");

            XmlNode element = document.DocumentElement;
            element.AppendChild(ToXmlElement(document));

            document.Save(fileName);
        }

        public object FromXmlElement(XmlElement element)
        {
            return privateProfile.FromXmlElement(element);
        }

        public XmlElement ToXmlElement(XmlDocument document)
        {
            return privateProfile.ToXmlElement(document);
        }

        public IPrivateProfile Clone()
        {
            return privateProfile.Clone();
        }
    }
}

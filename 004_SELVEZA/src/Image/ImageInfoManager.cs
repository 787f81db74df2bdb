/*
 * Keeps image settings as a key/value profile held in one PrivateProfile and saves them to an XML
 * file beside the image. Setting ImageInformationFile fixes the file path, and Load or Save then
 * reads or writes that file; the path constructor does both steps at once. Property access,
 * cloning and XML conversion are passed to the PrivateProfile, except that ToXmlElement wraps the
 * profile in an ImagePara element. That element is the root of the saved file, and loading skips
 * it by taking the root's first child.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using SELVEZA.SharedLibrary.Storage;
namespace SELVEZA.Image
{
    public class ImageInfoManager : IImageInfoManager
    {
        /// <summary>
        /// Empty until ImageInformationFile is set; Load and Save use it as it stands, so they must
        /// follow that setter.
        /// </summary>
        private string infoFilePath = string.Empty;
        private PrivateProfile privateProfile = new PrivateProfile();
        private readonly string imageFileVersion = "1.0";
        /// <summary>
        /// Root element name written by ToXmlElement; loading never checks it and only takes the
        /// root's first child.
        /// </summary>
        private readonly string imageInfoXmlRootNodeName = "ImagePara";
        #region constructor
        public ImageInfoManager()
        {

        }
        /// <summary>
        /// The path is set before loading because LoadImageInformation reads infoFilePath; a
        /// missing or unreadable file does not throw here, it only prints to the console and leaves
        /// the profile as it was.
        /// </summary>
        public ImageInfoManager(string filePath)
        {
            this.ImageInformationFile = filePath;
            this.LoadImageInformation();
        }
        #endregion constructor

        #region interface IImageInformationManager implement

        public string ImageInformationFile
        {
            get
            {
                return this.infoFilePath;
            }
            set
            {
                // The extension is always replaced by xml, e.g. scan.tif becomes scan.xml and scan
                // becomes scan.xml, so the info file shares the image's base name and folder.
                this.infoFilePath = Path.ChangeExtension(value, "xml");
            }
        }
        public void Save()
        {
            this.SaveImageInformation();
        }
        public void Load()
        {
            this.LoadImageInformation();
        }

        #endregion interface IImageInformationManager implement

        #region interface IPrivateProfile implement

        public object GetProperty(string key, object defaultValue)
        {
            return privateProfile.GetProperty(key, defaultValue);
        }

        public object GetProperty(string key)
        {
            return privateProfile.GetProperty(key);
        }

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
            return (int[])privateProfile.GetProperty(key, defaultValue);
        }
        public void SetProperty(string key, object val)
        {
            privateProfile.SetProperty(key, val);
        }

        public event PrivateProfileEventHandler PropertyChanged;

        public object FromXmlElement(XmlElement element)
        {
            return privateProfile.FromXmlElement(element);
        }

        public XmlElement ToXmlElement(XmlDocument document)
        {
            // The profile element becomes the only child, which is exactly what
            // LoadImageInformationFromFile reads back as the root's first child.
            XmlElement imageInfoElement = document.CreateElement(this.imageInfoXmlRootNodeName);
            imageInfoElement.AppendChild(privateProfile.ToXmlElement(document));
            return imageInfoElement;
        }

        public IPrivateProfile Clone()
        {
            // The copy comes from the parameterless constructor, so its ImageInformationFile is
            // empty and must be set before Save or Load.
            ImageInfoManager imageInfoManager = new ImageInfoManager();
            imageInfoManager.privateProfile = (PrivateProfile)privateProfile.Clone();
            return imageInfoManager;
        }

        public Hashtable GetHashTable()
        {
            return privateProfile.GetHashTable();
        }

        public void RemoveProperty(string key)
        {
            privateProfile.RemoveProperty(key);
        }

        #endregion interface IPrivateProfile implement

        #region private method

        private void SetValueFromXmlElement(XmlElement element)
        {
            privateProfile.SetValueFromXmlElement(element);
        }

        //触发属性修改事件
        private void OnPropertyChanged(PrivateProfileEventArgs e)
        {
            privateProfile.OnPropertyChanged(e);
        }

        private void LoadImageInformation()
        {
            LoadImageInformationFromFile(infoFilePath);
        }
        private void SaveImageInformation()
        {
            WriteImageInformationToFile(infoFilePath);
        }

        private bool LoadImageInformationFromFile(string fileName)
        {
            //load private profile from file in xml format
            try
            {
                using (XmlTextReader xmlReader = new XmlTextReader(fileName))
                {
                    // A file containing a DTD makes the reader throw, which lands in the catch
                    // below and returns false.
                    xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                    XmlDocument document = new XmlDocument();
                    // If Load throws, the using block still closes the reader and the file.
                    document.Load(xmlReader);
                    xmlReader.Close();

                    //assert that the xmldocument have only one root element 
                    SetValueFromXmlElement((XmlElement)document.DocumentElement.FirstChild);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a missing file, ends here; Load returns no value, so
                // its callers see only this console message.
                Console.WriteLine("Exception while load PrivateProfile from stream :\n " + ex.ToString());
                return false;
            }

            return true;
        }
        public void WriteImageInformationToFile(string fileName)
        {
            XmlDocument xmlImageDocument = new XmlDocument();
            XmlElement element = ToXmlElement(xmlImageDocument);
            // The ImagePara element becomes the document root; Save creates or overwrites fileName
            // and, unlike the load path, lets I/O errors throw to the caller.
            xmlImageDocument.AppendChild(element);
            xmlImageDocument.Save(fileName);
        }
        #endregion

    }
}

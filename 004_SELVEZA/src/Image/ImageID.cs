///////////////////////////////////////////////////////////////////////////////////////////
// This file contains the definition of the ImageID class.
///////////////////////////////////////////////////////////////////////////////////////////
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Configuration;
using SELVEZA.SharedLibrary.Storage;


namespace SELVEZA.Image
{
	/// <summary>
	/// Summary description for ImageID.
	/// </summary>
	[XmlType("ImageID")]
	public class ImageID : IXmlConvertable
	{
		#region Member Variables
		/// <summary>
		/// Holds an image's identifying data (machine number, image number, creation time,
		/// application version and name) and converts it to and from XML through IXmlConvertable.
		/// ToXmlElement writes only the creation time, version and name. The XML constructor sets
		/// both numbers to 1 and reads the three text elements back. Clone copies every field into
		/// a new instance.
		/// </summary>
		private long	machineID;
		private long	imageIdentity;
		private DateTime creationDateTime;
		private string applicationVersion;
		private string imageName;
		#endregion

		#region Constructors
		
		public ImageID()
		{
			DefaultInit();
		}

		public ImageID(long machineNum, long imageNum, DateTime dateTime)
		{
			machineID = machineNum;
			imageIdentity = imageNum;
			creationDateTime = dateTime;
			// The version is read from the application's Version setting, so it reflects whatever
			// configuration is loaded when the ID is built.
			applicationVersion = ConfigurationManager.AppSettings["Version"];
		}

		private ImageID(XmlElement element)
		{
			bool result = false;
			machineID = 1;
			imageIdentity = 1;
			DateTime aDateTime = DateTime.Now;

			// If the text does not parse as a date, the current time is used instead.
			result = DateTime.TryParse(element["CreationDateTime"].InnerText, out aDateTime);
			creationDateTime = result? aDateTime:DateTime.Now;
			applicationVersion = "";
			// These elements are optional; when one is absent, the version or name stays an empty
			// string.
			if(element["ApplicationVersion"] != null)
			{
				applicationVersion = element["ApplicationVersion"].InnerText;
			}
			imageName = "";
			if(element["ImageName"] != null)
			{
				imageName = element["ImageName"].InnerText;
			}
		}
		#endregion

		#region Public Member Variables

		public long ImageIdentity
		{
			get{return imageIdentity;}
			set{imageIdentity = value;}
		}

		public long MachineID
		{
			get{return machineID;}
			set{machineID = value;}
		}

		public DateTime CreationDateTime
		{
			get{return creationDateTime;}
			set{creationDateTime = value;}
		}

		public string ApplicationVersion
		{
			get{return applicationVersion;}
			set{applicationVersion = value;}
		}

		public string ImageName
		{
			get{return imageName;}
			set{imageName = value;}
		}

		#endregion

		#region Member Functions

		private void DefaultInit()
		{
			machineID = 1;
			imageIdentity = 1;
			creationDateTime = DateTime.Now;
			applicationVersion = "1.0";
		}



		#endregion

		#region IXmlConvertable Members
		public XmlElement ToXmlElement(System.Xml.XmlDocument doc)
		{
			Type theType = this.GetType();
			// The root element name comes from the XmlType attribute and falls back to the class
			// name when the attribute is missing.
			XmlTypeAttribute attr = (XmlTypeAttribute) Attribute.GetCustomAttribute(theType, typeof(XmlTypeAttribute));
			string rootName;
			if(attr != null)

			{
				rootName = attr.TypeName;
			}
			else
			{
				rootName = theType.Name;
			}

			XmlElement element = doc.CreateElement(rootName);
			XmlElement creationDateElement = doc.CreateElement("CreationDateTime");
			XmlElement appVersionElemenet = doc.CreateElement("ApplicationVersion");
			XmlElement imageNameElement = doc.CreateElement("ImageName");
			// The date is written with DateTime.ToString in the current culture, and the XML
			// constructor's TryParse reads it back under the current culture too.
			creationDateElement.InnerText = CreationDateTime.ToString();
			appVersionElemenet.InnerText = this.applicationVersion;
			imageNameElement.InnerText = this.imageName;

			element.AppendChild(creationDateElement);
			element.AppendChild(appVersionElemenet);
			element.AppendChild(imageNameElement);

			return element;
		}

		public object FromXmlElement(XmlElement element)
		{
			// Returns a new object built from the element; the current instance is not changed.
			return new ImageID(element);
		}
		#endregion

		#region ICloneable Members

		public object Clone()
		{
			// Clone starts from the default constructor and then overwrites every field, so none
			// of the defaults survive.
			ImageID imageID = new ImageID();
			imageID.machineID = machineID;
			imageID.imageIdentity = this.imageIdentity;
			imageID.creationDateTime = creationDateTime;
			imageID.applicationVersion = this.applicationVersion;
			imageID.imageName = this.imageName;

			return imageID;
		}

		#endregion
	}
}

/*
 * Holds three display facts about an image: whether it was modified, whether it is shown negative,
 * and its ImageKind. It converts them to and from a small XML element. ToXmlElement writes
 * ImageKind as its integer value and the two flags as 1 or 0. FromXmlElement reads the same child
 * names back into a new instance and leaves the current one unchanged.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using SELVEZA.SharedLibrary.Storage;

namespace SELVEZA.Image
{
    /// <summary>
    /// 图像的数据信息,可能是被修改过的
    /// 作为XmlIgnore用
    /// </summary>
    [XmlTypeAttribute("ImageState")]
    public class ImageState : IXmlConvertable
    {
        private bool modified = false;
        private bool negative = false;
        private ImageKind imageKind = ImageKind.GrayScale;
        public ImageState()
        {

        }
        public ImageState(bool modified, bool negative, ImageKind imageKind)
        {
            this.modified = modified;
            this.negative = negative;
            this.imageKind = imageKind;
        }

        private ImageState(XmlElement element)
        {
            this.imageKind = (ImageKind)XmlConvert.ToInt32(element["ImageKind"].InnerText);
            // Only the exact text 0 means false; anything else, such as 1, False or an empty text,
            // reads as true.
            modified = element["Modified"].InnerText == "0" ? false : true;
            negative = element["Negative"].InnerText == "0" ? false : true;
        }

        #region IXmlConvertable Members

        public XmlElement ToXmlElement(XmlDocument doc)
        {
            //获取XML名称
            Type type = this.GetType();
            // The element name comes from the XmlType attribute, ImageState here, and falls back
            // to the class name when no attribute is found.
            XmlTypeAttribute attribute = (XmlTypeAttribute)Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute));
            string name = string.Empty;
            if (attribute != null)
            {
                name = attribute.TypeName;
            }
            else
            {
                name = type.Name;
            }
            XmlElement element = doc.CreateElement(name);
            XmlElement ImageKindRoot = doc.CreateElement("ImageKind");
            XmlElement ModifiedRoot = doc.CreateElement("Modified");
            XmlElement NegativeRoot = doc.CreateElement("Negative");
            ImageKindRoot.InnerText = ((int)this.imageKind).ToString();
            ModifiedRoot.InnerText = modified ? "1" : "0";
            NegativeRoot.InnerText = negative ? "1" : "0";
            element.AppendChild(ImageKindRoot);
            element.AppendChild(ModifiedRoot);
            element.AppendChild(NegativeRoot);
            return element;
        }

        /// <summary>
        /// Returns a new ImageState built from the element's ImageKind, Modified and Negative
        /// children; the element's own name is not checked.
        /// </summary>
        public object FromXmlElement(XmlElement element)
        {
            return new ImageState(element);
        }

        #endregion
    }
}

/*
 * Declares an XML round-trip contract and the delegate type for private-profile event
 * notifications.
 */
namespace SELVEZA.SharedLibrary.Storage
{
    public interface IXmlConvertable
    {
        object FromXmlElement(System.Xml.XmlElement element);
        System.Xml.XmlElement ToXmlElement(System.Xml.XmlDocument doc);
    }
    public delegate void PrivateProfileEventHandler(object sender, PrivateProfileEventArgs e);
}

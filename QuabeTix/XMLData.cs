/*
 * Downloads XML from a URL into an XmlDocument that is attached to a WPF XmlDataProvider at
 * construction. RefreshXML reloads that same document instance in place, and RefreshDataProvider
 * then asks the provider to refresh, so the two are called in that order to show new data.
 */
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml;

namespace QuabeTix
{
    public class XMLData
    {
        private XmlDataProvider xmlDataProvider;
        public XmlDocument xmlDocument;
        private string xmlData;

        public string URL { get; set; }

        public XMLData( string url, XmlDataProvider xmlDataProvider)
        {
            URL = url;
            xmlDocument = new XmlDocument();
            this.xmlDataProvider = xmlDataProvider;
            xmlDataProvider.Document = xmlDocument;
        }

        /// <summary>
        /// Assigning a new provider here does not attach xmlDocument to it, unlike the constructor.
        /// </summary>
        public XmlDataProvider XMLDataProvider
        {
            get { return xmlDataProvider; }
            set { xmlDataProvider = value; }
        }

        public void RefreshXML()
        {
            WebRequest webRequest = HttpWebRequest.Create(URL);
            using (Stream stream = webRequest.GetResponse().GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    xmlData = reader.ReadToEnd();

                    // LoadXml refills the same XmlDocument the provider holds, and malformed XML
                    // throws an XmlException.
                    xmlDocument.LoadXml(xmlData);
                }
            }
       }

        public void RefreshDataProvider()
        {
            xmlDataProvider.Refresh();
        }
    }
}

// Stand-in for the media server's SDK: the configuration manager. Declares only the members that
// the library calls; it reads and writes the server's configuration document held in Server.cs.
using System;
using System.Xml;
using GrassValley.Mseries.ConfigMgr;

namespace GrassValley.Mseries.ConfigMgr
{
    public interface IConfigMgr
    {
        void GetConfigXml(out string xml);
        void SetConfigAttribute(string elementXPath, string attribute, object value, bool persist);
        bool ValidateConfigXml(string xml);
        void SetConfigXml(string xml);
    }
}

namespace MediaServerStandIn
{
    internal class ConfigManager : IConfigMgr, IDisposable
    {
        public void GetConfigXml(out string xml)
        {
            xml = Server.Config.OuterXml;
        }

        public void SetConfigAttribute(string elementXPath, string attribute, object value, bool persist)
        {
            XmlElement element = Server.Config.SelectSingleNode(elementXPath) as XmlElement;
            if (element == null)
                throw new ArgumentException("No configuration element at [" + elementXPath + "]");
            element.SetAttribute(attribute, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>True for a well-formed document with the root Config.</summary>
        public bool ValidateConfigXml(string xml)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(xml);
                return document.DocumentElement.Name == "Config";
            }
            catch (XmlException)
            {
                return false;
            }
        }

        public void SetConfigXml(string xml)
        {
            if (!ValidateConfigXml(xml))
                throw new ArgumentException("Not a server configuration");
            Server.Config.LoadXml(xml);
        }

        public void Dispose()
        {
        }
    }
}

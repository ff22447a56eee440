/*
 * Opens the XML reader and writer that NestingSettings uses to load and save a settings file.
 */
using System.Runtime.InteropServices;
using System.Xml;
namespace LordeMex
{
  [ComVisible(false)]
  public sealed class XmlTextStore : NestingSettings
  {
    public XmlTextStore()
    {
    }

    protected override XmlReader OpenReader(string fileName)
    {
      XmlTextReader xmlTextReader = new XmlTextReader(fileName);
      xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;
      // With no resolver, external references such as DTDs are not resolved.
      xmlTextReader.XmlResolver = null;
      return xmlTextReader;
    }

    protected override XmlWriter OpenWriter(string fileName)
    {
      return new XmlTextWriter(fileName, null);
    }
  }
}

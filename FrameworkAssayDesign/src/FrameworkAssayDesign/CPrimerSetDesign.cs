/*
 * Holds primer-set settings as its own XML tree: the given node's outer XML is reparsed into a new
 * XmlDocument whose PrimerSetDesign root is kept, and Xml returns that tree as text.
 */
using System;
using System.Xml;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Sequence;

namespace FrameworkAssayDesign
{
    public class CPrimerSetDesign
	{
        private XmlNode primerSetAnalysis;

		#region Constructor
        public CPrimerSetDesign(XmlNode defaultParam)
        {
            try
            {
                // Reparsing detaches the tree from the caller's node; failures arrive already
                // wrapped by the setter and are wrapped once more.
                this.Xml = defaultParam.OuterXml;
            }
            catch (Exception e)
            {
                throw new NorlaroException("Malformed Xml for primer set settings", e);
            }
        }
		#endregion
		
		#region Properties
        public string Xml
        {
            get
            {
                return PrimerSetAnalysis.OuterXml;
            }
            set
            {
                try
                {
                    // Read the XML
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(value);

                    // The root element itself must be named PrimerSetDesign; when it is not, the
                    // field is left null before the throw.
                    this.PrimerSetAnalysis = xmlDoc.SelectSingleNode("PrimerSetDesign");
                    if (this.PrimerSetAnalysis == null)
                    {
                        throw new NorlaroException(string.Empty, new Exception());
                    }
                }
                catch (Exception e)
                {
                    throw new NorlaroException("Malformed Xml for primer set settings", e);
                }
            }
        }

        public XmlNode PrimerSetAnalysis
        {
            get
            {
                return this.primerSetAnalysis;
            }
            set
            {
                this.primerSetAnalysis = value;
            }
        }
		#endregion
	}
}

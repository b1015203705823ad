/*
 * Builds one diff XML element whose op attribute holds the operation and whose text holds the
 * value.
 */
using System.Xml.Linq;

namespace DBCompareEngine
{
    public class XMLCompareDocDiff : ICompareDocDiff
    {
        private XElement _diff = new XElement("diff");

        public void SetOperation(string operation, string value)
        {
            // A later call replaces both the attribute and the text; a null value makes the Value
            // setter throw.
            _diff.SetAttributeValue("op", operation);
            _diff.Value = value;
        }

        public XElement Generate()
        {
            // Returns the live element, not a copy.
            return _diff;
        }
    }
}

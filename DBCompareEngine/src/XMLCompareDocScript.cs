/*
 * Holds a script's name and its lines. Generate builds a script element that carries the name as
 * its object attribute and has the lines' elements as children, in creation order. Lines and their
 * diffs must be filled before the generator renders the document.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace DBCompareEngine
{
    internal class XMLCompareDocScript : ICompareDocScript
    {
        private List<XMLCompareDocLine> _lines = new List<XMLCompareDocLine>();
        public int DocSize { get; private set; }

        private string _name;

        public ICompareDocLine AddLine()
        {
            var result = new XMLCompareDocLine();
            _lines.Add(result);
            return result;
        }

        public XElement Generate()
        {
            var script = new XElement("script");
            // If SetName was never called, the null value leaves the object attribute off.
            script.SetAttributeValue("object", _name);
            for (var j = 0; j < _lines.Count; j++)
            {
                script.Add(_lines[j].Generate());
            }
            return script;
        }

        /// <summary>
        /// Only the value stored when Generate runs is used, so this can be called before or after
        /// lines are added.
        /// </summary>
        public void SetName(string name)
        {
            _name = name;
        }
    }
}

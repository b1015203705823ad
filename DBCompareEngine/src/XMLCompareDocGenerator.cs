/*
 * Renders a comparison document as XML. AddScript creates scripts and keeps them in creation
 * order. Generate nests each script's element under a compare root and returns the text, which
 * XElement.ToString indents. Scripts, lines and diffs should be filled before Generate runs,
 * because each level builds its elements from its current contents.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace DBCompareEngine
{
    public class XMLCompareDocGenerator : ICompareDocGenerator
    {
        private List<XMLCompareDocScript> _scripts = new List<XMLCompareDocScript>();

        public ICompareDocScript AddScript(string scriptType, DiffType diffType)
        {
            var result = new XMLCompareDocScript();
            // Scripts appear in the output in the order this method was called.
            _scripts.Add(result);
            return result;
        }

        public string Generate()
        {
            var document = new XElement("compare");
            for (var i = 0; i < _scripts.Count; i++)
            {
                document.Add(_scripts[i].Generate());
            }
            // With no scripts, the result is an empty compare element.
            return document.ToString();
        }
    }
}

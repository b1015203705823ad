/*
 * Collects the diffs of one line. Generate renders them, in the order AddDiff was called, as
 * children of a line element. Each diff's own Generate supplies its element.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace DBCompareEngine
{
    public class XMLCompareDocLine : ICompareDocLine
    {
        private List<XMLCompareDocDiff> _diffs = new List<XMLCompareDocDiff>();

        public ICompareDocDiff AddDiff()
        {
            // The diff is stored before the caller fills it, so later SetOperation calls still
            // show up in the output.
            var result = new XMLCompareDocDiff();
            _diffs.Add(result);
            return result;
        }

        public XElement Generate()
        {
            // A line with no diffs renders as an empty line element.
            var line = new XElement("line");
            for (var j = 0; j < _diffs.Count; j++)
            {
                line.Add(_diffs[j].Generate());
            }
            return line;
        }
    }
}

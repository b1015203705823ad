using System;
using System.Collections.Generic;

namespace ScriptEngine.ExecutionGraph
{
    public class ScriptFilter
    {
        private JoinRule m_joinRule;
        private List<Tuple<string, bool>> filterItems;

        /// <summary>
        /// Zero means GenerateCondition returns a bare " AND ()", so callers should check this first.
        /// </summary>
        public int CountRules
        {
            get
            {
                return filterItems.Count;
            }
        }

        public ScriptFilter(JoinRule joinRule)
        {
            m_joinRule = joinRule;
            filterItems = new List<Tuple<string, bool>>();
        }

        public void AddFilterItem(string filterItem, bool invert)
        {
            // Adds the item to be sent through the filter, as well as a bool of whether or not to invert.
            Tuple<string, bool> filterTuple = new Tuple<string, bool>(filterItem, invert);
            filterItems.Add(filterTuple);
        }

        /// <summary>
        /// Returns a fragment to append after an existing WHERE; it always starts with " AND (".
        /// </summary>
        public string GenerateCondition(string filteredParam)
        {
            string condition = " AND (";
            // ALL joins the rules with AND, anything else with OR; the rules are wrapped in
            // parentheses, so OR does not bypass the existing conditions.
            string joinRule = m_joinRule == JoinRule.ALL ? " AND " : " OR ";
            for (int i = 0; i < filterItems.Count; ++i)
            {
                if (i != 0)//add before if not first
                {
                    condition += joinRule;
                }
                string val = Escape(filterItems[i].Item1);
                //convert * to %
                val = val.Replace("*", "%");

                // Confirm that we're using the right type of match in the script.
                string matchType = filterItems[i].Item2 ? "not like" : "like";

                // Example: the rules "a*" and "b" with JoinRule.ALL on "name" give " AND (name like
                // 'a%' AND name like 'b')".
                string c = filteredParam + " " + matchType + " '" + val + "'";
                condition += c;
            }

            return condition + ")";
        }

        private string Escape(string str)
        {
            // Brackets are removed before the LIKE wildcards are bracketed, so the brackets added
            // here are kept; quotes are doubled for the SQL literal.
            return str.Replace("[","").Replace("]","").Replace("%", "[%]").Replace("^", "[^]").Replace("_", "[_]").Replace("'", "''");
        }

    }
}

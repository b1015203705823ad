/*
 * Holds one sequence object for script templates. All of its settings are kept as strings and
 * exposed through Fields under the names that SequenceTemplateGenerator uses. Collections is
 * always empty.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class SequenceDescriptor : IDescriptor
    {
        #region IDescriptor Members

        public Dictionary<string, string> Fields
        {
            get 
            {
                // The "TypeName" entry carries SeqTypeName, the sequence's data type. This is
                // different from the TypeName property, which always returns "Sequence".
                return new Dictionary<string, string>()
                {
                    {"Name", Name},
                    {"Schema", Schema},
                    {"TypeName", SeqTypeName},
                    {"FieldSize", FieldSize},
                    {"Collation", Collation},
                    {"Start", Start},
                    {"Increment", Increment},
                    {"MinValue", MinValue},
                    {"MaxValue", MaxValue},
                    {"Cycle", Cycle},
                    {"Cache", Cache},
                    {"CacheSize", CacheSize},
                }; 
            }
        }

        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get 
            {
                // Sequences have no list-valued parts, so this dictionary stays empty.
                Dictionary<string, Dictionary<string, List<string>>> d = new Dictionary<string, Dictionary<string, List<string>>>();

                return d; 
            }
        }

        /// <summary>
        /// Schema "dbo" with Name "OrderNo" gives "Sequence:dbo.OrderNo".
        /// </summary>
        public string ObjectName {  get { return String.Format(TypeName + ":{0}.{1}", Schema, Name); } }
        public string TypeName { get { return "Sequence"; } }
        public string Key { get; set; }
        #endregion

        public string Name {  get; set; }
        public string Schema { get; set; }
        public string SeqTypeName { get; set; }
        /// <summary>
        /// The template appends this value directly after the bracketed type name, with no
        /// separator.
        /// </summary>
        public string FieldSize { get; set; }
        public string Collation { get; set; }
        public string Start { get; set; }
        public string Increment { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        /// <summary>
        /// Cycle, Cache and CacheSize are written into the script as given, and only when they are
        /// non-empty.
        /// </summary>
        public string Cycle { get; set; }
        public string Cache { get; set; }
        public string CacheSize { get; set; }
    }
}

/*
 * Describes one stored procedure for the templates. Fields maps placeholders such as ${Procedure}
 * and ${ProcedureText} to the properties, Collections is always empty, and ObjectName is built
 * once and cached.
 */
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class ProcedureDescriptor : IDescriptor
    {
        /// <summary>
        /// Cache for ObjectName; it stays null until the first read.
        /// </summary>
        string objectName;
        public string Schema { get; set; }
        public string Name { get; set; }
        public string ANSINULLS { get; set; }
        public string QUOTEDIDENTIFIER { get; set; }
        public string ProcedureText { get; set; }
        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>()
                {
                    {"Schema", Schema},
                    {"Procedure", Name},
                    {"ANSI_NULLS", ANSINULLS},
                    {"QUOTED_IDENTIFIER", QUOTEDIDENTIFIER},
                    {"ProcedureText", ProcedureText},


                };
            }
        }

        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                return new Dictionary<string, Dictionary<string, List<string>>>();
            }

        }


        public string ObjectName
        {
            get
            {
                // The name is formatted on first read, such as "SQL_STORED_PROCEDURE:dbo.spA", and
                // reused afterwards, so later changes to Schema or Name do not alter it.
                if (objectName == null)
                {
                    objectName = string.Format(TypeName + ":{0}.{1}", Schema, Name);
                }
                return objectName;
            }
        }

        public string TypeName
        {
            get { return "SQL_STORED_PROCEDURE"; }
        }
        public string Key { get; set; }

    }
}

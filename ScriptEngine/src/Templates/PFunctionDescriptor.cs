/*
 * Holds one partition function read from the database: its name, boundary side, parameter type and
 * boundary values. It exposes them as named scalar fields and a named list whose keys match the
 * placeholders used by PFunctionTemplateGenerator.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    internal class PFunctionDescriptor : IDescriptor
    {
        public string Name { get; set; }
        public string Boundary { get; set; }
        public string PFuncTypeName { get; set; }
        public List<string> Values { get; set; }


        /// <summary>
        /// The 'TypeName' entry carries PFuncTypeName, the function's parameter type, not the
        /// constant TypeName property below.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {
                Dictionary<string, string> fields = new Dictionary<string, string>(){
                { "Name", Name },
                { "Boundary", Boundary },
                { "TypeName", PFuncTypeName }
              };
                return fields;
            }
        }

        /// <summary>
        /// New dictionaries are built on each call, but the Values list itself is put in, so later
        /// additions to Values show through.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                Dictionary<string, Dictionary<string, List<string>>> collections = new Dictionary<string, Dictionary<string, List<string>>>();

                Dictionary<string, List<string>> fields;

                fields = new Dictionary<string, List<string>>();
                fields.Add("Values", this.Values);
                collections.Add("Values", fields);

                return collections;
            }
        }


        public PFunctionDescriptor()
        {
            this.Values = new List<string>();
        }

        /// <summary>
        /// E.g. Name 'pfByDate' gives 'PARTITION_FUNCTION:pfByDate'.
        /// </summary>
        public string ObjectName
        {
            get
            {
                return this.TypeName + ":" + Name;
            }
        }

        public string TypeName { get { return "PARTITION_FUNCTION"; } }

        public string Key { get; set; }
    }
}

/*
 * Holds one partition scheme read from the database: its name, the partition function it uses and
 * its file groups in row order. These are exposed as scalar fields and a FileGroups list whose
 * keys match the placeholders in PSchemeTemplateGenerator.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    internal class PSchemeDescriptor : IDescriptor
    {
        public string Name { get; set; }
        public string FunctionName { get; set; }
        public List<string> FileGroups { get; set; }


        public Dictionary<string, string> Fields
        {
            get
            {
                Dictionary<string, string> fields = new Dictionary<string, string>(){
                { "Name", Name },
                { "FunctionName", FunctionName }
              };
                return fields;
            }
        }

        /// <summary>
        /// The FileGroups list is put in by reference, so it reflects any later additions.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                Dictionary<string, Dictionary<string, List<string>>> collections = new Dictionary<string, Dictionary<string, List<string>>>();

                Dictionary<string, List<string>> fields;

                fields = new Dictionary<string, List<string>>();
                fields.Add("FileGroups", this.FileGroups);

                collections.Add("FileGroups", fields);

                return collections;
            }
        }


        public PSchemeDescriptor()
        {
            this.FileGroups = new List<string>();
        }

        /// <summary>
        /// E.g. Name 'psByDate' gives 'PARTITION_SCHEMA:psByDate'.
        /// </summary>
        public string ObjectName
        {
            get
            {
                return this.TypeName + ":" + Name;
            }
        }

        public string TypeName { get { return "PARTITION_SCHEMA"; } }

        public string Key { get; set; }
    }
}

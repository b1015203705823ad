/*
 * Holds one statistics object on a table for script templates. StatisticsDescriptorFactory fills
 * its name, schema and table and appends one column per query row. StatisticsTemplateGenerator
 * reads them through Fields and through the "Fields" collection.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class StatisticsDescriptor : IDescriptor
    {
        public string Schema { get; set; }
        public string Name { get; set; }
        public string TableName { get; set; }
        /// <summary>
        /// Column order follows the order in which the factory read the rows.
        /// </summary>
        public List<string> FieldNames { get; set; }

        public StatisticsDescriptor() {
            this.FieldNames = new List<string>();
        }

        #region IDescriptor Members

        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>(){
                    { "Name", this.Name },
                    { "Schema", this.Schema },
                    { "TableName", this.TableName },
                };
            }
        }

        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get 
            {
                // The collection is named "Fields", with a single list under "FieldName". This is
                // separate from the Fields property, and those names must match the template.
                Dictionary<string, Dictionary<string, List<string>>> dict = new Dictionary<string, Dictionary<string, List<string>>>();

                Dictionary<string, List<string>> d = new Dictionary<string, List<string>>();
                // The descriptor's own list is stored here, not a copy.
                d.Add("FieldName", FieldNames);
                dict.Add("Fields", d);

                return dict;
            }
        }

        public string ObjectName
        {
            get 
            {
                // The table name is not included: Schema "dbo" and Name "st_Date" give
                // "STATISTICS:dbo.st_Date".
                return String.Format(this.TypeName + ":{0}.{1}", Schema, Name);
            }
        }

        public string TypeName
        {
            get
            {
                return "STATISTICS";
            }
        }

        public string Key { get; set; }
        #endregion

    }
}

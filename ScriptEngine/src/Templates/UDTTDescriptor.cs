/*
 * Describes one user-defined table type as a schema and name plus five parallel lists holding one
 * entry per column. Templates see the lists as the Fields collection, whose inner keys are the
 * per-column placeholder names. ObjectName forms an identifier such as TABLE_TYPE:dbo.T1.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
	class UDTTDescriptor : IDescriptor
    {
        /// <summary>
        /// Every list starts empty, so the factory can append to them without null checks.
        /// </summary>
        public UDTTDescriptor()
        {
            FieldNames = new List<string>();
            FieldTypes = new List<string>();
            FieldSizes = new List<string>();
            Collations = new List<string>();
            Nullables = new List<string>();
        }

        public string Schema
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Index i of FieldNames, FieldTypes, FieldSizes, Collations and Nullables describes the
        /// same column, so the lists must grow together or columns misalign.
        /// </summary>
        public List<string> FieldNames
        {
            get;
            set;
        }
        public List<string> FieldTypes
        {
            get;
            set;
        }

        public List<string> FieldSizes
        {
            get;
            set;
        }

        public List<string> Collations
        {
            get;
            set;
        }

        public List<string> Nullables
        {
            get;
            set;
        }

		/// <summary>
		/// Holds only Schema and Name; per-column values go through Collections.
		/// </summary>
		public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>()
                {
                    {"Schema", Schema},
                    {"Name", Name},
                };
            }
        }

		/// <summary>
		/// The inner dictionary holds the descriptor's own list instances, so later list changes
		/// show through a dictionary already obtained. The outer dictionary is rebuilt on each
		/// read.
		/// </summary>
		public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                var result = new Dictionary<string, Dictionary<string, List<string>>>();

                var fields = new Dictionary<string, List<string>>();
                fields.Add("FieldName", FieldNames);
                fields.Add("FieldType", FieldTypes);
                fields.Add("FieldSize", FieldSizes);
                fields.Add("Collation", Collations);
                fields.Add("Nullable", Nullables);

                result.Add("Fields", fields);

                return result;
            }
        }

        public string ObjectName
        {
            get
            {
                return String.Format(TypeName + ":{0}.{1}", Schema, Name);
            }
        }

        public string TypeName
        {
            get
            {
                return "TABLE_TYPE";
            }
        }

        public String Key
        {
            get;
            set;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace ScriptEngine.Templates.GlobalData
{
    /// <summary>
    /// Global data of plain rows, loaded in the background by one query of the script archive.
    /// The query returns each row's template key in its Key column; UpdateData hands the rows of a
    /// key to the template as a collection of that name.
    /// </summary>
    abstract class RowsCollection : IGlobalData
    {
        Dictionary<string, Dictionary<string, List<string>>> _data = new Dictionary<string, Dictionary<string, List<string>>>();
        Task _asyncresult;

        protected abstract string ScriptPath { get; }
        protected abstract string[] Columns { get; }

        #region IGlobalData Members

        public Task LoadDataAsync(string connectionString)
        {
            _asyncresult = Task.Factory.StartNew(() => LoadData(connectionString), TaskCreationOptions.LongRunning);
            return _asyncresult;
        }

        private void LoadData(string connectionString)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                string query = FileUtils.LoadFile(ScriptPath);
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = connection;
                    command.CommandText = query;
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = connection.ConnectionTimeout;

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        int iKey = reader.GetOrdinal("Key");
                        while (reader.Read())
                        {
                            string key = reader.GetString(iKey);
                            Dictionary<string, List<string>> rows;
                            if (!_data.TryGetValue(key, out rows))
                            {
                                rows = new Dictionary<string, List<string>>();
                                foreach (string column in Columns)
                                {
                                    rows.Add(column, new List<string>());
                                }
                                _data.Add(key, rows);
                            }
                            // A NULL column gives an empty value, so if_cont_field_val skips it.
                            foreach (string column in Columns)
                            {
                                object value = reader[column];
                                rows[column].Add(value == DBNull.Value ? "" : Convert.ToString(value));
                            }
                        }
                    }
                }
            }
        }

        public void UpdateData(string name, Dictionary<string, string> fields, Dictionary<string, Dictionary<string, List<string>>> collections)
        {
            // Blocks until the background load finishes and rethrows its failure.
            _asyncresult.Wait();
            Dictionary<string, List<string>> rows;
            if (_data.TryGetValue(name, out rows))
                collections[name] = rows;
            else
                collections.Remove(name);
        }

        #endregion
    }

    /// <summary>
    /// Object permissions, keyed by schema and object name with no separator.
    /// </summary>
    class PermissionsCollection : RowsCollection
    {
        protected override string ScriptPath { get { return "Templates\\scripts\\get_permissions.sql"; } }
        protected override string[] Columns
        {
            get { return new[] { "PermissionName", "PermissionSchema", "PermissionObjectName", "GranteePrincipal", "GrantorPrincipal" }; }
        }
    }

    /// <summary>
    /// Extended properties, keyed "Schema;Object", "Schema.Table;Index", "Schema.Table;FKName"
    /// or "Name;" for schemas and DDL triggers.
    /// </summary>
    class ExtendedPropertiesCollection : RowsCollection
    {
        protected override string ScriptPath { get { return "Templates\\scripts\\get_extended_properties.sql"; } }
        protected override string[] Columns
        {
            get { return new[] { "FullTypeName", "FieldType", "PropertyName", "PropertyValue", "Level0Type", "Level0Value", "Level1Type", "Level1Value", "Level2Type", "Level2Value" }; }
        }
    }

    /// <summary>
    /// Indexes of memory-optimized tables (SQL Server 2014), keyed
    /// "Schema;Table;IndexesMOCollection2014".
    /// </summary>
    class IndexesMOCollection2014 : RowsCollection
    {
        protected override string ScriptPath { get { return "Templates\\scripts\\get_indexes_mo_2014.sql"; } }
        protected override string[] Columns
        {
            get { return new[] { "IndexName", "IndexType", "IndexBucketCount", "KeysSequence", "FieldOrdersSequence" }; }
        }
    }
}

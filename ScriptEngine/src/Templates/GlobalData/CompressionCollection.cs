using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Data;

namespace ScriptEngine.Templates.GlobalData
{
    /// <summary>
    /// Holds data-compression settings per index, loaded in the background and keyed by
    /// "schema;object;index".
    /// </summary>
    class CompressionCollection : IGlobalData
    {
        Dictionary<string, IDescriptor> _data = new Dictionary<string,IDescriptor>();
        Task _asyncresult;
        #region IGlobalData Members

        public Task LoadDataAsync(string connectionString)
        {
            // Loads on its own thread with its own connection, so it runs while other objects are
            // scripted.
            _asyncresult = Task.Factory.StartNew( () => LoadData(connectionString), TaskCreationOptions.LongRunning);
            return _asyncresult;
        }

        /// <summary>
        /// The per-index compression rows, with DataCompression and PartitionNumber kept as lists
        /// aligned by index.
        /// </summary>
        private class CompressionsDescriptor : IDescriptor
        {
            public List<String> DataCompression { get; set; }
            public List<String> PartitionNumber { get; set; }

            public string ObjectName
            {
                get { return null; }
            }

            public CompressionsDescriptor()
            {
                DataCompression = new List<string>();
                PartitionNumber = new List<string>();
            }

            public Dictionary<string, string> Fields
            {
                // Always returns null.
                get { new Dictionary<string, string>(); return null; }
            }
            public Dictionary<String, Dictionary<String, List<string>>> Collections
            {
                get
                {
                    Dictionary<string, Dictionary<string, List<string>>> result = new Dictionary<string, Dictionary<string, List<string>>>();
                    if (DataCompression.Count > 0)
                    {
                        // Groups the partition numbers by compression type. int.Parse throws if a
                        // value is not numeric.
                        Dictionary<String, List<int>> ranges = new Dictionary<string, List<int>>();
                        for (int i = 0; i < DataCompression.Count; i++)
                        {                            
                            string compression = DataCompression[i];
                            string partition = PartitionNumber[i];
                            List<int> dataRanges;
                            if (!ranges.TryGetValue(compression, out dataRanges))
                            {
                                dataRanges = new List<int>();
                                ranges.Add(compression, dataRanges);
                            }
                            dataRanges.Add(int.Parse(partition));
                        }

                        List<String> pNumbers = new List<String>();
                        List<String> compressions = new List<String>();
                        
                        // Collapses the sorted partitions into ranges. For example, 1,2,3,5,7,8
                        // gives "1 TO 3, 5, 7 TO 8", and a single 4 gives "4".
                        foreach (var cVal in ranges)
                        {
                            string partNumber = "";
                            cVal.Value.Sort();
                            int rBegin = cVal.Value[0];
                            int rCurr = rBegin;
                            int rPrev = rBegin;
                            if (cVal.Value.Count == 1)
                                    partNumber = rBegin.ToString();
                            for (int i =1; i < cVal.Value.Count; i++)
                            {
                                rCurr = cVal.Value[i];
                                if (rCurr - rPrev != 1)
                                {
                                    if (partNumber.Length > 0)
                                        partNumber += ", ";
                                    if (rBegin != cVal.Value[i - 1])
                                        partNumber += rBegin + " TO " + cVal.Value[i - 1];
                                    else
                                        partNumber += rBegin;
                                    rBegin = rCurr;
                                    // When the last element breaks a run, it is added as a single
                                    // partition after the closed range.
                                    if (i == cVal.Value.Count - 1)
                                        partNumber += ", " + rCurr;
                                }
                                else
                                    if (i == cVal.Value.Count - 1)
                                    {
                                        if (partNumber.Length > 0)
                                            partNumber += ", ";

                                        if (rBegin != cVal.Value[i])
                                            partNumber += rBegin + " TO " + cVal.Value[i];
                                        else
                                            partNumber += rBegin;
                                    }
                                
                                rPrev = rCurr;
                            }
                            
                            compressions.Add(cVal.Key);
                            pNumbers.Add(partNumber);
                        }
                        {
                            var kv = new Dictionary<string, List<string>>();
                            if (DataCompression.Count > 0)
                            {
                                kv.Add("DataCompression", compressions);
                                // PartitionNumber is added only when more than one compression
                                // type exists. With a single type the setting applies without
                                // listing partitions.
                                if (compressions.Count > 1)
                                    kv.Add("PartitionNumber",pNumbers);
                            }
                            result.Add("Compressions", kv);
                        };
                    }
                    return result;
                }
            }
            public string TypeName { get; set; }
            public string Key { get; set; }
        }

        private void LoadData(string connectionString)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();                
                string query = FileUtils.LoadFile("Templates\\scripts\\get_compressions.sql");
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = connection;
                    command.CommandText = query;
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = connection.ConnectionTimeout;

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        int iIndexName = reader.GetOrdinal("IndexName");
                        int iObjectName = reader.GetOrdinal("ObjectName");
                        int iSchema = reader.GetOrdinal("Schema");
                        int iDataCompression = reader.GetOrdinal("DataCompression");
                        int iPartitionNumber = reader.GetOrdinal("PartitionNumber");
                        int iKey = reader.GetOrdinal("Key");

                        while (reader.Read())
                        {
                            var schema = reader.GetString(iSchema);
                            string objName = reader.GetString(iObjectName);
                            string indexName = reader.GetString(iIndexName);
                            // Rows for the same index are merged into one descriptor. Key comes
                            // from the first row.
                            string genKey = schema + ";" + objName + ";" + indexName;
                            IDescriptor des;
                            if (!_data.TryGetValue(genKey, out des))
                            {
                                des = new CompressionsDescriptor();
                                _data.Add(genKey, des);
                                (des as CompressionsDescriptor).Key = reader.GetString(iKey);
                            }
                            string compression = reader.GetString(iDataCompression);
                            string partition = reader.GetString(iPartitionNumber);
                            (des as CompressionsDescriptor).DataCompression.Add(compression);
                            (des as CompressionsDescriptor).PartitionNumber.Add(partition);
                        }
                    }
                }
            }                        
        }

        public void UpdateData(string name, Dictionary<string, string> fields, Dictionary<string, Dictionary<string, List<string>>> collections)
        {
            // Blocks until the background load finishes. It throws if LoadDataAsync has not been
            // called first, and it rethrows any load failure.
            _asyncresult.Wait();
            IDescriptor descriptor;
            if (_data.TryGetValue(name, out descriptor))
                collections.Add(name, descriptor.Collections["Compressions"]);
            else
                collections.Remove(name);            
        }

        public string ObjectName
        {
            get { return null; }
        }

        #endregion
    }
}

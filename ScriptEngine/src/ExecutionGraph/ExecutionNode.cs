/*
 * Enumerates the database objects of one scripting item and feeds them into the shared transform
 * block. Execute opens its own connection, asks the factory for descriptors matching the item's
 * filter and posts one TransformData per descriptor, carrying the item's file-name pattern,
 * passes, type name and the shared global properties. Cancellation is checked before each post, so
 * descriptors already posted still go through the pipeline.
 */
using ScriptEngine.DataFlow;
using ScriptEngine.Templates;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;

namespace ScriptEngine.ExecutionGraph
{
    public class ExecutionNode
    {
        private List<ScriptTemplate> _passes;
        private IDescriptorFactory _factory;
        private ScriptTemplate _filePattern;
        private List<Tuple<string, string>> _properties;
        private string _connectionString;
        private ScriptingItem _scriptingItem;

        public Action<string> OnItemComplete { get; set; }

        public ExecutionNode(
            IDescriptorFactory factory,
            List<ScriptTemplate> passes,
            ScriptingItem scriptingItem,
            List<Tuple<string, string>> properties,
            string connectionString)
        {
            _factory = factory;
            _passes = passes;
            _scriptingItem = scriptingItem;
            // The file-name pattern is built once per node and the same template object is shared
            // by all of its TransformData.
            _filePattern = new ScriptTemplate(scriptingItem.Pattern);
            _properties = properties;
            _connectionString = connectionString;
        }

        public void Execute(ActionBlock<SaveData> ab, TransformBlock<TransformData, SaveData> transform, Dictionary<string, IGlobalData> globalData, CancellationTokenSource cancelToken)
        {
            //connection should not be closed before actionblock completes
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                List<IDescriptor> descriptors = _factory.Create(conn, _scriptingItem.Filter);
                for (int i = 0; i < descriptors.Count; ++i)
                {
                    // Stopping here leaves the remaining descriptors unposted. No output is
                    // produced for them.
                    if (cancelToken.IsCancellationRequested)//cancel operation
                    {
                        break;
                    }

                    TransformData data = new TransformData
                    {
                        Descriptor = descriptors[i],
                        FilePattern = _filePattern,
                        Properties = _properties,
                        TypeName = _scriptingItem.TypeName,
                        Passes = _passes
                    };
                    transform.Post(data);
                }
                conn.Close();
            }
        }
    }
}

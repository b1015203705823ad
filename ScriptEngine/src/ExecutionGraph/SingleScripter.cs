/*
 * Scripts single database objects by name. The constructor reads the server version, picks the
 * matching type group and creates its global data objects by reflection. FindCandidates starts
 * loading that global data in the background and lists the matching objects with their types.
 * GetScript waits for those loads, builds descriptors for one candidate and renders them through
 * the type's template passes, so FindCandidates must run before GetScript on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using ScriptEngine.Templates;
using System.Threading.Tasks;


namespace ScriptEngine.ExecutionGraph 
{
    public class SingleScripter
    {

        private string _connectionString;
        private TypeGroup _typeGroup;
        private string _query;
        /// <summary>
        /// Set by FindCandidates and awaited by GetScript; null until FindCandidates runs, and
        /// replaced on each call.
        /// </summary>
        private Task[] _globalDataLoaders;
        private Dictionary<string, IGlobalData> _globaldata;

        
        public SingleScripter(string connectionString)
        {
            _connectionString = connectionString;
            TypeMapper mapper = new TypeMapper();
            // Opens a connection only to read the version string, so the server must be reachable
            // at construction.
            string sqlVersion = SqlVersion.GetSqlVersion(_connectionString);
            _typeGroup =  mapper.GetTypeGroupByVersion(sqlVersion);
            // The query text must contain the literal 1=1, which FindCandidates replaces with its
            // name condition.
            _query = FileUtils.LoadFile(@"Templates\scripts\get_object_candidates.sql");

            _globaldata = new Dictionary<string, IGlobalData>();
            foreach (var data in _typeGroup.GlobalDatas)
            {
                // Each entry names an assembly and a type, which needs a parameterless constructor
                // and must implement IGlobalData, or the cast throws.
                Assembly assembly = Assembly.Load(data.Value.AssemblyName);
                Type type = assembly.GetType(data.Value.TypeName);
                IGlobalData instance = (IGlobalData)Activator.CreateInstance(type);
                _globaldata.Add(data.Key, instance);
            }
        }


        public List<Tuple<string, TypeInfo>> FindCandidates( string pattern, bool tryToFindExact=true )
        {
            pattern = ScriptAnalyzer.NormalizeScriptObjectName(pattern);

            // start loading globaldata
            _globalDataLoaders = new Task[_globaldata.Count];
            int i = 0;
            // The loads are not awaited here; a failing load surfaces only when GetScript waits on
            // it.
            foreach (var item in _globaldata)
            {
                Task t = item.Value.LoadDataAsync(_connectionString);
                _globalDataLoaders[i] = t;
                i++;
            }
               
            List<Tuple<string, TypeInfo>> result = new List<Tuple<string, TypeInfo>>();
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                using (SqlCommand comm = new SqlCommand())
                {
            
                    conn.Open();
                    comm.Connection = conn;
                    if (tryToFindExact)
                    {
                        // Exact mode matches the name as given or with a dbo. prefix, so pattern T
                        // matches T or dbo.T. The other mode matches any name containing the
                        // pattern. LIKE wildcards in the pattern keep their meaning.
                        comm.CommandText = _query.Replace("1=1", "[name] = @pattern or [name] like 'dbo.' + @pattern");
                    }
                    else
                    {
                        comm.CommandText = _query.Replace("1=1", "[name] like '%' + @pattern + '%'");
                    }
                    comm.Parameters.AddWithValue("@pattern", pattern);
                    comm.CommandType = System.Data.CommandType.Text;
                    comm.CommandTimeout = conn.ConnectionTimeout;
                    using (SqlDataReader reader = comm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string typeName = reader.GetString(reader.GetOrdinal("type_name"));
                            string name = reader.GetString(reader.GetOrdinal("name"));
                            TypeInfo type = _typeGroup.GetTypeInfoBySqlType(typeName);
                            // A type name missing from the type group stops the whole search.
                            if (type == null)
                                throw new Exception("can't find typeinfo for " + typeName);
                            Tuple<string, TypeInfo> candidate = new Tuple<string, TypeInfo>(name, type);
                            result.Add(candidate);
                        }

                    }
                }
            }


            return result;
        }
        

        /// <summary>
        /// Scripts the object named in data.Item1 with type data.Item2. It returns each
        /// descriptor's pass outputs in order, joined by line breaks.
        /// </summary>
        public string GetScript( Tuple<string, TypeInfo> data)
        {
            // prepare filter
            ScriptFilter filter = new ScriptFilter(JoinRule.ALL);
            bool invert = false;
            // A one-item ALL filter on the object name limits what the factory describes.
            filter.AddFilterItem(data.Item1, invert);


            // get descriptorsfactory
            TypeInfo type = data.Item2;
            Assembly descriptorsFactoryAssembly = Assembly.Load(type.FactoryAssemblyName);
            Type descriptorsFactoryType = descriptorsFactoryAssembly.GetType(type.FactoryTypeName);
            IDescriptorFactory factory = (IDescriptorFactory)Activator.CreateInstance(descriptorsFactoryType);

            // Scripting options
            List<ScriptTemplate> passes = new List<ScriptTemplate>();
            Assembly scriptOptionsAssembly = Assembly.Load(type.ScriptOptionAssemblyName);
            Type optionsType = scriptOptionsAssembly.GetType(type.ScriptOptionTypeName);
            // Options come from the type's parameterless constructor, so the generated passes use
            // default scripting options.
            object scriptingOptions = Activator.CreateInstance(optionsType);

            Assembly templatesGeneratorAsm = Assembly.Load(type.TemplateGeneratorAssemblyName);
            Type templatesGenerator = templatesGeneratorAsm.GetType(type.TemplateGeneratorTypeName);
            // Generate must be a public static method that takes the options object and returns
            // List<Pass>; Invoke with a null target works only for static methods.
            List<Pass> passesToConvert = (List<Pass>)templatesGenerator.GetMethod("Generate").Invoke(null, new object[] { scriptingOptions });

            foreach (var passToConvert in passesToConvert)
            {
                passes.Add(passToConvert.scriptTemplate);
            }

            // properties stays empty on this path, so GenerateScript adds no fields.
            List<Tuple<string, string>> properties = new List<Tuple<string, string>>();
            List<string> scripts = new List<string>();

            // wait while globaldata are loading
            Task.WaitAll(_globalDataLoaders);
            
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                List<IDescriptor> descriptors = factory.Create(conn, filter);
                for (int d = 0; d < descriptors.Count; d++)
                {
                    scripts.AddRange( GenerateScript(descriptors[d], passes, properties));
                }
            }


            return String.Join(Environment.NewLine, scripts.ToArray());
        }

        /// <summary>
        /// Writes each property missing from the descriptor's Fields into that dictionary, so
        /// existing fields win. It then renders every pass with those fields, the descriptor's
        /// collections and the shared global data.
        /// </summary>
        private List<string> GenerateScript(IDescriptor descriptor, List<ScriptTemplate> passes, List<Tuple<string, string>> properties)
        {
            List<string> res = new List<string>();
            Dictionary<string, string> fields = descriptor.Fields;
            for (int i = 0; i < properties.Count; i++)
            {
                if (!fields.ContainsKey( properties[i].Item1 ))
                {
                    fields.Add(properties[i].Item1, properties[i].Item2);
                }
            }
            

            for (int i = 0; i < passes.Count; i++)
            {
                  
                ScriptTemplate template = passes[i];
                string final = template.Generate(fields, descriptor.Collections, _globaldata);
                res.Add(final);
            }
            return res;
        }
    }
}

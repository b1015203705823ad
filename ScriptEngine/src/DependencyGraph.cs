/*
 * Builds a level for each database object from the server's dependency data and records those
 * levels for each script file. Init runs on a background task exposed as Completion. That task
 * reads the dependency rows, stores each object's dependencies by type, folds join source types
 * into their targets, and gives each object a level one above its deepest dependency. After the
 * task ends, AddObjectLevel records each script path with its object's level, and GetDependencies
 * renders those paths as XML. ParseXML and GetScriptLevel read such XML back to look levels up.
 * With CreateForComparer set, Init keeps only dependencies on top types, for GetTopObjectByName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScriptEngine.Decryptor;
using System.Text;
using System.IO;
using System.Xml.Linq;
using ScriptEngine.Templates;
using ScriptEngine.ExecutionGraph;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using ScriptEngine.DataFlow;
using System.Data.SqlClient;

namespace ScriptEngine
{
    public class DependencyGraph
    {
        #region fields
        /// <summary>
        /// Joined to the graph directory, or to the root path when that is empty, to give SavedPath
        /// in GetDependencies.
        /// </summary>
        private static readonly string _fileName = "dependency_graph.xml";

        /// <summary>
        /// Keys are lower-cased "type:name" strings, as AddObjectLevel builds them from
        /// IDescriptor.ObjectName.
        /// </summary>
        Dictionary<string, int> _orderDict;
        
        /// <summary>
        /// Layout is type name, then object name, then the objects it depends on.
        /// </summary>
        Dictionary<string, Dictionary<string, List<DependencyObject>>> _depends;
        /// <summary>
        /// Same layout as _depends, but filled only when CreateForComparer is set. It holds just
        /// the dependencies on types the TypeGroup marks as top that carry a link type, and it
        /// prefixes the referencing id to each object name, as in "1234dbo.orders".
        /// </summary>
        Dictionary<string, Dictionary<string, List<DependencyObject>>> _compareDepends;

        /// <summary>
        /// Maps each script path relative to _rootPath to its level. It is concurrent, so
        /// AddObjectLevel calls from parallel threads stay consistent, and TryAdd refuses a path
        /// that is already present.
        /// </summary>
        ConcurrentDictionary<string, LevelData> _resultLevels;

        /// <summary>
        /// Filled by ParseXML with lower-cased script paths and their levels; GetScriptLevel reads
        /// only this map, so it works without Init.
        /// </summary>
        Dictionary<string, int> _parsed;
        private Task _completion;
        private string _rootPath;
        private string _graphDir;
        /// <summary>
        /// For each joined type, meaning a referenced type that appears as Item1 of a
        /// DependencyGraphJoins pair, lists the objects that reference it; ApplyJoin redirects
        /// these dependants.
        /// </summary>
        Dictionary<string, List<DependencyObject>> _joinDepends;
        #endregion

        #region Properties
        public static string FileName
        {
            get
            {
                return _fileName;
            }
        }

        public Task Completion { get { return _completion; } }
        /// <summary>
        /// Can be null for debug\performance mode
        /// </summary>
        public string SavedPath { get; private set; }
        /// <summary>
        /// Read inside Init's task. When true, Init fills only _compareDepends and computes no
        /// levels; when false, it fills _depends, applies the joins and fills _orderDict.
        /// </summary>
        public bool CreateForComparer { get; set; }
        /// <summary>
        /// Pairs of (source type, target type); the source objects are folded into the target
        /// objects they reference. It is read without a null check by Init when CreateForComparer
        /// is false and by every AddObjectLevel call, so it must be set before either runs.
        /// </summary>
        public List<Tuple<string, string>> DependencyGraphJoins { get; set; }

        #endregion

        public bool SaveToFile = true;

        public DependencyGraph()
        {
            _orderDict = new Dictionary<string, int>();

            _resultLevels = new ConcurrentDictionary<string, LevelData>();

            _parsed = new Dictionary<string, int>();
            _joinDepends = new Dictionary<string, List<DependencyObject>>();
        }

        /// <summary>
        /// Records one script file with the level of its object. Descriptors of a join source type
        /// are skipped, because ApplyJoin folds their objects into the target type. Init's task
        /// must have finished before the level lookup.
        /// </summary>
        public void AddObjectLevel(IDescriptor d, string objectPath)
        {
            //check if current descriptor has dependency on joined type
            for (int i = 0; i < DependencyGraphJoins.Count; i++)
            {
                if (d.TypeName == DependencyGraphJoins[i].Item1)
                    return; //We shouldn't continue because of circular dependency
            }

            int lvl = 0;
            // Objects with no dependencies of their own have no entry, and TryGetValue leaves lvl
            // at 0 for them.
            _orderDict.TryGetValue(d.ObjectName.ToLower(), out lvl);
            // Cuts the root path's length off the front, so objectPath must start with _rootPath;
            // root "C:\out" and "C:\out\dbo\t.sql" give "\dbo\t.sql".
            string path = objectPath.Remove(0, _rootPath.Length);            
            LevelData data = new LevelData
            {
                Level = lvl,
                TypeName = d.ObjectName
            };
            // Two files with the same relative path throw instead of overwriting the first level.
            bool isSuccess = _resultLevels.TryAdd(path, data);
            if (!isSuccess)
                throw new Exception("path " + path + " is already exist in dependency graph");
        }

        /// <summary>
        /// All the work runs on a long-running task exposed as Completion, and even _rootPath and
        /// _graphDir are set inside it. Any SQL error or duplicate dependency faults that task
        /// instead of throwing here.
        /// </summary>
        public void Init(string connect, string rootPath, string graphDir,TypeGroup typeGroup)
        {
            _completion = Task.Factory.StartNew(() =>
            {
                _graphDir = graphDir;
                _rootPath = rootPath;

                //read sys.sql_expression_dependencies
                string depsStatement = FileUtils.LoadFile("Templates\\scripts\\get_dependencies.sql");
                _depends = new Dictionary<string, Dictionary<string, List<DependencyObject>>>();
                 _compareDepends = new Dictionary<string, Dictionary<string, List<DependencyObject>>>();
                using (SqlConnection connection = new SqlConnection(connect))
                {
                    connection.Open();
                    SqlCommand command = new SqlCommand(depsStatement, connection);
                    SqlDataReader reader = command.ExecuteReader();
                    // Columns are resolved by name once, before the loop; the loaded query must
                    // return all of these names, or GetOrdinal throws.
                    int referencingNameIndex = reader.GetOrdinal("referencing_name");
                    int referencingSchemaIndex = reader.GetOrdinal("referencing_schema");
                    int referencingTypeIndex = reader.GetOrdinal("referencing_type");

                    int referencedNameIndex = reader.GetOrdinal("referenced_name");
                    int referencedSchemaIndex = reader.GetOrdinal("referenced_schema");
                    int referencedTypeIndex = reader.GetOrdinal("referenced_type");

                    int linkTypeIndex = reader.GetOrdinal("LinkType");
                    int linkOrderIndex = reader.GetOrdinal("LinkOrder");

                    int refIdIndex = reader.GetOrdinal("referencing_id");

                    while (reader.Read())
                    {
                        // GetString throws on NULL, so schema, type and name must be non-null.
                        // Schema and name are lower-cased, so object-name keys in _depends and
                        // _orderDict are lower case, while type keys keep the server's casing.
                        string referencingSchema = reader.GetString(referencingSchemaIndex).ToLower();
                        string referencingType = reader.GetString(referencingTypeIndex);
                        // The dot appears only when there is a schema: "Sales" and "Orders" give
                        // "sales.orders", and an empty schema gives "orders".
                        string referencingName = string.Format("{0}{2}{1}", referencingSchema, reader.GetString(referencingNameIndex).ToLower(), string.IsNullOrEmpty(referencingSchema) ? "" : ".");
                       
                        string referencedSchema = reader.GetString(referencedSchemaIndex).ToLower();
                        string referencedType = reader.GetString(referencedTypeIndex);
                        string referencedName = string.Format("{0}{2}{1}", referencedSchema, reader.GetString(referencedNameIndex).ToLower(), string.IsNullOrEmpty(referencedSchema) ? "" : ".");

                        // The referencing id is a prefix of the comparer's keys only: the levels
                        // are keyed by name, the form in which dependencies name their objects.
                        string key = reader.GetValue(refIdIndex).ToString();
                        var t = reader.GetSqlInt32(linkTypeIndex);
                        var o = reader.GetSqlInt32(linkOrderIndex);

                        int? linkType = null;
                        int? linkOrder = null;
                        if (!t.IsNull)
                            linkType = t.Value;
                        if (!o.IsNull)
                            linkOrder = o.Value;
                        if (!CreateForComparer)
                        {
                            // AddDependency returns false when this object already has the same
                            // referenced type and name; the exception then faults the Init task.
                            if (!AddDependency(referencingType, referencingName, referencedType, referencedName, linkType, linkOrder, ""))
                                throw new Exception("object " + referencingType + ":" + referencingName + " already has dependency on " + referencedType + ":" + referencedName);

                            //check is it join
                            if (DependencyGraphJoins.FirstOrDefault(e => e.Item1 == referencedType) != null)
                            {
                                // Remembers each object that references the joined type, so
                                // ApplyJoin can later point it at the join target's objects.
                                List<DependencyObject> l;
                                if (!_joinDepends.TryGetValue(referencedType, out l))
                                {
                                    l = new List<DependencyObject>();
                                    _joinDepends.Add(referencedType, l);
                                }
                                l.Add(new DependencyObject
                                {
                                    TypeName = referencingType,
                                    ObjectName = referencingName
                                });
                            }
                        }
                        else
                        {
                            // In comparer mode only dependencies on top types that carry a link
                            // type are kept; a row whose type info is null is dropped.
                            var typeInfo = typeGroup.GetTypeInfoBySqlType(referencedType);
                            if (typeInfo != null && typeInfo.IsTop && linkType.HasValue)
                            {
                                AddCompareDependency(referencingType, referencingName, referencedType, referencedName, linkType, linkOrder, key);
                            }
                        }
                    }
                }
                if (!CreateForComparer)
                {
                    // Joins go first, so levels are computed on the merged graph without the
                    // source types.
                    ApplyJoins();

                    foreach (var item in _depends)
                    {
                        foreach (var item2 in item.Value)
                        {
                            // Example: a view that depends only on a table with no entry of its
                            // own gets 1, and a procedure that depends on that view gets 2.
                            int order = GetMaxLevel(item2.Value);
                            // The type part is lower-cased here, giving the "type:name" keys that
                            // AddObjectLevel looks up; Add throws on a repeated key.
                            _orderDict.Add(item.Key.ToLower() + ":" + item2.Key, order);
                        }
                    }
                }
            }, TaskCreationOptions.LongRunning);

        }

        /// <summary>
        /// Unlike AddDependency, keeps repeated dependencies and keys each object by referencing id
        /// plus name, so same-named objects with different ids stay apart.
        /// </summary>
        private void AddCompareDependency(string typename, string name, string refType, string refName, int? linkType, int? linkOrder, string key)
        {
            Dictionary<string, List<DependencyObject>> dict;
            if (!_compareDepends.TryGetValue(typename, out dict))
            {
                dict = new Dictionary<string, List<DependencyObject>>();
                _compareDepends.Add(typename, dict);
            }
            string fullKey = key + name;
            List<DependencyObject> deps;
            if (!dict.TryGetValue(fullKey, out deps))
            {
                deps = new List<DependencyObject>();
                dict.Add(fullKey, deps);
            }
            deps.Add(new DependencyObject() { TypeName = refType, ObjectName = refName, LinkType = linkType, LinkOrder = linkOrder });
        }

        /// <summary>
        /// Returns the first dependency recorded under the type for key plus name, or null when the
        /// type is missing, the entry is missing or its list is empty. It only finds entries after
        /// Init has run in comparer mode.
        /// </summary>
        public DependencyObject GetTopObjectByName(string typeName, string name, string key)
        {
            DependencyObject result = null;
            Dictionary<string, List<DependencyObject>> dict;
            if (_compareDepends.TryGetValue(typeName, out dict))
            {
                List<DependencyObject> deps;
                string fullKey = key + name;
                if (dict.TryGetValue(fullKey, out deps))
                {
                    if (deps.Count > 0)
                        result = deps[0];
                }
            }
            return result;
        }

        /// <summary>
        /// Add dependency data in dependensy storage
        /// </summary>
        /// <param name="typename"></param>
        /// <param name="objectname"></param>
        /// <param name="typeref"></param>
        /// <param name="objectnameref"></param>
        /// <returns>True if data added, false if already exists on this object</returns>
        private bool AddDependency(string typename, string objectname, string typeref, string objectnameref, int? linkType, int? linkOrder, string key)
        {
            Dictionary<string, List<DependencyObject>> dict;
            if (!_depends.TryGetValue(typename, out dict))
            {
                dict = new Dictionary<string, List<DependencyObject>>();
                _depends.Add(typename, dict);
            }
            List<DependencyObject> d;
            //objectname = schema.type if it contains dots
            string fullKey = key + objectname;
            // Callers in this class pass an empty key, so fullKey is the bare name, the form that
            // GetMaxLevel and ApplyJoin look up.
            if (!dict.TryGetValue(fullKey, out d))
            {
                d = new List<DependencyObject>();
                dict.Add(fullKey, d);
            }

            // Only type and name decide whether the dependency is already there; the link fields
            // of a repeat are ignored.
            if (d.FirstOrDefault(e => e.TypeName == typeref && e.ObjectName == objectnameref) == null)
            {
                d.Add(new DependencyObject { TypeName = typeref, ObjectName = objectnameref, LinkType = linkType, LinkOrder = linkOrder });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 1 plus the highest level among the dependencies that have their own entry in
        /// _depends, with those lacking one counting as 0. Nothing is cached, so a shared
        /// dependency is walked again on every path that leads to it.
        /// </summary>
        private int GetMaxLevel(List<DependencyObject> deps)
        {
            int result = 0;

            int tmpLevel = 0;
            Dictionary<string, List<DependencyObject>> dict;
            List<DependencyObject> nestedDeps;
            foreach (var item in deps)
            {
                if (_depends.TryGetValue(item.TypeName, out dict))
                {
                    if (dict.TryGetValue(item.ObjectName, out nestedDeps))
                    {
                        int level = GetMaxLevel(nestedDeps);
                        if (level > tmpLevel)
                            tmpLevel = level;
                    }
                }
            }
            result = tmpLevel + 1;

            return result;
        }

        /// <summary>
        /// Deletes any file already at SavedPath but writes none; the XML comes back as the only
        /// entry of SaveData.Scripts.
        /// </summary>
        public SaveData GetDependencies()
        {
            SaveData result = new SaveData();

            _graphDir = string.IsNullOrEmpty(_graphDir) ? _rootPath : _graphDir;

            SavedPath = Path.Combine(_graphDir, _fileName);
            result.FileName = SavedPath;

            if (File.Exists(result.FileName))
                File.Delete(result.FileName);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            sb.AppendLine("<Scripts>");
            // Writes one Script element per path, with the level as an attribute and the path as
            // text; the order is the concurrent dictionary's enumeration and is not sorted.
            foreach (var item in _resultLevels.Keys)
            {
                sb.Append("\t<Script level=\"");
                sb.Append(_resultLevels[item].Level);
                sb.Append("\" >");
                // Escape replaces XML-special characters in the path, such as & and <, so ParseXML
                // can read it back.
                sb.Append(System.Security.SecurityElement.Escape(item));
                sb.AppendLine("</Script>");
            }
            sb.Append("</Scripts>");
            result.Scripts = new List<string> { sb.ToString() };

            return result;
        }

        /// <summary>
        /// Reads XML in the form GetDependencies produces. The text is lower-cased, and a path seen
        /// twice keeps the last level. A missing level attribute or a non-integer value throws.
        /// </summary>
        public void ParseXML(string docString)
        {
            var doc = XDocument.Parse(docString);
            foreach (var item in doc.Descendants("Script"))
            {
                int level = int.Parse(item.Attribute("level").Value);
                _parsed[item.Value.ToLower()] = level;
            }
        }

        /// <summary>
        /// Tries three lookups in turn: the exact lower-cased path; then the path with each segment
        /// replaced by "*" wherever the mask has "*"; then, for a ".data.sql" file, the masked
        /// ".sql" path, whose level plus one is returned. Anything left unmatched gets
        /// int.MaxValue.
        /// </summary>
        public int GetScriptLevel(string name, string[] splitedMask)
        {
            name = name.ToLower();
            int result;
            if (!_parsed.TryGetValue(name, out result))
            {
                // The mask applies only when the path has as many backslash-separated segments as
                // the mask; otherwise the path is unmatched. Example: the mask {"*", "tables",
                // "t.data.sql"} turns "sales\tables\t.data.sql" into "*\tables\t.data.sql".
                string[] splitter = name.Split('\\');
                if (splitter.Length == splitedMask.Length)
                {
                    for (int i = 0; i < splitter.Length; i++)
                    {
                        if (splitedMask[i] == "*")
                            splitter[i] = "*";
                    }
                    name = string.Join("\\", splitter);
                    if (!_parsed.TryGetValue(name, out result))
                    {
                        if (name.EndsWith(".data.sql"))
                        {
                            name = name.Replace(".data.sql", ".sql");
                            if (!_parsed.TryGetValue(name, out result))
                            {
                                result = int.MaxValue;
                            }
                            else
                                result++;//increment every data script level except first in schema\type folder
                        }
                        else
                            result = int.MaxValue;
                    }
                }
                else
                    result = int.MaxValue;
            }
            return result;
        }

        /// <summary>
        /// Joins run in list order, and each join whose target type has entries removes its source
        /// type from _depends.
        /// </summary>
        private void ApplyJoins()
        {
            foreach (var item in DependencyGraphJoins)
            {
                ApplyJoin(item);
            }
        }

        /// <summary>
        /// Inverts _depends for link type 1 only: for each referenced type and name, it lists the
        /// referencing objects grouped by LinkOrder in ascending order. A link type 1 dependency
        /// with a null LinkOrder makes .Value throw.
        /// </summary>
        public Dictionary<string, Dictionary<string, SortedList<int, List<DependencyObject>>>> GetDependensForObject()
        {
            Dictionary<string, Dictionary<string, SortedList<int, List<DependencyObject>>>> res = new Dictionary<string, Dictionary<string, SortedList<int, List<DependencyObject>>>>();

            Dictionary<string, SortedList<int, List<DependencyObject>>> parentDict;
            foreach (var item in _depends)// <type_name,<object_name,list<depends>>>
            {
                foreach (var item2 in item.Value)
                {
                    for (int i = 0; i < item2.Value.Count; i++)
                    {
                        DependencyObject dep = item2.Value[i];
                        if (dep.LinkType != null && dep.LinkType == 1)
                        {
                            if (!res.TryGetValue(dep.TypeName, out parentDict))
                            {
                                parentDict = new Dictionary<string, SortedList<int, List<DependencyObject>>>();
                                res.Add(dep.TypeName, parentDict);
                            }

                            SortedList<int, List<DependencyObject>> childList;
                            if (!parentDict.TryGetValue(dep.ObjectName, out childList))
                            {
                                childList = new SortedList<int, List<DependencyObject>>();
                                parentDict.Add(dep.ObjectName, childList);
                            }

                            // Example: if dbo.a of type P has a link-type 1, order-2 dependency on
                            // dbo.t of type T, res["T"]["dbo.t"][2] gains an entry for P dbo.a.
                            DependencyObject resultDep = new DependencyObject();

                            resultDep.LinkType = dep.LinkType;
                            resultDep.LinkOrder = dep.LinkOrder;
                            resultDep.ObjectName = item2.Key;
                            resultDep.TypeName = item.Key;

                            List<DependencyObject> resultDependsList;
                            if (!childList.ContainsKey(dep.LinkOrder.Value))
                            {
                                resultDependsList = new List<DependencyObject>();

                                childList.Add(dep.LinkOrder.Value, resultDependsList);
                            }
                            else
                                resultDependsList = childList[dep.LinkOrder.Value];

                            resultDependsList.Add(resultDep);
                        }
                    }
                }
            }

            //order key data by KEY name
            foreach (var item in res)
            {
                foreach (var item2 in item.Value)
                {
                    foreach (var item3 in item2.Value)
                    {
                        var list = item3.Value;
                        // Dependants that share the same LinkOrder are ordered by their name.
                        list.Sort((e, f) => { return e.ObjectName.CompareTo(f.ObjectName); });
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Get list of dependency objects for the given object
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="objectName"></param>
        /// <returns></returns>
        public List<DependencyObject> GetDependensForObject(string objectType, string objectName)
        {
            // Gives null, not an empty list, when the type or name is missing; names must be in
            // the lower-cased form Init stores.
            List<DependencyObject> result = null;

            Dictionary<string, List<DependencyObject>> dict;
            if (_depends.TryGetValue(objectType, out dict))
            {
                dict.TryGetValue(objectName, out result);
            }

            return result;
        }

        /// <summary>
        /// Folds each object of the source type into the target objects it depends on. Those target
        /// objects inherit its other dependencies, and the objects that depended on it are made to
        /// depend on them instead; the source type is then dropped. Nothing happens unless the
        /// target type has entries of its own.
        /// </summary>
        private void ApplyJoin(Tuple<string, string> join)
        {
            string src = join.Item1;
            string join_target = join.Item2;
            Dictionary<string, List<DependencyObject>> j;
            if (_depends.TryGetValue(join_target, out j))
            {
                Dictionary<string, List<DependencyObject>> deps;
                if (_depends.TryGetValue(src, out deps))
                {
                    foreach (var item in deps)
                    {
                        var m = item.Value;
                        // Positions in this source object's list that point at objects of the
                        // target type.
                        List<int> dep_indexes = new List<int>();
                        for (int i = 0; i < m.Count; i++)
                        {
                            if (m[i].TypeName == join_target)
                                dep_indexes.Add(i);
                        }

                        // Example: if source object s depends on target x and on table t, x gains
                        // a dependency on t with no link fields; AddDependency ignores repeats.
                        for (int i = 0; i < m.Count; i++)
                        {
                            if (m[i].TypeName != join_target)
                            {
                                for (int j1 = 0; j1 < dep_indexes.Count; j1++)
                                    AddDependency(join_target, m[dep_indexes[j1]].ObjectName, m[i].TypeName, m[i].ObjectName, null, null, "");
                            }
                        }

                        List<DependencyObject> joinDeps;
                        //need to correct dependencies between the join source and all that refer to it
                        if (_joinDepends.TryGetValue(src, out joinDeps))
                        {
                            for (int i = 0; i < joinDeps.Count; i++)
                            {
                                string typeName = joinDeps[i].TypeName;
                                string objectName = joinDeps[i].ObjectName;
                                // Only dependants that refer to this src object are redirected.
                                Dictionary<string, List<DependencyObject>> dependants;
                                List<DependencyObject> l;
                                if (_depends.TryGetValue(typeName, out dependants) && dependants.TryGetValue(objectName, out l)
                                    && l.Any(e => e.TypeName == src && e.ObjectName == item.Key))
                                {
                                    for (int j1 = 0; j1 < l.Count; j1++)
                                    {
                                        DependencyObject d = l[j1];
                                        if (d.TypeName == src && d.ObjectName == item.Key)
                                        {
                                            // Swap-remove does not keep order, so the element
                                            // moved into index j1 is checked again.
                                            l[j1] = l[l.Count - 1];
                                            l[l.Count - 1] = d;
                                            l.RemoveAt(l.Count - 1);
                                            j1--;
                                        }
                                    }

                                    // The dependant now points straight at the target objects and
                                    // shares the DependencyObject instances from the source's
                                    // list.
                                    for (int j1 = 0; j1 < dep_indexes.Count; j1++)
                                    {
                                        l.Add(m[dep_indexes[j1]]);
                                    }
                                }
                            }

                        }
                    }

                }

                // Objects of the source type lose their own entries, so GetMaxLevel counts them as
                // 0 and _orderDict gets no key for them.
                _depends.Remove(src);
            }
        }
    }
}

/*
 * Builds an ExecutionGraph from a ScriptingPlan. Create first picks the TypeGroup for the server's
 * SQL version and stores it in the static _typegroup, which the private helpers then read. For
 * each plan item it loads a descriptor factory and an option object by reflection, turns the
 * item's options into pass templates and adds a node under the item type's priority. Global data
 * objects and the optional dependency graph are then set up from the same type group and plan.
 * Global plan properties are evaluated once and the same list is handed to every node.
 */
namespace ScriptEngine.ExecutionGraph
{
using ScriptEngine.ExecutionGraph.ScriptSaver;
using ScriptEngine.Templates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
/// <summary>
/// This class creates Execution graph from scripting plan.
/// </summary>
    public class ExecutionGraphCreator
    {
        /// <summary>
        /// Set by each Create call. GetTypePriority, CreatePassesTemplates and
        /// CreateDescriptorFactory look item types up in it, so they can only run after Create has
        /// assigned it.
        /// </summary>
        private static TypeGroup _typegroup;

        /// <summary>
        /// Create an execution graph from a scripting plan
        /// </summary>
        /// <param name="plan">Scripting plan</param>
        /// <returns></returns>
        public static ExecutionGraph Create(ScriptingPlan plan)
        {
            string sqlversion = SqlVersion.GetSqlVersion(plan.ConnectionString);
            TypeMapper tp = new TypeMapper();
            _typegroup = tp.GetTypeGroupByVersion(sqlversion);

            IScriptSaver saver = GetScriptSaver(plan);

            ExecutionGraph graph = new ExecutionGraph(saver, plan.CreateDependencyGraph);
            List<Tuple<string, string>> properties = new List<Tuple<string, string>>();

            //generate global properties which can be referenced from other templates
            foreach (var property in plan.Properties)
            {
                // Each property template is generated once with no fields, collections or global
                // data, and the resulting name/value pairs are shared by every node.
                string val = property.Item2.Generate(null, null, null);
                Tuple<string, string> t = new Tuple<string, string>(property.Item1, val);
                properties.Add(t);
            }

            foreach (var item in plan.Items)
            {
                // An item type name missing from the type group throws here, before its passes are
                // built or a node is added.
                var factory = CreateDescriptorFactory(item.TypeName);
                var passesTemplates = CreatePassesTemplates(item);

                ExecutionNode node = new ExecutionNode(
                    factory,
                    passesTemplates,
                    item,
                    properties,
                    plan.ConnectionString);

                // Nodes are kept in a SortedList keyed by priority, so a lower number runs
                // earlier. SortedList.Add throws ArgumentException on a duplicate key, so two
                // items whose types share a priority cannot both be added.
                int priority = GetTypePriority(item.TypeName);
                graph.AddNode(priority, node);
            }

            graph.LogDirectory = plan.LogDir;
            graph.ConnectionString = plan.ConnectionString;

            foreach (var d in _typegroup.GlobalDatas)
            {
                IGlobalData gd = CreateGlobalData(d.Value.AssemblyName, d.Value.TypeName);
                graph.AddGlobalData(d.Key, gd);
            }

            // The dependency graph reads its connection and paths from its own plan when one is
            // given, otherwise from the main plan; the joins always come from the main plan.
            ScriptingPlan dgscriptingPlan = plan.DependencyGraphScriptingPlan == null ? plan : plan.DependencyGraphScriptingPlan;

            if (graph.DependencyGraph != null)
            {
                graph.DependencyGraph.DependencyGraphJoins = plan.DependencyGraphJoins;

                // A missing RootPath or DependencyGraphPath property is passed on as an empty
                // string.
                graph.DependencyGraph.Init(
                    dgscriptingPlan.ConnectionString,
                    (dgscriptingPlan.GetProperty("RootPath") ?? new Tuple<string, string>(string.Empty, string.Empty)).Item2,
                    (dgscriptingPlan.GetProperty("DependencyGraphPath") ?? new Tuple<string, string>(string.Empty, string.Empty)).Item2,
                    _typegroup);
            }

            return graph;
        }

        private static IScriptSaver GetScriptSaver(ScriptingPlan plan)
        {
            switch (plan.SaverType)
            {
                case SaverType.Files:
                    Tuple<string, string> outputDir = plan.GetProperty("RootPath");
                    if (outputDir == null)
                    {
                        //FilesScriptSaver will not delete or create root directory if "RootPath" is null or not specified
                        return new FilesScriptSaver(false, null);
                    }

                    return new FilesScriptSaver(plan.RemoveOutput, outputDir.Item2);

                case SaverType.Zip:
                    Tuple<string, string> zipFileTuple = plan.GetProperty("ZipFile");
                    // Without a ZipFile property the archive is named scripts.zip, a relative
                    // path.
                    string zipFile = zipFileTuple == null ? "scripts.zip" : zipFileTuple.Item2;
                    return new ZipFileScriptSaver(zipFile, plan.RemoveOutput);

                case SaverType.DropBox:
                    Tuple<string, string> dropBoxZipTuple = plan.GetProperty("ZipFile");
                    string dropBoxzip = dropBoxZipTuple == null ? "scripts.zip" : dropBoxZipTuple.Item2;
                    return new ZipDropBoxScriptSaver(dropBoxzip, plan.RemoveOutput);
                      
                default:
                    // Any other saver type makes Create throw, since nothing here catches it.
                    throw new NotImplementedException();
            }
        }

        private static int GetTypePriority(string typeName)
        {
            TypeInfo typeInfo;

            if (!_typegroup.Types.TryGetValue(typeName, out typeInfo))
                throw new Exception("typename " + typeName + " is not valid. please check TypeMapper.xml");

            return typeInfo.Priority;
        }

        private static List<ScriptTemplate> CreatePassesTemplates(ScriptingItem item)
        {
            List<ScriptTemplate> passesTemplates = new List<ScriptTemplate>();
            TypeInfo typeInfo;
            if (!_typegroup.Types.TryGetValue(item.TypeName, out typeInfo))
                throw new Exception("typename " + item.TypeName + " is not valid. please check TypeMapper.xml");

            // The option type is created with its parameterless constructor and then filled from
            // the item's options.
            Assembly ass = Assembly.Load(typeInfo.ScriptOptionAssemblyName);
            Type t = ass.GetType(typeInfo.ScriptOptionTypeName);

            object r = Activator.CreateInstance(t);
            for (int i = 0; i < item.Options.Count; ++i)
            {
                //generate templates that will be passesNum to TemplateGenerator
                string propertyName = item.Options[i].Key;
                string propertyValue = item.Options[i].Value;

                // Cast propertyValue to EXACT type that is expected by property with name propertyName
                var exactType = t.GetProperty(propertyName).PropertyType;
                // Each option arrives as a string and is converted to the property's type; for
                // example "true" becomes a Boolean for a bool property. A value that cannot be
                // converted throws, and a property name the type lacks makes the line above throw.
                var convertedValue = Convert.ChangeType(propertyValue, exactType);

                t.InvokeMember(
                    propertyName,
                    BindingFlags.SetProperty,
                    null,
                    r,
                    new object[] { convertedValue });
            }

            Assembly templateAssembly = Assembly.Load(typeInfo.TemplateGeneratorAssemblyName);
            Type templateGeneratorClass = templateAssembly.GetType(typeInfo.TemplateGeneratorTypeName);

            // Generate is looked up by name and invoked with no target, so it must be a static
            // method that takes the option object; its result is cast to List<Pass>.
            List<Pass> templates = (List<Pass>)templateGeneratorClass.GetMethod("Generate").Invoke(null, new object[] { r });

            foreach (Pass t1 in templates)
            {
                // Only each pass's template is kept, in list order, and this order becomes the
                // order of scripts in every output.
                passesTemplates.Add(t1.scriptTemplate);
            }

            return passesTemplates;
        }

        public static IDescriptorFactory CreateDescriptorFactory(string typeName)
        {
            IDescriptorFactory df;
            TypeInfo typeInfo;

            if (!_typegroup.Types.TryGetValue(typeName, out typeInfo))
                throw new Exception("typename " + typeName + " is not valid. please check TypeMapper.xml");

            // The factory type must have a parameterless constructor and implement
            // IDescriptorFactory, otherwise creation or the cast below throws.
            Assembly ass = Assembly.Load(typeInfo.FactoryAssemblyName);
            Type t = ass.GetType(typeInfo.FactoryTypeName);
            df = (IDescriptorFactory)Activator.CreateInstance(t);

            return df;
        }

        private static IGlobalData CreateGlobalData(string assemblyName, string typeName)
        {
            Assembly ass = Assembly.Load(assemblyName);
            Type t = ass.GetType(typeName);
            return (IGlobalData)Activator.CreateInstance(t);
        }
    }
}

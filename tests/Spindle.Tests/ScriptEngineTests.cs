using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ionic.Zip;
using ScriptEngine;
using ScriptEngine.ExecutionGraph;
using ScriptEngine.ExecutionGraph.ScriptSaver;
using ScriptEngine.Log;
using ScriptEngine.SMO.Parser;
using ScriptEngine.Templates;
using Xunit;

namespace Spindle.Tests
{
    public class ScriptEngineTests : IClassFixture<SqlServerFixture>
    {
        readonly SqlServerFixture _sql;

        public ScriptEngineTests(SqlServerFixture sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// Global data whose rows the test puts into the collections itself.
        /// </summary>
        class GivenGlobalData : IGlobalData
        {
            public Task LoadDataAsync(string connectionString)
            {
                return Task.FromResult(0);
            }

            public void UpdateData(string name, Dictionary<string, string> fields, Dictionary<string, Dictionary<string, List<string>>> collections)
            {
            }
        }

        /// <summary>
        /// Hands the node its descriptors in place of a catalogue query.
        /// </summary>
        class GivenDescriptors : IDescriptorFactory
        {
            readonly IDescriptor[] _descriptors;

            public GivenDescriptors(params IDescriptor[] descriptors)
            {
                _descriptors = descriptors;
            }

            public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
            {
                return _descriptors.ToList();
            }

            public IDescriptor GetDescriptorPrototype()
            {
                return new SynonymDescriptor();
            }
        }
        [Fact]
        public void SynonymTemplateRendersWithAndWithoutTitle()
        {
            var synonym = new SynonymDescriptor { Schema = "dbo", Name = "Cust", BaseName = "[other].[dbo].[Customers]" };
            ScriptTemplate template = SynonymTemplateGenerator.Generate(new SynonymScriptOption())[0].scriptTemplate;

            string plain = template.Generate(synonym.Fields, synonym.Collections);
            Assert.StartsWith("IF EXISTS (SELECT * FROM sys.synonyms WHERE name = N'Cust'", plain);
            Assert.EndsWith("CREATE SYNONYM [dbo].[Cust] FOR [other].[dbo].[Customers]" + Environment.NewLine + "GO", plain);

            var fields = synonym.Fields;
            fields["Title"] = "-- scripted";
            Assert.Equal("-- scripted" + Environment.NewLine + plain, template.Generate(fields, synonym.Collections));
            fields["Title"] = "";
            Assert.Equal(plain, template.Generate(fields, synonym.Collections));
        }

        [Fact]
        public void SchemaAndTableTemplatesRenderValidClauses()
        {
            var globals = new[] { "Compressions", "Permissions", "ExtendedProperties", "IndexesMOCollection2014" }.ToDictionary(n => n, n => (IGlobalData)new GivenGlobalData());

            var schema = new SchemaDescriptor { Name = "Sales", Auth = "dbo", Permissions = { "SELECT" }, PermissionsTo = { "reader" } };
            string schemaScript = SchemaTemplateGenerator.Generate(new SchemaScriptOption { Permissions = true })[0].scriptTemplate.Generate(schema.Fields, schema.Collections, globals);
            Assert.Contains("GRANT SELECT ON SCHEMA::[Sales] TO [reader] AS [dbo]", schemaScript);

            var table = new TableDescriptor2014 { Schema = "dbo", Name = "T", FileGroup = "PRIMARY" };
            foreach (var column in table.Collections["Fields"].Values)
            {
                column.Add("");
            }
            table.FieldNames[0] = "a";
            table.FieldTypes[0] = "int";
            var collections = table.Collections;
            collections["dbo;T;"] = new Dictionary<string, List<string>> { { "DataCompression", new List<string> { "PAGE", "ROW" } }, { "PartitionNumber", new List<string> { "1", "2 TO 3" } } };
            string tableScript = TableTemplateGenerator2014.Generate(new TableScriptOption2014())[0].scriptTemplate.Generate(table.Fields, collections, globals);
            Assert.Contains("DATA_COMPRESSION = PAGE ON PARTITIONS (1)," + Environment.NewLine + "DATA_COMPRESSION = ROW ON PARTITIONS (2 TO 3)" + Environment.NewLine + ")", tableScript);
        }

        [Fact]
        public void TemplateWithMissingFieldThrows()
        {
            var ex = Assert.Throws<Exception>(() => new ScriptTemplate("DROP VIEW ${Schema}.${View}").Generate(new Dictionary<string, string> { { "Schema", "dbo" } }, null));
            Assert.Equal("field ${View} is not found in input data", ex.Message);
        }

        [Fact]
        public void TypeMapperPicksGroupByVersionAndResolvesInheritance()
        {
            var mapper = new TypeMapper();
            TypeGroup g2014 = mapper.GetTypeGroupByVersion("Microsoft SQL Server 2014 - 12.0.2000.8 (X64)");
            Assert.Equal("SQL2014", g2014.Name);
            Assert.Equal("ScriptEngine.Templates.TableDescriptorFactory2014", g2014.Types["USER_TABLE"].FactoryTypeName);
            Assert.Equal("ScriptEngine.Templates.SBQueueDescriptorFactory2008R2", g2014.Types["SERVICE_QUEUE"].FactoryTypeName);
            Assert.NotNull(g2014.GetTypeInfoBySqlType("Sequence"));
            Assert.Contains("IndexesMOCollection2014", g2014.GlobalDatas.Keys);

            Assert.Equal("SQL2008R2", mapper.GetTypeGroupByVersion("Microsoft SQL Server 2008 R2 (SP2) - 10.50.4000.0").Name);
            TypeGroup g2008 = mapper.GetTypeGroupByVersion("Microsoft SQL Server 2008 (SP3) - 10.0.5500.0");
            Assert.Equal("ScriptEngine.Templates.SBQueueDescriptorFactory", g2008.Types["SERVICE_QUEUE"].FactoryTypeName);
            Assert.False(g2008.Types.ContainsKey("Sequence"));
            Assert.Null(mapper.GetTypeGroupByVersion("Microsoft SQL Server 2000 - 8.00.2039"));

            // Every class the catalogue names loads, and every generator gives its passes.
            foreach (var version in new[] { "Microsoft SQL Server 2014", "Microsoft SQL Server 2005" })
            {
                TypeGroup group = mapper.GetTypeGroupByVersion(version);
                Assert.Equal(group.Types.Count, group.Types.Values.Select(t => t.Priority).Distinct().Count());
                foreach (ScriptEngine.ExecutionGraph.TypeInfo info in group.Types.Values)
                {
                    Assembly assembly = Assembly.Load(info.FactoryAssemblyName);
                    var factory = (IDescriptorFactory)Activator.CreateInstance(assembly.GetType(info.FactoryTypeName));
                    // The default file pattern names only fields that every descriptor of the type has.
                    var fields = factory.GetDescriptorPrototype().Fields.Keys.Concat(new[] { "RootPath" }).ToList();
                    Assert.All(ScriptTemplate.Parse(info.TypePathPattern, new List<IFuncProcessor>()).Where(p => p.StartsWith("${")), p => Assert.Contains(p.Substring(2, p.Length - 3), fields));
                    object option = Activator.CreateInstance(assembly.GetType(info.ScriptOptionTypeName));
                    var passes = (System.Collections.IList)assembly.GetType(info.TemplateGeneratorTypeName).GetMethod("Generate").Invoke(null, new[] { option });
                    Assert.NotEmpty(passes);
                }
                foreach (GlobalDataInfo data in group.GlobalDatas.Values)
                {
                    Assert.IsAssignableFrom<IGlobalData>(Activator.CreateInstance(Assembly.Load(data.AssemblyName).GetType(data.TypeName)));
                }
            }
        }

        [Fact]
        public void ScriptingPlanParsesCommonItemsAndFilters()
        {
            const string xml = @"<ScriptingPlan>
  <Common>
    <Connection server='127.0.0.1,1433' database='Shop' integratedsecurity='false' login='sa' password='pw'/>
    <SaverType>Zip</SaverType>
    <Properties><Property name='ZipFile' value='/tmp/shop.zip'/></Properties>
  </Common>
  <ScriptingItems>
    <ScriptItem typename='USER_TABLE' pattern='${RootPath}\Tables\${Schema}.${Table}.sql' usetransaction='true' deployinparallel='1'>
      <ScriptingOptions><Option name='ScriptDrops' value='true'/></ScriptingOptions>
      <Filters join='ANY'><Filter value='dbo.Order*'/><Filter value='x_y' invert='1'/></Filters>
    </ScriptItem>
  </ScriptingItems>
</ScriptingPlan>";
            ScriptingPlan plan = ScriptingPlan.ParseXML(new StringReader(xml));

            Assert.Equal(SaverType.Zip, plan.SaverType);
            Assert.Equal("Shop", plan.DataBase);
            Assert.Contains("Initial Catalog=Shop", plan.ConnectionString);
            Assert.Equal("/tmp/shop.zip", plan.GetProperty("ZipFile").Item2);
            ScriptingItem item = plan.Items.Single();
            Assert.False(item.UseTransaction);
            Assert.True(item.DeployInParallel);
            Assert.Equal(" AND (FullName like 'dbo.Order%' OR FullName not like 'x[_]y')", item.Filter.GenerateCondition("FullName"));

            string file = Path.GetTempFileName();
            File.WriteAllText(file, xml);
            var rulez = new ScriptingPlanParser().Parse(file);
            var login = new SqlConnectionStringBuilder(rulez.ConnectionString);
            Assert.False(login.IntegratedSecurity);
            Assert.Equal("sa", login.UserID);
            File.Delete(file);
        }

        [Fact]
        public void SaversWriteFilesAndZip()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string tableFile = Path.Combine(root, "Tables", "dbo.T1.sql");

            var files = new FilesScriptSaver(true, root);
            files.Prepare();
            files.SaveScript(new SaveData { FileName = tableFile, Scripts = new List<string> { "CREATE TABLE T1 (a int)", "GO" } });
            Assert.Equal("CREATE TABLE T1 (a int)" + Environment.NewLine + "GO" + Environment.NewLine, File.ReadAllText(tableFile));
            // Objects that map to one file share it, saved in parallel.
            string shared = Path.Combine(root, "Views", "all.sql");
            Parallel.For(0, 200, new ParallelOptions { MaxDegreeOfParallelism = files.MaxDegree }, i => files.SaveScript(new SaveData { FileName = shared, Scripts = new List<string> { "SELECT " + i } }));
            Assert.Equal(200, File.ReadAllLines(shared).Length);

            string zipPath = Path.Combine(root, "scripts.zip");
            var zip = new ZipFileScriptSaver(zipPath, true);
            zip.Prepare();
            zip.SaveScript(new SaveData { FileName = tableFile, Scripts = new List<string> { "CREATE TABLE T1 (a int)", "GO" } });
            zip.SaveScript(new SaveData { FileName = Path.Combine(root, "Views", "dbo.V1.sql"), Scripts = new List<string> { "CREATE VIEW V1 AS SELECT 1 a" } });
            zip.SaveScript(new SaveData { FileName = Path.Combine(root, "Views", "dbo.V1.sql"), Scripts = new List<string> { "CREATE VIEW V2 AS SELECT 2 a" } });
            zip.CompleteAll();
            using (ZipFile archive = ZipFile.Read(zipPath))
            {
                Assert.Equal(new[] { "Tables/dbo.T1.sql", "Views/dbo.V1.sql" }, archive.Entries.Select(e => e.FileName).OrderBy(n => n));
                using (var reader = new StreamReader(archive["Tables/dbo.T1.sql"].OpenReader()))
                {
                    Assert.Equal("CREATE TABLE T1 (a int)" + Environment.NewLine + "GO", reader.ReadToEnd());
                }
                using (var reader = new StreamReader(archive["Views/dbo.V1.sql"].OpenReader()))
                {
                    Assert.Equal("CREATE VIEW V1 AS SELECT 1 a" + Environment.NewLine + "CREATE VIEW V2 AS SELECT 2 a", reader.ReadToEnd());
                }
            }
            Directory.Delete(root, true);
        }

        [Fact]
        public void ScriptingGoesOnPastFailuresAndCompletesItsOutput()
        {
            string dir = DeployEngineTests.NewFolder();
            string cs = _sql.ConnectionString("Shop");
            string zipPath = Path.Combine(dir, "scripts.zip");
            // As Script Database plans it: every type of the server's group. Without the script
            // archive the global data and every catalogue query fail.
            ScriptingPlan plan = new TypeMapper().GetTypeGroupByVersion(SqlVersion.GetSqlVersion(cs)).CreateScriptingPlan();
            plan.ConnectionString = cs;
            plan.SaverType = SaverType.Zip;
            plan.LogDir = dir;
            plan.SetProperty("ZipFile", zipPath);
            ExecutionGraph graph = ExecutionGraphCreator.Create(plan);
            var errors = new ConcurrentQueue<string>();
            graph.OnError = errors.Enqueue;
            graph.ExecuteAsync().Wait();
            Assert.Contains(errors, e => e.Contains("ScriptEngineUtils.dll"));
            Assert.True(File.Exists(zipPath));

            // A template that fails for an object faults the transform; what was saved is still zipped.
            File.Delete(zipPath);
            graph = new ExecutionGraph(new ZipFileScriptSaver(zipPath, true), false) { ConnectionString = cs, LogDirectory = dir };
            var item = new ScriptingItem { TypeName = "SYNONYM", Pattern = Path.Combine(dir, "${Schema}.${Name}.sql") };
            var synonym = new SynonymDescriptor { Schema = "dbo", Name = "S1", BaseName = "[dbo].[T1]" };
            graph.AddNode(1, new ExecutionNode(new GivenDescriptors(synonym), new List<ScriptTemplate> { new ScriptTemplate("${Missing}") }, item, new List<Tuple<string, string>>(), cs));
            errors = new ConcurrentQueue<string>();
            graph.OnError = errors.Enqueue;
            graph.ExecuteAsync().Wait();
            Assert.Contains("field ${Missing} is not found in input data", errors);
            Assert.True(File.Exists(zipPath));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DependencyGraphGivesScriptLevels()
        {
            var graph = new DependencyGraph();
            graph.ParseXML("<Scripts><Script level=\"0\">\\Tables\\dbo.T1.sql</Script><Script level=\"2\">\\Procedures\\*</Script></Scripts>");

            Assert.Equal(0, graph.GetScriptLevel("\\TABLES\\dbo.T1.sql", new[] { "", "Tables", "*" }));
            Assert.Equal(1, graph.GetScriptLevel("\\Tables\\dbo.T1.data.sql", new[] { "", "Tables", "${Schema}.${Table}.data.sql" }));
            Assert.Equal(2, graph.GetScriptLevel("\\Procedures\\dbo.P1.sql", new[] { "", "Procedures", "*" }));
            Assert.Equal(int.MaxValue, graph.GetScriptLevel("\\Views\\dbo.V1.sql", new[] { "", "Views", "*" }));
        }

        [Fact]
        public void AsyncLogerWritesHtmlLog()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string fileName;
            using (var loger = new AsyncLoger(dir, "test"))
            {
                loger.Log("plain line");
                loger.LogWarning("careful");
                loger.LogError("broken");
                fileName = loger.LogFileName;
            }
            string html = File.ReadAllText(fileName);
            Assert.EndsWith("_test_log.html", fileName);
            Assert.Contains("plain line", html);
            Assert.Contains("careful", html);
            Assert.Contains("broken", html);
            Assert.Contains("Stop log", html);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void LoadFileFailsWithoutTheScriptArchive()
        {
            var ex = Assert.ThrowsAny<IOException>(() => FileUtils.LoadFile(@"Templates\scripts\get_views.sql", " AND FullName like 'dbo.%'"));
            Assert.Contains("ScriptEngineUtils.dll", ex.Message);
        }
    }
}

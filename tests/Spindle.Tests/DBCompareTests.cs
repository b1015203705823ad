using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DBCompareEngine;
using ScriptEngine.ExecutionGraph;
using ScriptEngine.Templates;
using Xunit;

namespace Spindle.Tests
{
    public class DBCompareTests : IClassFixture<SqlServerFixture>
    {
        readonly SqlServerFixture _sql;

        public DBCompareTests(SqlServerFixture sql)
        {
            _sql = sql;
        }

        static SaveData View(string name, string text)
        {
            var view = new ViewDescriptor { Schema = "dbo", Name = name };
            return new SaveData { Descriptor = view, TypeName = "VIEW", Scripts = new List<string> { text } };
        }

        // Both lists sorted by ObjectName, as Compare hands them over.
        static List<SaveData> Source()
        {
            return new List<SaveData>
            {
                View("Changed", "CREATE VIEW dbo.Changed\r\nAS SELECT 1 a\r\n"),
                View("OnlySource", "CREATE VIEW dbo.OnlySource AS SELECT 1 a"),
                View("Same", "CREATE VIEW dbo.Same\r\nAS SELECT 1 a\r\n"),
            };
        }

        static List<SaveData> Target()
        {
            return new List<SaveData>
            {
                View("Changed", "CREATE VIEW dbo.Changed\nAS SELECT 2 a\n"),
                View("OnlyTarget", "CREATE VIEW dbo.OnlyTarget AS SELECT 1 a"),
                View("Same", "CREATE VIEW dbo.Same\nAS SELECT 1 a\n"),
            };
        }

        [Fact]
        public void HtmlDocumentListsChangedAndMissingObjects()
        {
            string page = DBComparer.GenerateDocument(Source(), Target(), new HTMLCompareDocGenerator("srv:ShopA", "srv:ShopB"));

            Assert.Contains("<h2>Source: srv:ShopA</h2>", page);
            Assert.Contains("<h2>Target: srv:ShopB</h2>", page);
            Assert.DoesNotContain("_sourceTitle", page);
            Assert.Contains("var BD = {list:{}};", page);
            Assert.Contains("BD.list[\"dbo.Changed\"]=[\"View\",0,[[{\"Op\":\"E\",\"Val\":\"CREATE VIEW dbo.Changed\"}],[{\"Op\":\"E\",\"Val\":\"AS SELECT \"},{\"Op\":\"D\",\"Val\":\"1\"},{\"Op\":\"I\",\"Val\":\"2\"},{\"Op\":\"E\",\"Val\":\" a\"}],", page);
            Assert.Contains("BD.list[\"dbo.OnlySource\"]=[\"View\",1,[[{\"Op\":\"D\",\"Val\":\"CREATE VIEW dbo.OnlySource AS SELECT 1 a\"}]]];", page);
            Assert.Contains("BD.list[\"dbo.OnlyTarget\"]=[\"View\",2,[[{\"Op\":\"I\",\"Val\":\"CREATE VIEW dbo.OnlyTarget AS SELECT 1 a\"}]]];", page);
            // Line endings alone are no change.
            Assert.DoesNotContain("dbo.Same", page);
        }

        [Fact]
        public void CompareEndsInTheScriptingError()
        {
            Func<string, ScriptingPlan> plan = database => ScriptingPlan.ParseXML(new StringReader(
                "<ScriptingPlan><Common><Connection server='127.0.0.1," + _sql.Server.Port + "' database='" + database + "' integratedsecurity='false' login='sa' password='pw'/>" +
                "<SaverType>Files</SaverType><DependencyGraph>true</DependencyGraph></Common>" +
                "<ScriptingItems><ScriptItem typename='VIEW' pattern='${Schema}.${View}.sql'><ScriptingOptions/></ScriptItem></ScriptingItems></ScriptingPlan>"));
            string report = null;
            // Without the script archive neither side can be scripted, which is no empty database.
            var ex = Assert.ThrowsAny<Exception>(() => DBComparer.Compare(plan("ShopA"), plan("ShopB"), new XMLCompareDocGenerator(), ref report));
            Assert.Contains("ScriptEngineUtils.dll", ex.Message);
            Assert.Null(report);
        }

        [Fact]
        public void XmlDocumentHoldsTheSameObjects()
        {
            XElement compare = XElement.Parse(DBComparer.GenerateDocument(Source(), Target(), new XMLCompareDocGenerator()));

            Assert.Equal(new[] { "VIEW:dbo.Changed", "VIEW:dbo.OnlySource", "VIEW:dbo.OnlyTarget" }, compare.Elements("script").Select(s => (string)s.Attribute("object")));
            XElement changed = compare.Elements("script").First();
            Assert.Equal(new[] { "DELETE:1", "INSERT:2" }, changed.Descendants("diff").Where(d => (string)d.Attribute("op") != "EQUAL").Select(d => d.Attribute("op").Value + ":" + d.Value));
        }
    }
}

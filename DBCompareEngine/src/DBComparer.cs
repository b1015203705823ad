/*
 * Compares two database schemas by scripting each side through an ExecutionGraph on its own
 * long-running task. On each side, ToList folds dependent scripts into their top-level object, and
 * Compare then sorts the result by object name. GenerateDocument merges the two sorted lists by
 * object name. Matched pairs are diffed with diff_match_patch, and an object found on one side
 * only becomes a Create or Drop entry. The generator's output is written as db_compare.html into a
 * fresh timestamped folder, along with jQuery and Bootstrap copies. The static graph fields exist
 * so that Cancel can reach the graphs while Compare is running. GenerateXML is a second renderer
 * that uses the same merge and produces an XElement tree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Collections.Concurrent;
using System.Xml.Linq;
using System.IO;

using ScriptEngine;
using ScriptEngine.ExecutionGraph;
using System.Threading.Tasks;

namespace DBCompareEngine
{
    public class DBComparer
    {
        /// <summary>
        /// Set by the left scripting task in Compare and cleared when that task finishes; Cancel is
        /// the only other reader.
        /// </summary>
        private static ExecutionGraph leftGraph_ = null;
        private static ExecutionGraph rightGraph_ = null;
        /// <summary>
        /// Order matters: String.Split tries the separators in array order at each position, so a
        /// "\r\n" pair is consumed as one break instead of yielding an empty piece between "\r" and
        /// "\n".
        /// </summary>
        private static string[] NewLineSep = { "\r\n", "\n", "\r" };

        /// <summary>
        /// mapping between the database type name and the html type name
        /// </summary>
        private static Dictionary<string, string> typeName2HTMLTypeName = new Dictionary<string, string>();

        /// <summary>
        /// Copies each field to a local before the null check, so a task clearing the field between
        /// the check and the call cannot cause a null dereference; a side that has not started or
        /// has already finished is simply skipped.
        /// </summary>
        public static void Cancel()
        {
            ExecutionGraph leftGraph = leftGraph_;
            ExecutionGraph rightGraph = rightGraph_;

            if (leftGraph != null)
                leftGraph.CancelExecute();
            if (rightGraph != null)
                rightGraph.CancelExecute();
        }

        /// <summary>
        /// Runs once before first use; Dictionary.Add throws on a repeated key, so each database
        /// type name may appear only once here.
        /// </summary>
        static DBComparer()
        {
            typeName2HTMLTypeName.Add("FUNCTION", "Function");
            typeName2HTMLTypeName.Add("PARTITION_FUNCTION", "Partition function");
            typeName2HTMLTypeName.Add("PARTITION_SCHEMA", "Partition schema");
            typeName2HTMLTypeName.Add("SCHEMA", "Schema");
            typeName2HTMLTypeName.Add("SERVICE", "Service");
            typeName2HTMLTypeName.Add("SERVICE_QUEUE", "Service queue");
            typeName2HTMLTypeName.Add("SQL_STORED_PROCEDURE", "Procedure");
            typeName2HTMLTypeName.Add("USER_TABLE", "Table");
            typeName2HTMLTypeName.Add("VIEW", "View");
            typeName2HTMLTypeName.Add("WINDOWS_USER", "Windows user");
            typeName2HTMLTypeName.Add("DATABASE_ROLE", "Role");
            typeName2HTMLTypeName.Add("DDL_TRIGGER", "DDL trigger");
            typeName2HTMLTypeName.Add("SYNONYM", "Synonym");
            typeName2HTMLTypeName.Add("XMLSCDESCRIPTOR", "XML sc descriptor");
            typeName2HTMLTypeName.Add("TABLE_TYPE", "Table type");
        }

        /// <summary>
        /// Falls back to the raw name when no label is known, e.g. "USER_TABLE" gives "Table" but
        /// an unknown "FOO" comes back as "FOO".
        /// </summary>
        public static string TypeName2HTMLTypeName(string tn)
        {
            string ret = null;
            if (!typeName2HTMLTypeName.TryGetValue(tn, out ret))
                ret = tn;
            return ret;
        }

        /// <summary>
        /// Scripts both plans concurrently, builds the report and returns its path through
        /// filename. filename is assigned only after both sides finished and the document was
        /// built, so after an exception it keeps the caller's value. A scripting error on either
        /// side ends the comparison with that error, since the side would look as if its objects
        /// were missing.
        /// </summary>
        public static void Compare(ScriptingPlan left, ScriptingPlan right, ICompareDocGenerator gen, ref string filename)
        {
            // Thread-safe queues let scripting callbacks add items without locks; the single
            // errors queue is shared by both graphs.
            ConcurrentQueue<SaveData> db1scripts = new ConcurrentQueue<SaveData>();
            ConcurrentQueue<SaveData> db2scripts = new ConcurrentQueue<SaveData>();
            ConcurrentQueue<string> errors = new ConcurrentQueue<string>();

            List<SaveData> scripts1 = null;
            List<SaveData> scripts2 = null;

            Task[] compareTasks = new Task[2];

            string leftdbinfo = "";
            string rightdbinfo = "";

            // Left side: builds and configures the graph, runs it to completion, folds dependents
            // into their top objects, then sorts by object name.
            compareTasks[0] = Task.Factory.StartNew(() =>
            {
                leftGraph_ = ExecutionGraphCreator.Create(left);

                // Scripts are delivered through the callback below instead of being saved to
                // files.
                leftGraph_.DependencyGraph.SaveToFile = false;
                leftGraph_.DependencyGraph.CreateForComparer = true;
                // Graph errors are queued rather than thrown here; Compare checks the queue after
                // both tasks finish.
                leftGraph_.OnError = errors.Enqueue;
                // The plan's connection string is applied only when non-empty; otherwise the graph
                // keeps whatever ExecutionGraphCreator gave it.
                if (!string.IsNullOrEmpty(left.ConnectionString))
                {
                    leftGraph_.ConnectionString = left.ConnectionString;
                }

                // Wait blocks this task until every script has been delivered, so ToList drains a
                // complete queue.
                leftGraph_.ExecuteAsync(true, (SaveData e) =>
                {
                    db1scripts.Enqueue(e);
                }).Wait();
                scripts1 = ToList(db1scripts, leftGraph_.DependencyGraph);
                // This comparer must match the ObjectName.CompareTo ordering that
                // GenerateDocument's merge relies on; with any other order, matching objects would
                // not line up.
                scripts1.Sort((SaveData e, SaveData f) => { return e.Descriptor.ObjectName.CompareTo(f.Descriptor.ObjectName); });

                SqlConnectionStringBuilder sb1 = new SqlConnectionStringBuilder(left.ConnectionString);
                // For a string with Data Source "srv" and Initial Catalog "Sales", this gives
                // "srv:Sales".
                leftdbinfo = sb1.DataSource + ":" + sb1.InitialCatalog;
                // From here on, Cancel no longer reaches this graph.
                leftGraph_ = null;
                return;
            }, TaskCreationOptions.LongRunning);

            // Right side: the same steps as the left task, on its own graph, queue and result
            // list.
            compareTasks[1] = Task.Factory.StartNew(() =>
            {
                rightGraph_ = ExecutionGraphCreator.Create(right);
                rightGraph_.DependencyGraph.SaveToFile = false;
                rightGraph_.DependencyGraph.CreateForComparer = true;
                rightGraph_.OnError = errors.Enqueue;
                if (!string.IsNullOrEmpty(right.ConnectionString))
                {
                    rightGraph_.ConnectionString = right.ConnectionString;
                }
                rightGraph_.ExecuteAsync(true, (SaveData e) =>
                {
                    db2scripts.Enqueue(e);
                }).Wait();
                scripts2 = ToList(db2scripts, rightGraph_.DependencyGraph);
                scripts2.Sort((SaveData e, SaveData f) => { return e.Descriptor.ObjectName.CompareTo(f.Descriptor.ObjectName); });

                SqlConnectionStringBuilder sb2 = new SqlConnectionStringBuilder(right.ConnectionString);
                rightdbinfo = sb2.DataSource + ":" + sb2.InitialCatalog;
                rightGraph_ = null;
                return;
            }, TaskCreationOptions.LongRunning);

            // Task.WaitAll rethrows any exception from either task inside an AggregateException,
            // so the error queue is checked only after both ran without throwing.
            Task.WaitAll(compareTasks);
            string error;
            // Only the first queued error is reported, whichever side it came from.
            if (errors.TryPeek(out error))
            {
                throw new Exception(error);
            }

            // The left list is the source and the right list the destination of the comparison.
            string result = GenerateDocument(scripts1, scripts2, gen);

            filename = CreateResultFileName();
            WriteFile(filename, result);
        }

        /// <summary>
        /// Grouping the script belonging to a top type and ordering by LinkOrder
        /// </summary>
        private static List<SaveData> ToList(ConcurrentQueue<SaveData> scripts, DependencyGraph dGraph)
        {
            // First pass: each dequeued script with no top object is itself a top object and gets
            // its own group, registered by type name and lowercased name with order -1. Second
            // pass: every other script is appended to its top's group. The second pass waits until
            // all tops are registered, so queue order does not matter.
            List<SaveData> resList = new List<SaveData>();
            List<Tuple<SaveData, DependencyObject>> nonTopList = new List<Tuple<SaveData, DependencyObject>>();
            SaveData saveData;

            Dictionary<string, Dictionary<string, List<Tuple<int, SaveData>>>> topDic =
                new Dictionary<string, Dictionary<string, List<Tuple<int, SaveData>>>>();

            List<List<Tuple<int, SaveData>>> resSaveDataTupleList = new List<List<Tuple<int, SaveData>>>();

            while (scripts.TryDequeue(out saveData))
            {
                // Removes the "TypeName:" prefix and lowercases the rest: ObjectName
                // "USER_TABLE:dbo.Orders" with type USER_TABLE becomes "dbo.orders".
                string objectName = saveData.Descriptor.ObjectName.Replace(saveData.Descriptor.TypeName + ":", "").ToLower();
                DependencyObject topObj = dGraph.GetTopObjectByName(saveData.Descriptor.TypeName, objectName, saveData.Descriptor.Key);
                if (topObj == null)
                {
                    Dictionary<string, List<Tuple<int, SaveData>>> sod;
                    if (!topDic.TryGetValue(saveData.Descriptor.TypeName, out sod))
                    {
                        sod = new Dictionary<string, List<Tuple<int, SaveData>>>();
                        topDic.Add(saveData.Descriptor.TypeName, sod);
                    }

                    List<Tuple<int, SaveData>> li = new List<Tuple<int, SaveData>>();
                    li.Add(new Tuple<int, SaveData>(-1, saveData));

                    resSaveDataTupleList.Add(li);
                    // Dictionary.Add throws if two top scripts of one type share the same
                    // lowercased name.
                    sod.Add(objectName, li);
                }
                else
                    nonTopList.Add(new Tuple<SaveData, DependencyObject>(saveData, topObj));
            }


            // The lookups use depObj.TypeName and depObj.ObjectName unchanged, so they succeed
            // only when these equal the keys stored in the first pass; otherwise an exception
            // names the missing type or object.
            for (int i = 0; i < nonTopList.Count; i++)
            {
                SaveData sd = nonTopList[i].Item1;
                DependencyObject depObj = nonTopList[i].Item2;

                Dictionary<string, List<Tuple<int, SaveData>>> sod = new Dictionary<string, List<Tuple<int, SaveData>>>();
                if (!topDic.TryGetValue(depObj.TypeName, out sod))
                {
                    throw new Exception("Type " + depObj.TypeName + " is not exist in top collection.");
                }

                List<Tuple<int, SaveData>> li = new List<Tuple<int, SaveData>>();
                if (!sod.TryGetValue(depObj.ObjectName, out li))
                {
                    throw new Exception("Object " + depObj.ObjectName + " type " + depObj.TypeName + " is not exist in top collection.");
                }

                li.Add(new Tuple<int, SaveData>(depObj.LinkOrder.Value, sd));
            }

            // Each group is sorted by LinkOrder, then by object name, so the top entry at -1 comes
            // ahead of any dependent with a non-negative order. The dependents' scripts are then
            // appended to the top's own Scripts list, with a NewLine entry before each. For
            // example, a table (-1), an index (1) and a trigger (2) give the table scripts, then
            // the index scripts, then the trigger scripts.
            foreach (List<Tuple<int, SaveData>> li in resSaveDataTupleList)
            {
                li.Sort(
                    (Tuple<int, SaveData> a, Tuple<int, SaveData> b) => {
                        if (a.Item1 != b.Item1)
                            return a.Item1.CompareTo(b.Item1);
                        return a.Item2.Descriptor.ObjectName.CompareTo(b.Item2.Descriptor.ObjectName);
                    });
                // The top SaveData itself is modified and returned; the dependents' SaveData
                // objects are not returned.
                SaveData s = li[0].Item2;
                for (int i = 1; i < li.Count; i++)
                {
                    s.Scripts.Add(Environment.NewLine);
                    s.Scripts.AddRange(li[i].Item2.Scripts);
                }
                resList.Add(s);
            }
 
            return resList;
        }

        private static bool CheckTypeOnTop(string sType, TypeGroup typeGroup)
        {
            bool ret = false;
            // The indexer throws KeyNotFoundException when sType is not in the group; otherwise
            // the result equals ti.IsTop.
            TypeInfo ti = typeGroup.Types[sType];
            if (ti.IsTop)
                ret = true;
            return ret;
        }

        /// <summary>
        /// Merge-join over both lists, which must be sorted with the same string.CompareTo
        /// ordering. Each pass consumes one item from one side, or one from each when the names are
        /// equal, so there are at most Count1 + Count2 passes. For left [A, C] and right [B, C]: A
        /// is reported as Create, B as Drop and C is diffed. Pairing is by ObjectName only, and the
        /// type label comes from the left item when both exist.
        /// </summary>
        public static string GenerateDocument(List<SaveData> scripts1, List<SaveData> scripts2, ICompareDocGenerator gen)
        {
            int i1 = 0;
            int i2 = 0;
            DiffMatchPatch.diff_match_patch dmp = new DiffMatchPatch.diff_match_patch();

            while ((i1 != scripts1.Count) || (i2 != scripts2.Count))
            {
                SaveData s1 = null; //source script
                SaveData s2 = null; //dest script
                string name = null;
                string typeName = null;

                if (i1 == scripts1.Count)
                {
                    s2 = scripts2[i2];
                    name = scripts2[i2].Descriptor.ObjectName;
                    typeName = scripts2[i2].Descriptor.TypeName;
                    i2++;
                }
                else if (i2 == scripts2.Count)
                {
                    s1 = scripts1[i1];
                    name = scripts1[i1].Descriptor.ObjectName;
                    typeName = scripts1[i1].Descriptor.TypeName;
                    i1++;
                }
                else if (scripts1[i1].Descriptor.ObjectName == scripts2[i2].Descriptor.ObjectName)
                {
                    s1 = scripts1[i1];
                    s2 = scripts2[i2];
                    name = scripts1[i1].Descriptor.ObjectName;
                    typeName = scripts1[i1].Descriptor.TypeName;
                    i1++;
                    i2++;
                }
                else if (scripts1[i1].Descriptor.ObjectName.CompareTo(scripts2[i2].Descriptor.ObjectName) < 0)
                {
                    s1 = scripts1[i1];
                    name = scripts1[i1].Descriptor.ObjectName;
                    typeName = scripts1[i1].Descriptor.TypeName;
                    i1++;
                }
                else
                {
                    s2 = scripts2[i2];
                    name = scripts2[i2].Descriptor.ObjectName;
                    typeName = scripts2[i2].Descriptor.TypeName;
                    i2++;
                }

                if (s1 == null && s2 != null)
                {
                    // Object only on the right: every piece of every script entry becomes its own
                    // line holding one INSERT diff. The Environment.NewLine entries added by
                    // ToList split into ["", ""], which gives two empty lines.
                    ICompareDocScript cds = gen.AddScript(TypeName2HTMLTypeName(typeName), DiffType.Drop);
                    cds.SetName(name);

                    for (int z = 0; z < s2.Scripts.Count; z++)
                    {
                        string[] sp = s2.Scripts[z].Split(NewLineSep, StringSplitOptions.None);

                        for (int i = 0; i < sp.Length; i++)
                        {
                            ICompareDocLine cdl = cds.AddLine();
                            ICompareDocDiff cdd = cdl.AddDiff();
                            cdd.SetOperation("INSERT", sp[i]);
                        }
                    }
                }
                else if (s1 != null && s2 == null)
                {
                    // Object only on the left: the mirror case, reported as Create, with DELETE
                    // diffs.
                    ICompareDocScript cds = gen.AddScript(TypeName2HTMLTypeName(typeName), DiffType.Create);
                    cds.SetName(name);

                    for (int z = 0; z < s1.Scripts.Count; z++)
                    {
                        string[] sp = s1.Scripts[z].Split(NewLineSep, StringSplitOptions.None);

                        for (int i = 0; i < sp.Length; i++)
                        {
                            ICompareDocLine cdl = cds.AddLine();
                            ICompareDocDiff cdd = cdl.AddDiff();
                            cdd.SetOperation("DELETE", sp[i]);
                        }
                    }
                }
                else
                {
                    // Both sides are normalized to "\n", so CRLF versus LF differences do not
                    // appear as edits.
                    string leftScript = string.Join(Environment.NewLine, s1.Scripts).Replace("\r\n", "\n").Replace("\r", "\n");
                    string rightScript = string.Join(Environment.NewLine, s2.Scripts).Replace("\r\n", "\n").Replace("\r", "\n");

                    List<DiffMatchPatch.Diff> diffList = dmp.diff_main(leftScript, rightScript);

                    // If every non-EQUAL diff is whitespace, e.g. a single INSERT " ", no entry is
                    // added for this object at all.
                    bool onlyWhitespaceDiffs = true;

                    for (int i = 0; i < diffList.Count; i++)
                    {
                        DiffMatchPatch.Diff diff = diffList[i];
                        if (diff.operation != DiffMatchPatch.Operation.EQUAL && diff.text.Trim() != "")
                        {
                            onlyWhitespaceDiffs = false;
                            break;
                        }

                    }

                    if (!onlyWhitespaceDiffs)
                    {
                        ICompareDocScript cds = gen.AddScript(TypeName2HTMLTypeName(typeName), DiffType.Update);
                        cds.SetName(name);

                        // Rendering: each diff's text is split on line breaks, and every piece
                        // after the first starts a new line, as does any empty piece. EQUAL
                        // "ab\ncd" puts "ab" on the current line and "cd" on a new one, and a
                        // following INSERT "x" continues on the line holding "cd".
                        ICompareDocLine cdl = cds.AddLine();

                        for (int i = 0; i < diffList.Count; i++)
                        {
                            DiffMatchPatch.Diff diff = diffList[i];

                            string[] splitted = diff.text.Split(NewLineSep, StringSplitOptions.None);

                            for (int ii = 0; ii < splitted.Length; ii++)
                            {
                                if (string.IsNullOrEmpty(splitted[ii]) || ii > 0)
                                {
                                    cdl = cds.AddLine();
                                }

                                ICompareDocDiff cdd = cdl.AddDiff();
                                switch (diff.operation)
                                {
                                    case DiffMatchPatch.Operation.INSERT:
                                        cdd.SetOperation("INSERT", splitted[ii]);
                                        break;
                                    case DiffMatchPatch.Operation.DELETE:
                                        cdd.SetOperation("DELETE", splitted[ii]);
                                        break;
                                    case DiffMatchPatch.Operation.EQUAL:
                                        cdd.SetOperation("EQUAL", splitted[ii]);
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            // The returned text is what Compare writes to the report file.
            return gen.Generate();
        }

        /// <summary>
        /// Builds a "compare" element with one "script" child per object, keyed by its "object"
        /// attribute. It uses the same merge as GenerateDocument, but without type labels, without
        /// line-ending normalization and without filtering out whitespace-only differences. For an
        /// unmatched object, each script entry becomes one line, unsplit.
        /// </summary>
        public static XElement GenerateXML(List<SaveData> scripts1, List<SaveData> scripts2)
        {
            XElement root = new XElement("compare");
            int i1 = 0;
            int i2 = 0;
            DiffMatchPatch.diff_match_patch dmp = new DiffMatchPatch.diff_match_patch();

            while ((i1 != scripts1.Count) || (i2 != scripts2.Count))
            {
                string s1 = null; //source script
                string s2 = null; //dest script
                string name = null;
                XElement res = new XElement("script");

                // The range checks come before any indexing. When only the right list has items
                // left, the first two conditions are false and the else branch takes the right
                // item.
                if (i1 != scripts1.Count && i2 != scripts2.Count && scripts1[i1].Descriptor.ObjectName == scripts2[i2].Descriptor.ObjectName)
                {
                    s1 = string.Join(Environment.NewLine, scripts1[i1].Scripts);
                    s2 = string.Join(Environment.NewLine, scripts2[i2].Scripts);
                    name = scripts1[i1].Descriptor.ObjectName;
                    i1++;
                    i2++;
                }
                else if (i2 == scripts2.Count || (i1 != scripts1.Count && scripts1[i1].Descriptor.ObjectName.CompareTo(scripts2[i2].Descriptor.ObjectName) < 0))
                {
                    s1 = string.Join(Environment.NewLine, scripts1[i1].Scripts);
                    name = scripts1[i1].Descriptor.ObjectName;
                    i1++;
                }
                else
                {
                    s2 = string.Join(Environment.NewLine, scripts2[i2].Scripts);
                    name = scripts2[i2].Descriptor.ObjectName;
                    i2++;
                }
                res.SetAttributeValue("object", name);

                if (s1 == null && s2 != null)
                {
                    // i2 was already incremented, so i2 - 1 is the item just consumed; the same
                    // holds for i1 - 1 below.
                    for (int z = 0; z < scripts2[i2 - 1].Scripts.Count; z++)
                    {
                        XElement l = new XElement("line");
                        XElement diff = new XElement("diff");
                        diff.SetAttributeValue("op", "INSERT");
                        diff.Value = scripts2[i2 - 1].Scripts[z];
                        l.Add(diff);
                        res.Add(l);
                    }
                }
                else if (s1 != null && s2 == null)
                {
                    for (int z = 0; z < scripts1[i1 - 1].Scripts.Count; z++)
                    {
                        XElement l = new XElement("line");
                        XElement diff = new XElement("diff");
                        diff.SetAttributeValue("op", "DELETE");
                        diff.Value = scripts1[i1 - 1].Scripts[z];
                        l.Add(diff);
                        res.Add(l);
                    }
                }
                else
                {
                    List<DiffMatchPatch.Diff> d = dmp.diff_main(s1, s2);
                    XElement l = new XElement("line");

                    for (int i = 0; i < d.Count; i++)
                    {
                        DiffMatchPatch.Diff diff = d[i];
                        string[] sp = diff.text.Split(NewLineSep, StringSplitOptions.None);

                        for (int ii = 0; ii < sp.Length; ii++)
                        {
                            // An empty piece, or any piece after the first, closes the current
                            // line element and opens a new one; an empty piece adds no diff.
                            // "ab\n" puts "ab" on the current line and leaves a fresh, empty line
                            // open.
                            if (string.IsNullOrEmpty(sp[ii]) || ii > 0)
                            {
                                res.Add(l);
                                l = new XElement("line");

                                if (string.IsNullOrEmpty(sp[ii]))
                                    continue;
                            }

                            XElement le = new XElement("diff");
                            le.Value = sp[ii];
                            switch (diff.operation)
                            {
                                case DiffMatchPatch.Operation.INSERT:
                                    le.SetAttributeValue("op", "INSERT");
                                    break;
                                case DiffMatchPatch.Operation.DELETE:
                                    le.SetAttributeValue("op", "DELETE");
                                    break;
                                case DiffMatchPatch.Operation.EQUAL:
                                    le.SetAttributeValue("op", "EQUAL");
                                    break;
                            }

                            l.Add(le);
                        }
                    }
                    // The last line element is added even when it holds no diff.
                    res.Add(l);
                }

                root.Add(res);
            }

            return root;
        }

        /// <summary>
        /// An existing file at this path, such as a report of the same second, is overwritten.
        /// Encoding.UTF8 writes a byte order mark at the start of the file.
        /// </summary>
        private static void WriteFile(string name, string content)
        {
            using (StreamWriter pw = new StreamWriter(name, false, Encoding.UTF8))
            {
                pw.Write(content);
            }
        }

        /// <summary>
        /// Creates CommonDocuments\Spindle\SpindleCompare\spindle_db_compare_ followed by a
        /// yyyy-MM-dd-HH-mm-ss stamp, with css and js subfolders. It writes the embedded
        /// jquery.min.js and bootstrap.min.css there and returns the path for db_compare.html
        /// without creating that file. Directory.CreateDirectory does nothing when a folder already
        /// exists.
        /// </summary>
        private static string CreateResultFileName()
        {
            string dir0 = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Spindle");
            string dir = System.IO.Path.Combine(dir0, "SpindleCompare");
            string basedir = System.IO.Path.Combine(dir, "spindle_db_compare_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"));
            DirectoryInfo di = System.IO.Directory.CreateDirectory(basedir);
            string cssdir = System.IO.Path.Combine(di.FullName, "css");
            string jsdir = System.IO.Path.Combine(di.FullName, "js");
            System.IO.Directory.CreateDirectory(cssdir);
            System.IO.Directory.CreateDirectory(jsdir);

            string jquery = System.IO.Path.Combine(jsdir, "jquery.min.js");
            string bootstrap = System.IO.Path.Combine(cssdir, "bootstrap.min.css");
            WriteFile(jquery, DBCompareEngine.Properties.Resources.jquery_min);
            WriteFile(bootstrap, DBCompareEngine.Properties.Resources.bootstrap_min);

            string res = System.IO.Path.Combine(di.FullName, "db_compare.html");

            return res;
        }
    }
}

/*
 * Fills a static command list the first time the class is used, registering one command that
 * scripts the database object named by the editor's current word. The handler asks SingleScripter
 * for matching candidates. A single match is scripted directly; when several match, a ScriptList
 * dialog lets the user pick one. The script goes into a new document, and a lazily created shared
 * logger records each search with its hit count and elapsed time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SpindleSSMSAddInCore
{
    public class SpindleCommandsFactory
    {
        /// <summary>
        /// Created on the first handler run rather than in the static constructor, because its
        /// folder depends on AppName, which only the wrapper supplies.
        /// </summary>
        private static ScriptEngine.Log.AsyncLoger _loger;

        public static List<SpindleCommand> Commands { get; private set; }

        /// <summary>
        /// Runs once before any member is used, so Commands is already filled when a host first
        /// reads it.
        /// </summary>
        static SpindleCommandsFactory()
        {
            Commands = new List<SpindleCommand>();

            var command = new SpindleCommand("SQL Files Editor Context",
                                            "SPINDLESINGLESCRIPTER",
                                            "SPINDLE - Script Object",
                                            "Create a new windows with script",
                                            SingleScripterAction);
            Commands.Add(command);
        }

        private static void SingleScripterAction(IAddInWrapper addin)
        {
            // Log folder is CommonApplicationData\Spindle\<AppName>; for example, AppName X gives
            // ...\Spindle\X.
            if (_loger == null) _loger = new ScriptEngine.Log.AsyncLoger(System.IO.Path.Combine(
                                                System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Spindle"),
                                                addin.AppName), addin.AppName);

            string text = "";
            IDocumentWrapper currentDoc = addin.CurrentDocument();
            string objectName = currentDoc.CurrentWord;
            // An empty current word means nothing is searched, shown or logged.
            if (!string.IsNullOrEmpty(objectName))
            {
                var start = DateTime.Now;
                string connectionString = addin.ConnectionString;
                ScriptEngine.ExecutionGraph.SingleScripter scripter = new ScriptEngine.ExecutionGraph.SingleScripter(connectionString);

                List<Tuple<string, ScriptEngine.ExecutionGraph.TypeInfo>> listObjects = scripter.FindCandidates(objectName, true);

                // Stays zero unless a script is produced, so searches that yield no script log
                // 0ms.
                TimeSpan ts = new TimeSpan();

                if (listObjects.Count > 0)
                {
                    if (listObjects.Count == 1)
                    {
                        text = scripter.GetScript(listObjects[0]);
                    }
                    else
                    {
                        // Each entry is the name plus the lower-cased SqlType in brackets, so
                        // Orders with SqlType VIEW shows as Orders [view]. The same label is
                        // rebuilt below to map the choice back to its tuple.
                        ScriptList sl = new ScriptList();
                        foreach (var item in listObjects)
                            sl.AddText(item.Item1 + " [" + item.Item2.SqlType.ToLower() + "]");

                        // Opens the dialog at the mouse pointer's screen position.
                        sl.SetDesktopLocation(Cursor.Position.X, Cursor.Position.Y);
                        sl.ShowDialog();
                        // SelectedName is kept when the form is disposed.
                        sl.Dispose();

                        // An empty SelectedName leaves text empty, which leads to the info message
                        // below.
                        if (!string.IsNullOrEmpty(sl.SelectedName))
                        {
                            // First takes the earliest tuple with a matching label, so candidates
                            // with identical name and type resolve to the first.
                            var selectedInfo = listObjects.First(e => e.Item1 + " [" + e.Item2.SqlType.ToLower() + "]" == sl.SelectedName);
                            text = scripter.GetScript(selectedInfo);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(text))
                {
                    IDocumentWrapper outputDoc = addin.CreateDocument();
                    // Taken after the output document is created, so the time covers the search,
                    // any dialog wait and document creation.
                    var end = DateTime.Now;
                    ts = end - start;
                    outputDoc.Text = text;
                }
                else addin.ShowInfo("Sorry, but we can't find anything");

                // Logged at warning level for every non-empty search, whether or not a script was
                // produced.
                _loger.LogWarning("SingleScripter search text: " + objectName + " (found " + listObjects.Count + " objects for " + ts.TotalMilliseconds + "ms)");
            }
        }
    }
}

/*
 * Builds an HTML report of the differences between two databases by filling placeholders in a
 * template resource. Callers register each differing object with
 * HTMLCompareDocGenerator.AddScript, set its name, then add lines and per-line diffs through the
 * returned objects. Generate walks the scripts grouped as Update, then Create, then Drop. Each
 * script turns its lines into one JavaScript statement that fills a BD.list entry. DocumentCreater
 * then puts the source and target titles and the collected JavaScript into the template. Every
 * script, line and diff must be filled in before Generate runs, and a script's JS is only
 * available once its own Generate has run.
 */
using DBCompareEngine.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DBCompareEngine
{
    /// <summary>
    /// Holds a copy of the Compare resource and fills its placeholders by plain string replacement.
    /// Each Add call replaces every occurrence of its marker, and a marker that is absent leaves
    /// the template unchanged. Create returns whatever has been substituted so far, so all Add
    /// calls must come first.
    /// </summary>
    public class DocumentCreater
    {
        private String _template;

        public DocumentCreater()
        {
            _template = Resources.Compare;
        }

        public void AddObjectList(String list)
        {
            _template = _template.Replace("{_OBJECTLIST_}", list);
        }

        public void AddDataList(String data)
        {
            _template = _template.Replace("{_OBJECTDATA_}", data);
        }

        public void AddJS(String data)
        {
            _template = _template.Replace("//JSDATA", data);
        }

        /// <summary>
        /// The bare tokens _sourceTitle and _targetTitle are replaced wherever they occur, even
        /// inside longer words, and the titles are inserted as given, without HTML escaping.
        /// </summary>
        public void AddTitle(String sourceTitle, String targetTitle)
        {
            _template = _template.Replace("_sourceTitle", sourceTitle);
            _template = _template.Replace("_targetTitle", targetTitle);
        }

        public String Create()
        {
            return _template;
        }
    }

    /// <summary>
    /// Carries one piece of a line diff. HTMLCompareDocLine compares Operation against EQUAL,
    /// DELETE and INSERT, and writes its first character into the JavaScript data.
    /// </summary>
    public class HTMLCompareDocDiff : ICompareDocDiff
    {
        public string Operation
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        public void SetOperation(string operation, string value)
        {
            this.Operation = operation;
            this.Value = value;
        }
    }

    public class HTMLCompareDocGenerator : ICompareDocGenerator
    {
        private String _title;
        private string _compareInfo;
        private List<HTMLCompareDocScript> _scripts = new List<HTMLCompareDocScript>();
        /// <summary>
        /// There are three stores, one per diff kind, each mapping an object type to the scripts
        /// added for it. GetStore picks among them, and Generate reads them in Update, Create, Drop
        /// order.
        /// </summary>
        private Dictionary<String, List<HTMLCompareDocScript>> _storeScriptsUpdate = new Dictionary<String, List<HTMLCompareDocScript>>();
        private Dictionary<String, List<HTMLCompareDocScript>> _storeScriptsCreate = new Dictionary<String, List<HTMLCompareDocScript>>();
        private Dictionary<String, List<HTMLCompareDocScript>> _storeScriptsDrop = new Dictionary<String, List<HTMLCompareDocScript>>();
        /// <summary>
        /// _summaryCount holds one total per diff kind, preset to zero in the constructor;
        /// _detailedSummaryCount holds the same three counters for each object type.
        /// </summary>
        private Dictionary<String, int> _summaryCount = new Dictionary<String, int>();
        private Dictionary<String, Dictionary<String, int>> _detailedSummaryCount = new Dictionary<String, Dictionary<String, int>>();
        private String _sourceTitle;
        private String _targetTitle;
        /// <summary>
        /// Sums the DocSize of scripts at the moment they are added and is used only as the
        /// starting capacity of the JavaScript buffer in Generate.
        /// </summary>
        private int _maxSize;

        public HTMLCompareDocGenerator(String Source, String Target)
        {

            _title = "Comapare 2 DB. Date: " + DateTime.Now.ToString() ;
            _compareInfo = NewLine(Big("Source: " + Source), Big("Target: " + Target));
            _sourceTitle = Source;
            _targetTitle = Target;
            // The keys are the enum names, so AddScript can index the counters with
            // diffType.ToString() without checking that the key exists.
            _summaryCount.Add(DiffType.Update.ToString(), 0);
            _summaryCount.Add(DiffType.Create.ToString(), 0);
            _summaryCount.Add(DiffType.Drop.ToString(), 0);

        }

        /// <summary>
        ///Добавляет обькт в статистику по сриптам сравнения
        /// </summary>
        /// <param name="scriptType">Группа обькта, например таблица</param>
        /// <param name="diffType">Тип обекта на клиенте если во второй базе нет обекта то работаем с базой 1, updated - обект изменен, создадим скрипт на апдейт</param>

        public ICompareDocScript AddScript(String scriptType, DiffType diffType)
        {
            HTMLCompareDocScript newScript = new HTMLCompareDocScript(diffType, scriptType);

            List<HTMLCompareDocScript> list;

            // Any DiffType other than Update, Create or Drop gets a null store here, and the
            // TryGetValue call below then throws NullReferenceException.
            Dictionary<String, List<HTMLCompareDocScript>> store = GetStore(diffType);

            // The first script of an object type for this diff kind creates its list, and later
            // ones append to it; two created tables, for example, share one list under their type
            // key.
            if (!store.TryGetValue(scriptType, out list))
            {
                list = new List<HTMLCompareDocScript>();
                store.Add(scriptType, list);
            }

            _summaryCount[diffType.ToString()]++;

            IncStat(scriptType, diffType.ToString());
            _maxSize += newScript.DocSize;
            list.Add(newScript);
            // The script is returned so the caller can name it and add lines; Generate sees those
            // additions because the stored list holds this same object.
            return newScript;
        }

        //Выбирает нужный объект хранилища
        private Dictionary<String, List<HTMLCompareDocScript>> GetStore(DiffType diffType)
        {
            Dictionary<String, List<HTMLCompareDocScript>> ret = null;

            switch (diffType)
            {
                case DiffType.Update:
                    ret =  _storeScriptsUpdate;
                    break;
                case DiffType.Create:
                    ret = _storeScriptsCreate;
                    break;
                case DiffType.Drop:
                    ret = _storeScriptsDrop;
                    break;

            }

            return ret;
        }

        public String Generate()
        {
            DocumentCreater dc = new DocumentCreater();

            dc.AddTitle(_sourceTitle, _targetTitle);

            // objectIndex numbers every script across all three stores rather than restarting per
            // store: with two updates and one create, the ids passed are 0, 1 and 2.
            int objectIndex = 0;
            String objectList = "";
            StringBuilder js = new StringBuilder(_maxSize);          

            GenerateForStore(_storeScriptsUpdate, ref objectIndex, ref objectList,js);
            GenerateForStore(_storeScriptsCreate, ref objectIndex, ref objectList, js);
            GenerateForStore(_storeScriptsDrop, ref objectIndex, ref objectList, js);

            // Only the collected JavaScript and the titles reach the template, the JavaScript
            // going in at the //JSDATA marker.
            dc.AddJS(js.ToString());

            return dc.Create();
        }

        private void GenerateForStore(Dictionary<String, List<HTMLCompareDocScript>> store,ref int objectIndex, ref String objectList,StringBuilder js)
        {
            foreach (var dict in store)
            {

                for (int i = 0; i < dict.Value.Count; i++)
                {
                    // Generate must run before JS is read, because it is the call that builds the
                    // script's BD.list entry and stores it in JS.
                    objectList += dict.Value[i].Generate(objectIndex);
                    js.Append(dict.Value[i].JS);
                    objectIndex++;
                }
            }
        }

        /// <summary>
        /// Creates the per-type counters on first use, all three preset to zero, then increments
        /// the one for diffType; a diffType string other than the three enum names throws
        /// KeyNotFoundException.
        /// </summary>
        private void IncStat(String type, String diffType)
        {
            Dictionary<String, int> detailed;

            if (!_detailedSummaryCount.TryGetValue(type, out detailed))
            {
                detailed = new Dictionary<string, int>();
                detailed.Add(DiffType.Update.ToString(), 0);
                detailed.Add(DiffType.Create.ToString(), 0);
                detailed.Add(DiffType.Drop.ToString(), 0);
                _detailedSummaryCount.Add(type, detailed);
            }

            detailed[diffType]++;

        }

        /// <summary>
        /// Builds Bootstrap grid rows: a title row, a header row with an empty first cell and
        /// Update, Create, Drop columns, then one row per object type. The counts appear in the
        /// inner dictionary's enumeration order, and the header assumes this matches the Update,
        /// Create, Drop order in which IncStat inserts them.
        /// </summary>
        private String GetDetailedStat()
        {
            String s;

            String header = CreateCellMd2("Detailed");
            String headerObjectType = CreateCellMd2("") + CreateCellMd1("Update") +
                                     CreateCellMd1("Create") + CreateCellMd1("Drop");

            s = CreateRow(header) + CreateRow(headerObjectType);

            foreach (var currentDictionary in _detailedSummaryCount)
            {
                String objectType = CreateCellMd2(currentDictionary.Key);

                foreach (var v in currentDictionary.Value)
                {
                    objectType += CreateCellMd1(v.Value.ToString());
                }

                s += CreateRow(objectType);

            }
            return s;
        }

        /// <summary>
        /// Produces a title row plus one label-and-count row per diff kind, read from the totals
        /// kept by AddScript.
        /// </summary>
        private String GetSummary()
        {
            String s;
            String sumHeader = CreateCellMd1("Summary");
            String sumUpdate = CreateCellMd1("Update: ") + CreateCellMd1(_summaryCount[DiffType.Update.ToString()].ToString());
            String sumCreate = CreateCellMd1("Create: ") + CreateCellMd1(_summaryCount[DiffType.Create.ToString()].ToString());
            String sumDrop = CreateCellMd1("Drop: ") + CreateCellMd1(_summaryCount[DiffType.Drop.ToString()].ToString());
            

            s = CreateRow(sumHeader) + CreateRow(sumUpdate) +
                CreateRow(sumCreate) + CreateRow(sumDrop);

            return s;
        
        }

        /// <summary>
        /// Places two col-md-6 cells side by side in one row, each taking half of the twelve-column
        /// Bootstrap grid.
        /// </summary>
        private String NewLine(String Left, String Right)
        {

            String s = CreateCellMd6(Left) + Environment.NewLine + CreateCellMd6(Right);
            s = CreateRow(s);
            return s;
        }

        private String CreateListHeader()
        {
            String s = CreateCellMd2("Type") + CreateCellMd8(CreateCellMd2Center("Object name"))
                 + CreateCellMd2Center("Diff type");
            s = CreateRow(s);
            return s;
        }

        private String CreateListHeader2()
        {
         String s = "<tr><td>Type</td><td>Object name</td><td>Diff type</td></tr>";
            s = CreateRow(s);
            return s;
        }

        private String GetSplit()
        {
            return @"<HR>";
        }

        /// <summary>
        /// Each CreateCellMd helper wraps body in a div with the matching Bootstrap col-md class,
        /// putting the body on its own line and inserting it without escaping.
        /// </summary>
        private String CreateCellMd1(String body)
        {
            return @"<div class=""col-md-1"">" + Environment.NewLine
            + body +  Environment.NewLine+"</div>";
        }
        
        private String CreateCellMd2(String body)
        {
            return @"<div class=""col-md-2"">" + Environment.NewLine
            + body + Environment.NewLine + "</div>";
        }
        private String CreateCellMd3(String body)
        {
            return @"<div class=""col-md-3"">" + Environment.NewLine
            + body + Environment.NewLine + "</div>";
        }
        private String CreateCellMd2Center(String body)
        {
            return @"<div class=""col-md-2 align_center"">" + Environment.NewLine
           + body + Environment.NewLine + "</div>";
        }
        private String CreateCellMd4(String body)
        {
            return @"<div class=""col-md-4"">" + Environment.NewLine
            + body + Environment.NewLine + "</div>";
        }
        private String CreateCellMd5(String body)
        {
            return @"<div class=""col-md-5"">" + Environment.NewLine
            + body + Environment.NewLine + "</div>";
        }
        private String CreateCellMd6(String body)
        {
            return @"<div class=""col-md-6"">" + Environment.NewLine
            + body + Environment.NewLine + "</div>";
        }
        private String CreateCellMd7(String body)
        {
            return @"<div class=""col-md-7"">" + Environment.NewLine
            + body + Environment.NewLine + "</div>";
        }
        private String CreateCellMd8(String body)
        {
            return @"<div class=""col-md-8"">" + Environment.NewLine
            + body + Environment.NewLine + "</div>";
        }

        private String CreateRow(String body)
        {
          return  @"<div class=""row"">" + Environment.NewLine
            + body + Environment.NewLine + "</div>";
        }
        private String Big(String body)
        {
            return  @"<h2>" + Environment.NewLine
            + body + Environment.NewLine + "</h2>";
        }
    }


    /// <summary>
    /// Holds the ordered diffs of one text line and renders them two ways: as a JSON-style array
    /// for the page script, and as a two-column HTML row.
    /// </summary>
    public class HTMLCompareDocLine : ICompareDocLine
    {

        private List<HTMLCompareDocDiff> _diffs = new List<HTMLCompareDocDiff>();

        /// <summary>
        /// These static fragments open a row and a half-width column, and close them again;
        /// Generate uses header2 and footer2 twice to make the two columns of one row.
        /// </summary>
        private static string header1 = @"<div class=""row"">" + Environment.NewLine;
        private static string header2 = "\t<div class=\"col-md-6\">" + Environment.NewLine + "\t\t";

        private static string footer2 = Environment.NewLine + "\t</div>" + Environment.NewLine;
        private static string footer1 = "</div>" + Environment.NewLine;


        /// <summary>
        /// The diff is returned after it is stored, so the Operation and Value the caller sets
        /// later are what both generators read; diffs keep the order in which they were added.
        /// </summary>
        public ICompareDocDiff AddDiff()
        {
            HTMLCompareDocDiff nline = new HTMLCompareDocDiff();
            _diffs.Add(nline);
            return nline;
        }

        /// <summary>
        ///Генерация js и помещение в переданный студбилдер
        /// </summary>
        /// <param name="sb">Sombilder </param>
        public void GenerateJs(StringBuilder sb)
        {
            // Appends an array of objects with Op and Val fields, one per diff in order. Three
            // diffs, for example, give [{...},{...},{...}] with no trailing comma.
            if (_diffs.Count > 0)
            {
                sb.Append("[");

                for (int i = 0; i < _diffs.Count; i++)
                {

                    // Escaping turns <, >, &, double quotes and apostrophes into XML entities, so
                    // a value cannot end the quoted string it is written into; a"b becomes
                    // a&quot;b.
                    String tmp = System.Security.SecurityElement.Escape(_diffs[i].Value);

                    // A value that is empty or only whitespace after escaping becomes <br>, so a
                    // blank piece still shows as a line break in the page.
                    if (string.IsNullOrWhiteSpace(tmp))
                    {
                        tmp = "<br>";
                    }
                    else
                    {
                        // Backslashes are doubled so that the script reads them literally: a value
                        // C:\temp is written as C:\\temp.
                        tmp = tmp.Replace(@"\", @"\\");
                    }

                    sb.Append("{\"Op\":\"");
                    // Only the first character of Operation is written, so EQUAL, DELETE and
                    // INSERT become E, D and I; an empty or null Operation throws here.
                    sb.Append(_diffs[i].Operation[0]);
                    sb.Append("\",\"Val\":\"");
                    sb.Append(tmp);

                    sb.Append("\"}");

                    if (i != _diffs.Count - 1)
                    {
                        sb.Append(",");
                    }
                }

                sb.Append("]");
            }
            else
            {
                // A line without text is an empty array, not a hole in the list of lines.
                sb.Append("[]");
            }

        }



        /// <summary>
        /// Renders the line as one row with two half-width columns. The left column shows EQUAL
        /// text plus DELETE text in red on grey, and the right shows EQUAL text plus INSERT text in
        /// blue. Values are inserted as stored, and diffs with any other Operation appear on
        /// neither side.
        /// </summary>
        public string Generate()
        {


            string s = CreateText(header1, header2);

            for (int x = 0; x < this._diffs.Count; x++)
            {
                if (this._diffs[x].Operation == "EQUAL")
                {
                    s = s + this._diffs[x].Value;
                }
                else if (this._diffs[x].Operation == "DELETE")
                {
                    s = s + "<span style=\"color:red;background-color:grey\">" + this._diffs[x].Value + "</span>";
                }
            }

            // Closes the left column and opens the right one, using the same fragments as at the
            // start.
            s += this.CreateFooter();
            s += this.CreateHeader();
            for (int i = 0; i < this._diffs.Count; i++)
            {
                if (this._diffs[i].Operation == "EQUAL")
                {
                    s = s + this._diffs[i].Value;
                }
                else if (this._diffs[i].Operation == "INSERT")
                {
                    s = s + "<span style=\"color:blue\">" + this._diffs[i].Value + "</span>";
                }
            }

            s += this.CreateFooter();

            // Closes the row div opened by header1.
            s += footer1;
            return s;
        }

        private string CreateText(String header1, String header2)
        {
            return header1 + header2;
        }

        private string CreateFooter()
        {
            return footer2;
        }
        private string CreateHeader()
        {
            return header2;
        }

        public int LineSize
        {
            get;
            private set;
        }
    }


    /// <summary>
    /// One differing database object: its type, diff kind, parsed name and text lines. Its Generate
    /// returns a table row and stores the object's JavaScript entry in JS.
    /// </summary>
    class HTMLCompareDocScript : ICompareDocScript
    {
        private string _name;
       
        private string _type;
        private DiffType _diffType;
        private string _js;

        public string JS { get { return _js; } }

        private List<HTMLCompareDocLine> _lines = new List<HTMLCompareDocLine>();

        private string header1 = @"<div class=""row"">" + Environment.NewLine + "\t<div class=\"col-md-6\">" + Environment.NewLine + "\t\t<p><span style=\"font-weight:bold\">";
        private string header12 = "</span></p>" + Environment.NewLine + "\t</div>" + Environment.NewLine + "</div>" + Environment.NewLine;

        public HTMLCompareDocScript(DiffType diffType, String oType)
        {
            this._diffType = diffType;
            this._type = oType;
        }
        public ICompareDocLine AddLine()
        {
            HTMLCompareDocLine line = new HTMLCompareDocLine();
            _lines.Add(line);
            // Each line adds a fixed 256 to DocSize as an estimate of its output size.
            DocSize += 256;
            return line;
        }


        public string Generate(int id)
        {
            string s = string.Empty;

            // The returned text is a table row holding the object type, the name and the diff kind
            // name, while the line data goes only into the JavaScript.
            s = CreateHeader2(_type, _name, _diffType.ToString());





            StringBuilder sb = new StringBuilder();


            int i;

            for (i = 0; i < _lines.Count; i++)
            {

                // Each line writes its own array, and the commas added here separate them, so
                // three lines give [..],[..],[..].
                _lines[i].GenerateJs(sb);



                if (i != _lines.Count - 1)
                {
                    sb.Append(",");
                }
            }

            String buf = sb.ToString();

            _js += CreateJS(id, _name, buf, (int)_diffType, _type);







            return s;
        }


        /// <summary>
        /// Produces one statement, BD.list["name"]=["type",kind,[lines]];, where kind is the enum's
        /// integer value and lines are the comma-joined arrays. Because the key is the name, two
        /// scripts with the same name assign the same entry and the later statement wins.
        /// </summary>
        private string CreateJS(int id, string name, string data, int diffType, string oType)
        {
            // The name goes through the same escaping as EscapeText but without its null check, so
            // SetName must be called before Generate.
            name = System.Security.SecurityElement.Escape(name).Replace(@"\", @"\\");
            oType = EscapeText(oType);

            string s = @"BD.list[""" + name + @"""]=[""" + oType +
                @"""," + diffType + ",[" + data + "]];" + Environment.NewLine;

            return s;
        }

        /// <summary>
        /// Returns null for a null input, which the concatenation in CreateJS writes as an empty
        /// type string.
        /// </summary>
        private static string EscapeText(string text)
        {
            if (text == null)
            {
                return null;
            }

            return System.Security.SecurityElement.Escape(text).Replace(@"\", @"\\");
        }

        private string CreateHeader(string objectType, string objectName1, string diffType)
        {
            return @"<div class=""row"">" + Environment.NewLine + "\t<div class=\"col-md-2\">" + Environment.NewLine
                + objectType + Environment.NewLine + "</div>" + Environment.NewLine +
                "\t<div class=\"col-md-4\">" + Environment.NewLine + "\t\t<p><span style=\"font-weight:bold\">" + objectName1 + "</span></p>" + Environment.NewLine + "\t</div>" + Environment.NewLine + "\t<div class=\"col-md-1\">" + Environment.NewLine
                 + diffType + Environment.NewLine + "</div>" + Environment.NewLine + "</div>" + Environment.NewLine;
        }

        /// <summary>
        /// Builds the table row that Generate returns, inserting type, name and diff kind without
        /// escaping.
        /// </summary>
        private string CreateHeader2(string objectType, string objectName1, string diffType)
        {
            return "<tr>" + Environment.NewLine + "\t<td>" + objectType + "</td>" + Environment.NewLine
                  + "<td>" + objectName1 + "</td>" + Environment.NewLine + "\t<td>" + diffType + "</td>" + Environment.NewLine + "</tr>" + Environment.NewLine;
        }

        public void SetName(string name)
        {
            ParseObjectName(name, out _name);
        }



        /// <summary>
        /// Keeps the text after the first colon: "Table:dbo.Users" gives "dbo.Users" and "a:b:c"
        /// gives "b:c". With no colon, IndexOf returns -1 and the whole input is kept.
        /// </summary>
        private void ParseObjectName(string inputName, out string Name)
        {
            int si = inputName.IndexOf(':');

            int si2 = si + 1;
            Name = inputName.Substring(si2, inputName.Length - si2);
        }

        public int DocSize
        {
            get;
            private set;
        }
    }



}

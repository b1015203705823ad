/*
 * Builds one-cell HTML table rows for the log body. Message text is concatenated as is, so any
 * markup in it is rendered, and the classes errorTag and warningTag are what the HtmlLogTemplate
 * footer script counts.
 */
namespace ScriptEngine
{
    class StyleLog
    {
        public static string Header(string Message)
        {
            return "<tr><td><h3>" + Message + "</h3></td></tr>";
        }

        public static string Text(string Message)
        {
            return "<tr><td>" + Message + "</td></tr>";
        }

        public static string Error(string Message)
        {
            return "<tr><td style='color:red' class='errorTag'><b>" + Message + "</b></td></tr>";
        }

        public static string Warning(string Message)
        {
            return "<tr><td style='color:orange' class='warningTag'><b>" + Message + "</b></td></tr>";
        }
    }
}

using System;
using System.Linq;
using System.Text;

namespace ScriptEngine
{
    /// <summary>
    /// HTML file format class
    /// </summary>
    public sealed class HTMLFormat : ILogFormat
    {
        /// <summary>
        /// Start message formatting: html header, 
        /// data and timestamp of log
        /// </summary>
        /// <param name="Msg">start message</param>    
        public string Start(string Msg)
        {
            // The page header opens the document, so Stop must be written last for its footer to
            // close it. Nothing else belongs before Start.
            StringBuilder res = new StringBuilder();

            // html body and default css
            res.AppendLine(HtmlLogTemplate.HtmlHeader("Log "+DateTime.Now));

            res.Append(StyleLog.Header(DateTime.Now + "\t" + Msg));
            return res.ToString();
        }
      
        /// <summary>
        /// Debug message formatting
        /// </summary>
        /// <param name="Msg">debug message</param>
        public string Debug(string Msg)
        {
            // Unlike Warning and Error, no timestamp is added here.
            return StyleLog.Text(Msg);
        }
        
        /// <summary>
        /// Warning message formatting
        /// </summary>
        /// <param name="Msg">warning message</param>
        public string Warning(string Msg)
        {    
            return StyleLog.Warning(DateTime.Now + "\t" + Msg);
        }

        /// <summary>
        /// Error message formatting
        /// </summary>
        /// <param name="Msg">error message</param>
        public string Error(string Msg)
        {
            return StyleLog.Error(DateTime.Now + "\t" + Msg);
        }
      
        /// <summary>
        /// Stop message formatting
        /// </summary>
        /// <param name="Msg">stop message</param>
        public string Stop(string Msg)
        {
            StringBuilder res = new StringBuilder();
            res.AppendLine(StyleLog.Header(DateTime.Now + "\t" + Msg));

            // html footer
            res.Append(HtmlLogTemplate.HtmlFooter());
            
            return res.ToString();
        }

        /// <summary>
        /// Return file extesion for this format
        /// </summary>
        /// <returns></returns>
        public string GetFilenameExtension()
        {
            // Returned without a leading dot.
            return "html";
        }

    }
}

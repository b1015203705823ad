using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Reflection;
using System.Data.Common;
using System.Xml.XPath;
using System.IO;
using ScriptEngine;
using ScriptEngine.Log;


namespace DeployEngine
{
    /// <summary>
    /// Static-only helper whose private constructor prevents instances.
    /// </summary>
    public sealed class SqlScriptHelper
    {

        #region Regexes

        public static Regex _NonWhiteRegex = new Regex(@"\S+", RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        /// <summary>
        /// Matches a whole line holding only GO in any letter case, with optional surrounding
        /// whitespace; Multiline makes ^ and $ apply per line.
        /// </summary>
        public static Regex _GoRegex = new Regex(@"^\s*(g|G)(o|O)\s*$", RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        public static Regex _ApRegex = new Regex(@"'{1}", RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        #endregion

        /// <summary>
        /// Executes the scriptCommands in order, skipping empty ones.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="scriptCommands"></param>
        /// <param name="fileName"></param>
        /// <returns>True if all commands succeeded, false otherwise.</returns>
        private static bool InternalExecuteScript(SqlCommand command, List<string> scriptCommands, AsyncLoger loger, string fileName, out string ErrorMessage)
        {
            // ErrorMessage ends as the message of the last failing command, or null if none
            // failed, while the log receives every failure.
            ErrorMessage = null;
            bool result = true;
            if (null == command || null == command.Connection)
            {
                throw new ArgumentNullException();
            }
            // The connection is closed in the finally block only when this method opened it, so a
            // caller's already open connection stays open.
            bool isManagedConnection = false;
            if (command.Connection.State == System.Data.ConnectionState.Closed)
            {
                command.Connection.Open();
                isManagedConnection = true;
            }
            try
            {
                for (int i = 0; i < scriptCommands.Count; ++i)
                {
                    string scriptCommand = scriptCommands[i];
                    if (IsEmpty(scriptCommand))
                        continue;


                    command.CommandText = scriptCommand;

                    // A failure is logged as "fileName:message", or as the bare message when there
                    // is no label, and makes the result false, but the remaining commands still
                    // run.
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        string msg = "";
                        ErrorMessage = ex.Message;

                        if (!string.IsNullOrEmpty(fileName))
                        {
                            msg = fileName + ":" + ex.Message;
                        }
                        else
                        {
                            msg = ex.Message;
                        }
                        loger.LogError(msg);

                        result = false;
                    }

                    
                }
            }
            finally
            {
                if (isManagedConnection)
                {
                    command.Connection.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Splits on GO lines with _GoRegex and drops those lines; unlike SplitCommandNew it does
        /// not take comments into account.
        /// </summary>
        public static string[] SplitCommand(string script)
        {
            string[] res = _GoRegex.Split(script);
            return res;
        }
        #region Общий метод для проверки на комментирование

        /// <summary>
        /// State 0 skips line breaks to find where a line starts. State 1 runs to the end of that
        /// line and its breaks, trims it, and tests whether it is exactly GO. Real_start and
        /// Real_end bound the current batch: ordinary lines push Real_end forward, while a GO line
        /// emits the batch and restarts both bounds at the GO line's end. Example: "A\r\nGO\r\nBC"
        /// yields batches "A" and "BC" and the join text "\r\nGO\r\n".
        /// </summary>
        public static List<string> SplitCommandNew(string str)
        {
            List<string> r = new List<string>();
            List<string> jointext = new List<string>();
            int length = str.Length;
            int State = 0;
            int Start = 0;
            int temp = 0;
            int Real_start = 0;
            int Real_end = 0;
           
            for (int i = 0; i < length; i++)
            {
                switch (State)
                {
                    case 0: //Ищем первый символ строки
                        if (((str[i] == '\n') || (str[i] == '\r'))) continue;
                        Start = i;
                        State = 1;
                        break;
                    case 1: //Ищем переход на новую строку
                        if (!((str[i] == '\n') || (str[i] == '\r')) && (i != (length - 1))) continue;
                        while (((str[i] == '\n') || (str[i] == '\r')) && (i < (length - 1))) i++;
                        if (i == (length - 1)) i++;
                        temp = i;
                        string x = getPureString(Start, temp, str);
                        i--;
                        if ((x.Length == 2) && ((x[0] == 'G') || (x[0] == 'g')) && ((x[1] == 'O') || (x[1] == 'o')))
                        {
                            string q = getPureString(Real_start, Real_end, str);
                            // Empty batches, such as those from consecutive GO lines, are dropped
                            // and get no join text, so jointext[k] stays the gap between batches k
                            // and k+1.
                            if (q.Length > 0)
                            {
                                r.Add(q);

                                // Walks back over the CR and LF characters just before the GO
                                // line. The join text is those breaks, the GO as written and a
                                // newline, so a later merge restores the GO line.
                                int left_pos = Start - 1;
                                while ((str[left_pos] == '\n') || (str[left_pos] == '\r')) left_pos--;
                                string xleftbound = str.Substring(left_pos + 1, Start - left_pos - 1); //Левая границая для go (пустоты)
                                jointext.Add(xleftbound + x + System.Environment.NewLine);
                            }
                            Real_start = i;
                            Real_end = i;
                        }
                        else
                        {
                            Real_end = temp;
                        }
                        State = 0;
                        break;
                }
            }


            // Lines after the last GO form the final batch. With no GO at all this is the whole
            // trimmed script, and an empty script gives an empty list.
            if (Real_start < Real_end)
            {
                string q = getPureString(Real_start, Real_end, str);
                r.Add(q);
            }
           
           
            r = CheckForComment(r, jointext);

            return r;
        }

        public static List<string> CheckForComment(List<string> text, List<string>jointags)
        {
            bool newcycle = true;
            while (newcycle)
            {
                newcycle = false;
                for (int i = 0; i < (text.Count - 1); i++)
                {
                    string a = text[i];

                    int d1 = a.LastIndexOf(@"/*");
                    int d2 = a.LastIndexOf(@"*/");


                    if (d1 > d2)
                    {
                         text[i] = text[i] + jointags[i] + text[i + 1];
                            // The two shift loops and the final removals drop entry i + 1 of text
                            // and entry i of jointags, the join text just used.
                            for (int p = (i + 1); p < (text.Count - 1); p++) text[p] = text[p + 1];
                            for (int p = i; p < (jointags.Count - 1); p++) jointags[p] = jointags[p + 1]; 

                            text.RemoveAt(text.Count - 1); 
                            jointags.RemoveAt(jointags.Count - 1);

                            newcycle = true;
                            break;
                     }
                }
            }
            return text;
        }
        /// <summary>
        /// Определяет, состоит ли строка только из пустых символов
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsEmpty(string str)
        {
            // Returns true when every character is a space, tab, CR or LF, and for an empty
            // string. In the loop, isempty becomes false on a whitespace character, so a character
            // left true is visible and makes the result false.
            bool res = true; //есть пустые строки
            //чекаем, вдруг все символы-пустые символы?
            for (int i = 0; i < str.Length; ++i)
            {
                bool isempty = true;
                for(int k = 0; k < spaces.Length; k++)
                    if (str[i] == spaces[k])
                    {
                        isempty = false;
                        break;
                    }

                if (isempty)
                {
                    res = false;
                    break;
                }
            }
            return res;
        }

        static char [] spaces =  new char[] {' ', '\t', '\n', '\r'};
        /// <summary>
        ///Удаление пустых символов в начале и конце строки
        /// </summary>
        /// <returns></returns>
        private static string getPureString(int from, int to, string original)
        {

            // The forward scan moves from to the first character that is not whitespace. The
            // backward scan sets to one past the last such character above from. A range of only
            // whitespace keeps both bounds and comes back unchanged.
            for (int i = from; i < to; i++)
            {
                bool isempty = false;
                for (int k = 0; k < spaces.Length; k++)
                {
                    if (original[i] == spaces[k])
                    {
                        isempty = true;
                        break;
                    }
                }


                if (!isempty)
                {
                    from = i;
                    break;
                }
            }

            for (int i = to - 1; i > from; i--)
            {
                bool isempty = false;
                for (int k = 0; k < spaces.Length; k++)
                {
                    if (original[i] == spaces[k])
                    {
                        isempty = true;
                        break;
                    }
                }

                if (!isempty)
                {
                    to = i + 1;
                    break;
                }
            }
            return original.Substring(from, to - from);
        }
        #endregion

       

        public static bool ExecuteScript(SqlTransaction transaction, List<string> scriptCommands, AsyncLoger loger, string sqlCommandLabel, out string errorMsg)
        {
            // The command uses the transaction's connection and the transaction itself, and keeps
            // SqlCommand's default timeout. A null transaction, or a null or empty command list,
            // throws before anything runs.
            CheckParameters(scriptCommands, transaction);
            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = transaction.Connection;
                command.Transaction = transaction;
                return InternalExecuteScript(command, scriptCommands, loger, sqlCommandLabel, out errorMsg);
            }
        }
        /// <summary>
        /// Executes the scriptCommands.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="scriptCommands"></param>
        /// <returns>True if all commands succeeded, false otherwise.</returns>
        public static bool ExecuteScript(SqlConnection connection, List<string> scriptCommands, AsyncLoger loger, string sqlCommandLabel, out string errorMsg)
        {
            // CommandTimeout is set to the connection's connect timeout in seconds, so each batch
            // gets that same limit.
            CheckParameters(scriptCommands, connection);
            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandTimeout = connection.ConnectionTimeout;
                return InternalExecuteScript(command, scriptCommands, loger, sqlCommandLabel, out errorMsg);
            }
        }

        /// <summary>
        /// Throws ArgumentException when no resource has that name. The text is read with
        /// StreamReader's default UTF-8 decoding, which honours a byte order mark.
        /// </summary>
        public static string GetScript(string resourceName)
        {
            if (resourceName == null)
            {
                throw new ArgumentNullException("resourceName");
            }
            Assembly a = Assembly.GetExecutingAssembly();
            {
                // The resource name is prefixed with the assembly name.
                Stream stream = a.GetManifestResourceStream(a.GetName().Name + "." + resourceName);
                if (stream == null)
                {
                    throw new ArgumentException("resource " + resourceName + " is not found", "resourceName");
                }
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        #region Вспомогательные функции
        private static void CheckParameters(List<string> scriptCommands, SqlTransaction transaction)
        {
            if (null == transaction)
            {
                throw new ArgumentNullException("transaction");
            }
            if (scriptCommands == null || scriptCommands.Count == 0)
            {
                throw new ArgumentNullException("there are no any scripts");
            }
        }

        private static void CheckParameters(List<string> scriptCommands, SqlConnection connection)
        {
            if (null == connection)
            {
                throw new ArgumentNullException("transaction");
            }
            if (scriptCommands == null || scriptCommands.Count == 0)
            {
                throw new ArgumentNullException("there are no any scripts");
            }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Construction
        /// </summary>
        private SqlScriptHelper()
        { }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ScriptEngine.Templates
{
    internal class FuncProcessorMachineName : IFuncProcessor
    {
        public string FunctionName { get { return "machine_name"; } }
        public IFuncProcessor Create(string parameters)
        {
            FuncProcessorMachineName result = new FuncProcessorMachineName();
            return result;
        }
        /// <summary>
        /// Ignores every argument and returns the name of the machine running the generator, not of
        /// the SQL Server.
        /// </summary>
        public string Generate(Dictionary<string, string> fields, Dictionary<string, Dictionary<string, List<string>>> collections, Dictionary<string, IGlobalData> globalData)
        {
            return Environment.MachineName;
        }
    }
    internal class FuncProcessorGetDate : IFuncProcessor
    {
        public string FunctionName { get { return "get_date"; } }
        string _param;
        /// <summary>
        /// A new instance is created per use, so each call site keeps its own format parameter.
        /// </summary>
        public IFuncProcessor Create(string parameters)
        {
            FuncProcessorGetDate result = new FuncProcessorGetDate();
            result.Parse(parameters);
            return result;
        }
        private void Parse(string parameters)
        {
            _param = parameters;
        }
        /// <summary>
        /// Formats the local time at the moment of generation with _param as a .NET format string.
        /// A null or empty param gives the general "G" format. An invalid format is rethrown with
        /// the offending parameter in the message, and the original exception is not attached as
        /// the inner exception.
        /// </summary>
        public string Generate(Dictionary<string, string> fields, Dictionary<string, Dictionary<string, List<string>>> collections, Dictionary<string, IGlobalData> globalData)
        {
            string result;
            try
            {
                result=DateTime.Now.ToString(_param);
            }
            catch (Exception ex)
            {
                throw new Exception("can't get date with param ["+_param+"]. "+ex.Message);
            }
            return result;
        }
    }
}

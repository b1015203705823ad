/*
 * Provides the get_full_path template function. Create makes a fresh processor and parses its
 * argument into an inner ScriptTemplate. Generate renders that inner template with the caller's
 * fields, collections and global data, then turns the text into an absolute path with
 * Path.GetFullPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScriptEngine.Templates
{
	//============================================================================================================================================
	//FuncProcessorGetFullPath
	//============================================================================================================================================
	class FuncProcessorGetFullPath: IFuncProcessor
	{
		public string FunctionName 
		{
			get 
			{
				return "get_full_path";
			}
		}

		//----------------------------------------------------------------------------------------------------------------
		//Create
		//----------------------------------------------------------------------------------------------------------------
		public IFuncProcessor Create(string parameters)
		{
			// Each call returns a new processor with its own inner template, and the instance
			// Create is called on is left unchanged.
			FuncProcessorGetFullPath retval = new FuncProcessorGetFullPath();
			retval.Parse(parameters);

			return retval;
		}
		//----------------------------------------------------------------------------------------------------------------
		//Parse
		//----------------------------------------------------------------------------------------------------------------
		private void Parse(string parameters)
		{
			_innertemplate = new ScriptTemplate(parameters);
		}
		//----------------------------------------------------------------------------------------------------------------
		//Generate
		//----------------------------------------------------------------------------------------------------------------
		public string Generate(Dictionary<string, string> fields, Dictionary<string, Dictionary<string, List<string>>> collections, Dictionary<string, IGlobalData> globalData)
		{
			try
			{
				// Relative results resolve against the process's current directory; for example,
				// ..\out from C:\work\bin becomes C:\work\out.
				return System.IO.Path.GetFullPath(_innertemplate.Generate(fields, collections, globalData));
			}
			catch (Exception ex)
			{
				// Errors from rendering or from GetFullPath are rethrown as a plain Exception that
				// names the unrendered template text, and only the original message is kept.
				throw new Exception("can't get full path from [" + _innertemplate.Template + "]. " + ex.Message);
			}
		}

		/// <summary>
		/// This is set only by Parse, which runs from Create.
		/// </summary>
		ScriptTemplate _innertemplate;
	}
}

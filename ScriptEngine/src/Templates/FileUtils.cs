/*
 * Reads SQL script text stored as password-protected entries in ScriptEngineUtils.dll, which sits
 * beside the executing assembly and is opened as a zip archive, and returns the result of
 * Crypto.Decrypt on that text. The two-argument LoadFile splices a filter condition into the
 * loaded script. ValidateFilename reshapes a name so it can be used as a file name.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using Ionic.Zip;

namespace ScriptEngine.Templates
{
    public class FileUtils
    {
        public static string LoadFile(string scriptPath)
        {
            string ScriptString = null;
            // load script
            string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The entry at scriptPath is extracted into memory and read as text, and scriptPath is
            // passed again as the second argument of Crypto.Decrypt. The same path string
            // therefore has to serve both as the archive entry name and as that argument.
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipFile zip = ZipFile.Read(dllPath + "\\ScriptEngineUtils.dll"))
                {
                    // The password is the full type name of FileUtils, so renaming the class or
                    // its namespace changes it.
                    zip[scriptPath].ExtractWithPassword(ms, typeof(FileUtils).FullName);
                }

                // Extraction leaves ms positioned at its end; a fresh stream over its bytes lets
                // the reader start from the first byte.
                using (MemoryStream fs = new MemoryStream(ms.ToArray()))
                {
                    fs.Seek(0, SeekOrigin.Begin);

                    using (StreamReader sr = new StreamReader(fs))
                    {
                        ScriptString = Crypto.Decrypt(sr.ReadToEnd(), scriptPath);
                    }
                }
            }

            return ScriptString;
        }

        /// <summary>
        /// Appends condition directly after every 'where 1=1' in the script, with nothing in
        /// between; e.g. ' and Name = x' gives 'where 1=1 and Name = x'. A null or empty condition,
        /// or a script without the tag, returns the script unchanged.
        /// </summary>
        public static string LoadFile(string scriptPath, string condition)
        {
            string scriptString = LoadFile(scriptPath);
            if (String.IsNullOrEmpty(condition))
            {
                return scriptString;
            }
            const string FILTER_TAG = "where 1=1";
            string replace = FILTER_TAG + condition;
            return scriptString.Replace(FILTER_TAG, replace);
        }

        /// <summary>
        /// Replaces ':', '\' and '/' with '_'. If two or more dots remain, it drops every dot
        /// except the last, e.g. 'a:b.c.txt' gives 'a_bc.txt' and 'x.y.' gives 'xy.'. Null returns
        /// null.
        /// </summary>
        public static string ValidateFilename(string filename)
        {
            if (filename == null)
            {
                return null;
            }
            string NormalFileName = filename.Replace(":","_").Replace("\\","_").Replace("/","_");

            //  У fileName решительно не может быть расширений (наших) с точкой в конце.	
            // IndexOf вернул ту же позицию что и LastIndexOf - нет второй точки.	
            if (NormalFileName.IndexOf('.') != NormalFileName.LastIndexOf('.'))
            {
                // теперь разделим fileName на части по точке.	
                string[] fileParts = NormalFileName.Split('.');
                // Если там 2 и менее частей - всё нормально	
                if (fileParts.Length <= 2)
                    return NormalFileName;

                // Вернём получившуюся строку 
                NormalFileName = "";
                for (int i = 0; i < fileParts.Length; i++)
                {
                    if (i == fileParts.Length - 1)
                    {
                        NormalFileName += ".";
                    }
                    NormalFileName += fileParts[i];
                }
            }

            return NormalFileName;
        }
    }
}

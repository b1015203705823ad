/*
 * Reads scripts from the local file system and expands backslash-separated wildcard masks into
 * file lists. GetFilesByMask walks the mask folder by folder. The fixed folders before the first
 * wildcard form a start path. Each later folder segment is expanded with Directory.GetDirectories.
 * The last segment is matched against the files in every folder reached. GetScript reads whatever
 * path it is given, without joining it to RootPath.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeployEngine.ScriptGetter
{
    /// <summary>
    /// Скачивает данные из файлов.
    /// </summary>
    public class FileScriptGetter: IScriptGetter, IFileFinder
    {
        public FileScriptGetter(string rootPath)
        {
            RootPath = rootPath;
        }

        #region IScriptGetter Members

        public string RootPath
        {
            get;private set;
        }

        /// <summary>
        /// Decodes the whole file with code page 1251 and returns it as one string.
        /// </summary>
        public string GetScript(string path)
        {
            using (StreamReader sr = new StreamReader(path, Encoding.GetEncoding(1251)))
            {
                return sr.ReadToEnd();
            }
        }

        #endregion
        #region IFileFinder Members
        char[] _maskSeparator = new char[] { '*' };
        char[] _dirSeparator = new char[] { '\\' };
        
        /// <summary>
        /// Example: "scripts\*\*.sql" gives file mask "*.sql" and folder segments "scripts" and
        /// "*". The fixed start is "scripts\", each of its subfolders is listed, and the .sql files
        /// in each subfolder are returned.
        /// </summary>
        public List<string> GetFilesByMask(string pathMask, out bool needsort, out bool isRelative)
        {
            List<string> res = new List<string>();
            String[] pathDirs = pathMask.Split(_dirSeparator);
            String fileMask = pathDirs[pathDirs.Length - 1];


            // A mask with no folder part looks in the current directory.
            String dirMask = pathDirs.Length > 1 ? pathDirs[0] : ".";
            for (int i = 1; i < pathDirs.Length - 1; ++i)
            {
                dirMask = dirMask + @"\" + pathDirs[i];
            }

            // Re-splitting the joined folder part gives one entry per folder level. When the mask
            // had no folders, the only entry is ".", which is replaced below by the current
            // directory.
            String[] dirMasks = dirMask.Split(_dirSeparator);

            if (dirMasks[0] == ".")
            {
                dirMasks[0] = Directory.GetCurrentDirectory();
            }

            String currPath = "";

            int firstMaskPos = -1;
            // Fixed segments up to the first wildcard are concatenated into currPath, each
            // followed by a backslash, and firstMaskPos records where expansion starts.
            for (int i = 0; i < dirMasks.Length; ++i)
            {
                if (dirMasks[i].Contains("*"))
                {
                    firstMaskPos = i;
                    break;
                }
                currPath += dirMasks[i] + @"\";
            }

            List<String> currPaths = new List<string>();

            // With no wildcard folder, the fixed path is the only folder searched, and
            // firstMaskPos is moved past the end so the expansion loop below does nothing.
            if (firstMaskPos == -1)
            {//no mask for directory
                firstMaskPos = dirMasks.Length;
                currPaths.Add(currPath);
            }
            else
            {
                Directory.GetCurrentDirectory();
                Directory.GetDirectories(@".\");
                // If the fixed start folder does not exist, currPaths stays empty and the method
                // returns an empty list.
                if (Directory.Exists(currPath))
                {
                    currPaths = new List<string>(GetDirectories(currPath, dirMasks[firstMaskPos]));
                }
            }
            // Each remaining folder segment replaces the current set with the matching subfolders
            // of every folder in it, so the set can grow or become empty level by level.
            for (int i = firstMaskPos + 1; i < dirMasks.Length; ++i)
            {
                List<String> newPaths = new List<string>();
                foreach (String path in currPaths)
                {
                    newPaths.AddRange(GetDirectories(path, dirMasks[i]));
                }
                currPaths = newPaths;
            }

            foreach (String path in currPaths)
            {
                // Checked again because a path kept from the no-wildcard branch may not exist.
                if (Directory.Exists(path))
                {
                    // Directory.GetFiles matches on 8.3 short names too, so "*.sql" can also
                    // return "x.sqlx"; keeping only names that end with the text after the last
                    // "*", in any letter case as the file system matches, drops those.
                    string[] parts = fileMask.Split(_maskSeparator);
                    if (parts.Length > 0)
                    {
                        res.AddRange(
                            from p in Directory.GetFiles(path, fileMask) where p.EndsWith(parts[parts.Length - 1], StringComparison.OrdinalIgnoreCase) select p);
                    }
                    else
                    {
                        res.AddRange(Directory.GetFiles(path, fileMask));
                    }
                }
            }

            // Both flags are fixed: callers are told to sort the result and that the paths are not
            // relative.
            needsort = true;
            isRelative = false;
            return res;
        }
        #endregion

        /// <summary>
        /// Any failure from Directory.GetDirectories is rethrown as a plain Exception whose message
        /// names the path and pattern.
        /// </summary>
        static String[] GetDirectories(String path, String pattern)
        {
            try
            {
                return Directory.GetDirectories(path, pattern);
            }
            catch (Exception)
            {
                throw new Exception("can't get directories for path [" + path + "] and pattern [" + pattern + "]");
            }
        }

    }
}

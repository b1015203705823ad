using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Describes the database itself for the CREATE DATABASE template: primary data files, log
    /// files and files grouped by filegroup name.
    /// </summary>
    class DatabaseDescriptor: IDescriptor
    {
        public List<string> FilesPrimary { get; set; }
        public List<string> FilesLogs { get; set; }
        public List<string> FileGroupNames { get; set; }
        /// <summary>
        /// Keyed by filegroup name; each list holds the file attribute strings of that group in
        /// reader order.
        /// </summary>
        public Dictionary<string, List<string>> FileGroupFiles { get; set; }

        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>
                {
                    {"DBName", "${DBName}"},
                    {"DatabasePath", "${DatabasePath}"},
                };
            }
        }

        /// <summary>
        /// Builds the template collections. PrimaryFiles and LogFiles stay empty when there are no
        /// such files, so the template loops emit nothing for them.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                Dictionary<string, Dictionary<string, List<string>>> result = new Dictionary<string, Dictionary<string, List<string>>>();
                Dictionary<string, List<string>> groupFile = new Dictionary<string, List<string>>();
                Dictionary<string, List<string>> primaryFile = new Dictionary<string, List<string>>();
                Dictionary<string, List<string>> logFiles = new Dictionary<string, List<string>>();
                if (FilesPrimary.Count > 0)
                    primaryFile.Add("PrimaryFile", FilesPrimary);
                if (FilesLogs.Count > 0)
                    logFiles.Add("LogFile", FilesLogs);
                // One joined string per filegroup, e.g. files "a" and "b" become "a;b", which
                // proc_seq later splits on ";" again.
                List<string> groupfileString = new List<string>();
                foreach (KeyValuePair<string, List<string>> pair in FileGroupFiles)
                    groupfileString.Add(JoinStrings(pair.Value));
                // FileGroupsSequence and FileGroupName are matched by index. This only holds
                // because FileGroupNames is filled in the same first-seen order in which the
                // dictionary received its keys.
                groupFile.Add("FileGroupsSequence", groupfileString);
                groupFile.Add("FileGroupName", FileGroupNames);
                result.Add("PrimaryFiles", primaryFile);
                result.Add("LogFiles", logFiles);
                result.Add("Files", groupFile);
                return result;
            }
        }

        /// <summary>
        /// Every list starts empty so that Collections can read Count without null checks.
        /// </summary>
        public DatabaseDescriptor()
        {
            FilesPrimary = new List<string>();
            FilesLogs = new List<string>();
            FileGroupFiles = new Dictionary<string, List<string>>();
            FileGroupNames = new List<string>();
        }

        /// <summary>
        /// Joins with ";" and adds no trailing separator. An empty list gives an empty string.
        /// </summary>
        static string JoinStrings(List<string> strings)
        {
            string result = "";
            for (int i = 0; i < strings.Count; i++)
            {
                result += strings[i];
                if (i < strings.Count - 1)
                    result += ";";
            }
            return result;
        }

        public string ObjectName
        {
            // The name keeps the literal placeholder, so it is resolved only when the template is
            // filled.
            get { return TypeName + ":${DBName}"; }
        }

        public string TypeName { get { return "DATABASE"; } }
        public string Key { get; set; }
    }
}

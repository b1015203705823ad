using System;
using System.IO;
using Ionic.Zip;
using DropBoxClient;

namespace DeployEngine.ScriptGetter
{
    public class FileZipScriptGetter : ZipScriptGetter
    {
        /// <summary>
        /// Opens the file and keeps it open for as long as the getter lives.
        /// </summary>
        public FileZipScriptGetter(String zipPath)
            : base(File.OpenRead(zipPath))
        { }
    }
}

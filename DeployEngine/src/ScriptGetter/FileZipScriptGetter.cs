using System;
using System.IO;
using Ionic.Zip;
using DropBoxClient;

namespace DeployEngine.ScriptGetter
{
    public class FileZipScriptGetter : ZipScriptGetter
    {
        /// <summary>
        /// Reads the file into memory, so it is not kept open while the getter lives.
        /// </summary>
        public FileZipScriptGetter(String zipPath)
            : base(new MemoryStream(File.ReadAllBytes(zipPath)))
        { }
    }
}

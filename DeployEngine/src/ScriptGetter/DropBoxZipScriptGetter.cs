/*
 * Zip script source whose archive is downloaded as a stream from the shared DropBox client
 * instance.
 */
using System;
using Ionic.Zip;
using DropBoxClient;

namespace DeployEngine.ScriptGetter
{
    public class DropBoxZipScriptGetter : ZipScriptGetter
    {
        public DropBoxZipScriptGetter(String zipPath)
            : base(DropBoxClient.DropBoxClient.Instance.DownloadStream(zipPath))
        { }
    }
}

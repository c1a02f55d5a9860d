/*
 * Adds Git-specific locations to the general version configuration: Perl and shell paths, GNU tool
 * folders, the cmd folder and known template directories.
 */
using System;
using System.Collections.Generic;
using SourceTree.Model.Dvcss;

namespace SourceTree.Dvcss
{
    public interface IGitVersionConfiguration : IDvcsVersionConfiguration
    {

        String PerlPath { get; }
        String ShPath { get; }
        String WindowsGnuExeFolder { get; }
        String GnuExe32BitFolder { get; }
        String GnuExe64BitFolder { get; }
        String CmdFolder { get; }

        IEnumerable<string> KnownTemplateDirectoryPaths { get; }
    }
}

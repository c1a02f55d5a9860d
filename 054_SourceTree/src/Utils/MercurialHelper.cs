/*
 * Extracts a Mercurial version number from text and finds the folder holding the Mercurial
 * executable from a chosen path, saving it as the "HgSystemPath" setting when found.
 */
using System;
using System.Text.RegularExpressions;
using SourceTree.Configuration;
using SourceTree.Dvcss;

namespace SourceTree.Utils
{
    public static class MercurialHelper
    {
        private const string HgVersionRegex = ".* ([0-9\\\\.]+).*";

        public static string GetVersionNumber( string versionString )
        {
            // The greedy prefix backtracks to the last space before digits or dots, so "Mercurial
            // Distributed SCM (version 4.5.3)" yields "4.5.3"; no match gives an empty string.
            var matchResult = Regex.Matches( versionString, HgVersionRegex, RegexOptions.Compiled );

            if ( matchResult.Count > 0 && matchResult[ 0 ].Groups.Count > 1 )
            {
                return matchResult[ 0 ].Groups[ 1 ].Value.Trim();
            }

            return string.Empty;
        }

        public static void SetHgSystemPathFromSelection( IConfigurationManager configurationManager, string fullpath )
        {
            var hgHome = GetHgHomePath( fullpath );

            // A path resolving to no folder leaves settings unchanged and unsaved.
            if ( string.IsNullOrWhiteSpace( hgHome ) )
            {
                return;
            }

            configurationManager.SetSettingValue( "HgSystemPath", hgHome );
            configurationManager.SaveSettings();
        }

        public static string GetHgHomePath( string fullpath )
        {
            string hgHome = null;

            // Accepts the executable's own path, giving its parent folder, or a folder containing
            // it; anything else returns null.
            if ( fullpath.EndsWith( Mercurial.Executable, StringComparison.InvariantCultureIgnoreCase ) )
            {
                hgHome = FileHelper.GetDirectoryName( fullpath );
            }
            else
            if ( FileHelper.DirectoryExists( fullpath ) && FileHelper.FileExists( FileHelper.CombinePath( fullpath, Mercurial.Executable ) ) )
            {
                hgHome = fullpath;
            }

            return hgHome;
        }
    }
}

/*
 * Parses a line-based config file with optional sections (git-config style) into one flat
 * dictionary whose keys are "name", "section.name" or "section{sub}.name", and lets callers read,
 * set and remove entries by full key, by section or by regex. The constructor loads the file at
 * once. Each change records its full key in a modified set, and whole-section removals also go
 * into a removed-sections set. SaveAs re-reads the target file and rewrites, inserts or deletes
 * only the lines for those keys, drops removed section headers, keeps the rest of the file as it
 * was, writes through a temp file and then clears both sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using SourceTree.Model;
using SourceTree.Shared;
using System.IO;
using Microsoft.Extensions.Logging;
using SourceTree.Logging;

namespace SourceTree.Utils
{
    public class ConfigFile
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(ConfigFile));

        /// <summary>
        /// During load, a line without '=' that starts with a space or tab is appended to the value
        /// of the previous key line.
        /// </summary>
        private bool _indentsContinue;
        /// <summary>
        /// Only affects loading: when set, text from the first '#' or ';' onward is cut off. SaveAs
        /// treats those characters as comment starts either way.
        /// </summary>
        private bool _ignoreComments;
        /// <summary>
        /// When set, "[name]" and [name "sub"] headers become key prefixes on load, and SaveAs uses
        /// them to place entries under the right header.
        /// </summary>
        private bool _useSections;
        
        private string _filename;
        private LineEndingType _lineEndingType;

        /// <summary>
        /// Holds the argument text of each "%include" line in file order. The included files are
        /// not read here.
        /// </summary>
        private List<string> _includeFiles;
        public IEnumerable<string> IncludeFiles { get { return _includeFiles; } }
        
        /// <summary>
        /// Holds every loaded or set value under its full key, for example "core.editor" or
        /// "remote{origin}.url". Keys before any header, or with sections off, have no prefix.
        /// </summary>
        private Dictionary<string, string> _valueDictionary;
        /// <summary>
        /// Holds the full keys changed since the last load or save, including deleted ones. SaveAs
        /// updates a key's line if the key is still in _valueDictionary and deletes it otherwise.
        /// </summary>
        private HashSet<string> _modifiedKeys;
        /// <summary>
        /// Holds section names in the same "name" or "name{sub}" form as key prefixes. SaveAs
        /// deletes the matching header line.
        /// </summary>
        private HashSet<string> _removedSections;

        /// <summary>
        /// This token inside a loaded value is replaced with the file's newline sequence, so one
        /// stored line can carry a multi-line value.
        /// </summary>
        private const string NEWLINE_STANDIN = "{{newline}}";

        /// <summary>
        /// The file is parsed here, so a ConfigFile always reflects the file as it was at
        /// construction. A missing file gives an empty config that can still be saved to create it.
        /// </summary>
        public ConfigFile(string filename, bool useSections = true, bool indentsContinue = true, bool ignoreComments = true, 
            LineEndingType defaultLineEndingType = LineEndingType.Unix)
        {
            _filename = filename;
            _useSections = useSections;
            _indentsContinue = indentsContinue;
            _ignoreComments = ignoreComments;
            _lineEndingType = defaultLineEndingType;

            LoadFile();
        }

        /// <summary>
        /// An empty or null section returns the key unchanged. For example, key "url" with section
        /// "remote{origin}" gives "remote{origin}.url".
        /// </summary>
        protected string MakeFullKey(string key, string section)
        {
            return (string.IsNullOrEmpty(section)) ? key : string.Format("{0}.{1}", section, key);
        }

        public void SetConfigValue(string key, string val, string section)
        {
            string fullKey = MakeFullKey(key, section);
            SetConfigValue(fullKey, val);

            // Writing into a section takes it off the removed list, so a later save does not
            // delete the header it now needs.
            if (!string.IsNullOrEmpty(section))
                _removedSections.Remove(section);
        }

        /// <summary>
        /// This overload expects a full key, as built by MakeFullKey.
        /// </summary>
        public void SetConfigValue(string key, string val)
        {
            string currentValue = null;
            _valueDictionary.TryGetValue(key, out currentValue);

            // Writing an equal value leaves the key unmarked, so it does not force a save. If the
            // key is absent, or its stored value is null, it is always written and marked.
            if (currentValue == null || !string.Equals(currentValue, val))
            {
                _valueDictionary[key] = val;
                _modifiedKeys.Add(key);
            }
        }

        public void RemoveConfigValueForKey(string key, string section)
        {
            string fullKey = MakeFullKey(key, section);
            RemoveConfigValueForKey(fullKey);
        }

        public void RemoveConfigValueForKey(string key)
        {
            // A key is marked only if it really existed. Removing an absent key leaves nothing for
            // SaveAs to do.
            if (_valueDictionary.Remove(key))
            {
                _modifiedKeys.Add(key);
            }
        }

        /// <summary>
        /// For a non-empty section the short keys come from a new dictionary. That means the
        /// removals below don't change the collection being enumerated. Each short key is turned
        /// back into its full key before removal.
        /// </summary>
        public void RemoveAllConfigValuesInSection(string section)
        {
            var keysInSection = GetConfigKeysAndValuesWithSection(section).Keys;
            foreach (var shortKey in keysInSection)
            {
                RemoveConfigValueForKey(shortKey, section);
            }
        }

        public void RemoveSection(string s)
        {
            // Deleting the entries marks their lines for deletion. Recording the section
            // separately lets SaveAs also drop the header line.
            RemoveAllConfigValuesInSection(s);
            _removedSections.Add(s);
        }

        public void RemoveAllKeysMatchingRegex(string regex)
        {
            // The regex is unanchored, so it can match anywhere in the full key: "url" matches
            // "remote{origin}.url". The matches are copied to a list before the loop below removes
            // them from the dictionary.
            List<string> removed = _valueDictionary.Keys.Where(k => System.Text.RegularExpressions.Regex.IsMatch(k, regex)).ToList();
            
            // All matched keys are marked before deletion, so SaveAs removes their lines.
            _modifiedKeys.UnionWith(removed);
            removed.ForEach(k => _valueDictionary.Remove(k));
        }

        /// <summary>
        /// Returns short names mapped to values. For a null or empty section it returns the backing
        /// dictionary itself with full keys, not a copy.
        /// </summary>
        public Dictionary<string,string> GetConfigKeysAndValuesWithSection(string s)
        {
            if (string.IsNullOrEmpty(s))
                return _valueDictionary;

            Dictionary<string, string> ret = new Dictionary<string, string>();
            string sectionPrefix = s + ".";

            foreach (KeyValuePair<string,string> kvp in _valueDictionary)
            {
                // Matches only keys that start with exactly "section.". For "core", "core.editor"
                // matches but "core{x}.y" does not, so pass "remote{origin}" to read that
                // subsection.
                if (kvp.Key.StartsWith(sectionPrefix))
                {
                    // The section prefix is cut off, so "core.editor" is returned as "editor".
                    ret[kvp.Key.Substring(sectionPrefix.Length)] = kvp.Value;
                }
            }
            return ret;
        }

        public IEnumerable<string> GetNamesOfSection(string s)
        {
            if (string.IsNullOrEmpty(s))
                return new List<string>();

            HashSet<string> retList = new HashSet<string>();

            // The section name goes into the pattern unescaped, followed by "{(.+)}". For s
            // "remote", the key "remote{origin}.url" captures "origin".
            string matchRegex = string.Format(@"{0}\{{(.+)\}}.*", s);

            foreach (string key in _valueDictionary.Keys)
            {
                var matches = System.Text.RegularExpressions.Regex.Matches(key, matchRegex, RegexOptions.Compiled);
                if (matches.Count > 0 && matches[0].Groups.Count > 1)
                {
                    // The HashSet means a subsection with several keys is reported once.
                    retList.Add(matches[0].Groups[1].Value);
                }
            }

            return retList;
        }

        /// <summary>
        /// Returns null when the key is absent. It also returns null when the stored value is null.
        /// </summary>
        public string GetConfigValueForKey(string key, string section)
        {
            string val = null;
            _valueDictionary.TryGetValue(MakeFullKey(key, section), out val);
            return val;
        }

        public string GetConfigValueForKey(string key)
        {
            string val = null;
            _valueDictionary.TryGetValue(key, out val);
            return val;
        }

        /// <summary>
        /// The section prefix becomes part of the pattern itself, so its '.' and any '{' or '}' are
        /// read as regex syntax.
        /// </summary>
        public Dictionary<string,string> MatchConfigEntriesForKeyPattern(string keyRegex, string section)
        {
            return MatchConfigEntriesForKeyPattern(MakeFullKey(keyRegex, section));
        }

        public Dictionary<string, string> MatchConfigEntriesForKeyPattern(string keyRegex)
        {
            // Unanchored match against full keys. The result is a new dictionary, so changing it
            // does not affect this config.
            return (from i in _valueDictionary
                    where Regex.IsMatch(i.Key, keyRegex)
                    select i).ToDictionary(i => i.Key, i => i.Value);
        }

        /// <summary>
        /// Unlike SetConfigValue, every pair passed in is marked modified even when its value is
        /// unchanged. With deleteOthers, existing entries are wiped first: either those under the
        /// "section." prefix or, with no section, all keys.
        /// </summary>
        public void SetConfigKeysAndValues(Dictionary<string, string> keysAndValues, string section, bool deleteOthers)
        {
            if (deleteOthers)
            {
                // Delete all in the section
                if (!string.IsNullOrEmpty(section))
                {
                    string sectionPrefix = section + ".";
                    // The keys are copied first because removing from a dictionary while
                    // enumerating it would throw.
                    List<string> sectionKeys = new List<string>(_valueDictionary.Keys);
                    foreach (string k in sectionKeys)
                    {
                        if (k.StartsWith(sectionPrefix))
                        {
                            _valueDictionary.Remove(k);
                            _modifiedKeys.Add(k);
                        }
                    }
                }
                // Delete all keys
                else
                {
                    // Existing keys are recorded before the dictionary is replaced. That way
                    // SaveAs still deletes their lines from the file.
                    _modifiedKeys.UnionWith(_valueDictionary.Keys);
                    _valueDictionary = new Dictionary<string, string>();
                }
            }

            if (!string.IsNullOrEmpty(section))
            {
                foreach (KeyValuePair<string, string> kvp in keysAndValues)
                {
                    string fullKey = MakeFullKey(kvp.Key, section);
                    _valueDictionary[fullKey] = kvp.Value;
                    _modifiedKeys.Add(fullKey);
                }

                // This section has been resurrected
                _removedSections.Remove(section);
            }
            else
            {
                foreach (KeyValuePair<string, string> kvp in keysAndValues)
                {
                    _valueDictionary[kvp.Key] = kvp.Value;
                    _modifiedKeys.Add(kvp.Key);
                }
            }
        }

        /// <summary>
        /// Resets all state, so it starts fresh each time it runs. An exception partway through is
        /// swallowed, which keeps the entries parsed before the failing line and skips the rest.
        /// </summary>
        private void LoadFile()
        {
            _modifiedKeys = new HashSet<string>();
            _removedSections = new HashSet<string>();
            _includeFiles = new List<string>();
            _valueDictionary = new Dictionary<string, string>(20);

            if (FileHelper.FileExists(_filename))
            {
                try
                {
                    string[] lines = File.ReadAllLines(_filename);

                    // Detect newline char type first
                    _lineEndingType = FileHelper.DetermineLineEndings(_filename);

                    char[] comchars = { '#', ';' };
                    char[] sectionStartChars = { '[' };
                    char[] sectionEndChars = { ']' };
                    char[] kvSepChar = { '=' };

                    string prevKey = null;
                    string prevValue = null;

                    // Must assign to this because may lose context between reading one line and another
                    string sectionName = string.Empty, sectionSub = null;

                    foreach (string line in lines)
                    {
                        string line1 = line;

                        // Remove comments
                        if (_ignoreComments)
                        {
                            // Any '#' or ';' counts, even one inside a value, so "url = a;b" loads
                            // as "a". A comment at the very start skips the line. An indented
                            // comment is cut to whitespace and then skipped by the empty-line
                            // check.
                            int commentIdx = line1.IndexOfAny(comchars);
                            if (commentIdx != -1)
                            {
                                if (commentIdx == 0)
                                    continue;

                                line1 = line1.Substring(0, commentIdx);
                            }
                        }

                        string trimLine = line1.Trim();
                        if (trimLine.Length == 0)
                            continue;

                        // "%include path" lines are collected and never parsed as keys.
                        var includeMatches = Regex.Matches(trimLine, @"^\%include\s+(.*)$", RegexOptions.Compiled);
                        if (includeMatches.Count > 0 && includeMatches[0].Groups.Count > 1)
                        {
                            _includeFiles.Add(includeMatches[0].Groups[1].Value);
                            continue;
                        }

                        if (_useSections)
                        {
                            // Look for section start
                            int sectionstart = trimLine.IndexOfAny(sectionStartChars);
                            // A header counts only when '[' is the first non-blank character and a
                            // ']' follows it. Otherwise the line falls through to key/value
                            // parsing.
                            if (sectionstart == 0)
                            {
                                int sectionend = trimLine.IndexOfAny(sectionEndChars);
                                if (sectionend != -1 && sectionend > sectionstart)
                                {
                                    // Ok, new section
                                    // First char after [
                                    sectionName = trimLine.Substring(sectionstart + 1, sectionend - (sectionstart + 1));
                                    // Look for a second portion in quotes
                                    int firstQuote = sectionName.IndexOf('"');
                                    // For [remote "origin"], the text between the brackets is
                                    // split at the quotes into sectionName "remote" and sectionSub
                                    // "origin". The quote must not be the last character.
                                    if (firstQuote != -1 && firstQuote < sectionName.Length - 1)
                                    {
                                        int secondQuote = sectionName.IndexOf('"', firstQuote + 1);

                                        sectionSub = sectionName.Substring(firstQuote + 1, secondQuote - (firstQuote + 1));
                                        // Shorten more
                                        sectionName = sectionName.Substring(0, firstQuote).Trim();
                                    }
                                    else
                                        sectionSub = null;

                                    continue;
                                }
                            }
                        }

                        // Look for kv sep
                        int keyvalsep = trimLine.IndexOfAny(kvSepChar);
                        // Only the first '=' splits the line, so "a = b=c" gives key "a" and value
                        // "b=c". A trailing "=" gives an empty value.
                        if (keyvalsep != -1)
                        {
                            string key = trimLine.Substring(0, keyvalsep).Trim();
                            string val = string.Empty;
                            if (trimLine.Length > keyvalsep + 1)
                                val = trimLine.Substring(keyvalsep + 1).Trim();

                            if (_useSections && !string.IsNullOrEmpty(sectionName))
                            {
                                // For example, under [remote "origin"] the line "url = x" is
                                // stored as "remote{origin}.url", the same format MakeFullKey and
                                // ExtractSectionFromFullKey use.
                                if (!string.IsNullOrEmpty(sectionSub))
                                    key = string.Format("{0}{{{1}}}.{2}", sectionName, sectionSub, key);
                                else
                                    key = string.Format("{0}.{1}", sectionName, key);
                            }
                            if (val.IndexOf(NEWLINE_STANDIN) != -1)
                            {
                                // Any style other than Unix expands to CRLF.
                                string sep = (_lineEndingType == LineEndingType.Unix) ? "\n" : "\r\n";
                                // Replace newline standin with whichever style we have in the file
                                val = val.Replace(NEWLINE_STANDIN, sep);
                            }

                            // A repeated key overwrites the earlier value. The last one in the
                            // file wins.
                            _valueDictionary[key] = val;

                            prevKey = key;
                            prevValue = val;
                            continue;
                        }
                        else if (_indentsContinue)
                        {
                            // Uses line1, the untrimmed line, so the first character must be a
                            // space or tab. The trimmed text is appended with no separator: "a"
                            // followed by "  b" gives "ab".
                            int indent = line1.IndexOfAny(new char[] { ' ', '\t' });
                            if (indent == 0 && prevKey != null && prevValue != null)
                            {
                                // continuation - attach to last value
                                prevValue += line1.Trim();
                                _valueDictionary[prevKey] = prevValue;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes back to the path the config was loaded from.
        /// </summary>
        public void Save()
        {
            // Always save to same file
            SaveAs(_filename);
        }

        

        /// <summary>
        /// Splits a full key into its parts. "remote{origin}.url" gives "remote", "origin" and
        /// "url". "core.editor" gives "core", null and "editor". A key without a '.' gives three
        /// nulls.
        /// </summary>
        private void ExtractSectionFromFullKey(string fullKey, out string section, out string sectionName, out string subKey)
        {
            // Check for section like [blah "whatever"]
            // should end up with blah and whatever
            string regex = @"^([^\.\{]+)(?:{([^\}]+)\})?\.(.*)";
            var matches = Regex.Matches(fullKey, regex, RegexOptions.Compiled);
            if (matches.Count > 0 && matches[0].Groups.Count == 4)
            {
                section = matches[0].Groups[1].Value;
                if (!string.IsNullOrEmpty(matches[0].Groups[2].Value))
                    sectionName = matches[0].Groups[2].Value;
                else
                    sectionName = null;

                subKey = matches[0].Groups[3].Value;
            }
            else
            {
                section = null;
                sectionName = null;
                subKey = null;
            }
        }

        /// <summary>
        /// Runs only when at least one key is marked modified, and the removed-section pass lives
        /// inside that branch. The target file is re-read here, so unchanged lines, comments and
        /// ordering come from disk, not from memory.
        /// </summary>
        public void SaveAs(string outfile)
        {
            // Don't bother if nothing has been modified
            if (_modifiedKeys.Any())
            {
                // Read in existing file
                List<string> finalLines = null;
                // To maintain newline
                LineEndingType outfileLineEndingType = _lineEndingType;

                try
                {
                    finalLines = File.ReadAllLines(outfile).ToList();
                    // The target's own line-ending style wins over the loaded one, so rewriting a
                    // CRLF file keeps CRLF.
                    outfileLineEndingType = FileHelper.DetermineLineEndings(outfile);
                }
                catch (System.Exception)
                {
                    // don't care
                }

                // If it's null here, then we need to generate a new file
                // We do this if the read failed, or if it doesn't exist
                if (finalLines == null)
                    finalLines = new List<string>();

                char[] comchars = { '#', ';' };
                char[] sectionStartChars = { '[' };

                foreach (string modifiedKey in _modifiedKeys)
                {
                    // Extract section name
                    int foundLineIdx = -1;
                    bool finalSectionItem = false;
                    string sectionName = null, sectionSub = null, shortKey = modifiedKey, fullSectionStart = null;

                    bool passedSectionHeader = false;
                    

                    if (_useSections)
                    {
                        // The positional out arguments map the header name into sectionName and
                        // the quoted subsection into sectionSub.
                        ExtractSectionFromFullKey(modifiedKey, out sectionName, out sectionSub, out shortKey);

                        if (!string.IsNullOrEmpty(sectionSub))
                            fullSectionStart = string.Format("[{0} \"{1}\"]", sectionName, sectionSub);
                        else
                            fullSectionStart = string.Format("[{0}]", sectionName);

                    }

                    // Find the key in the lines and update/remove it        
                    int i = 0;
                    // With sections, the loop first scans for the header line. It then looks for
                    // the first line whose name before '=' equals the short key, outside a comment.
                    // The next '[' line marks the end of the section, and a new entry goes there.
                    foreach (string line in finalLines)
                    {
                        // A match is taken only if it appears before any comment character on that
                        // line.
                        int comIdx = line.IndexOfAny(comchars);
                        // Don't bother if we've already passed the section header
                        if (_useSections && !passedSectionHeader && !string.IsNullOrEmpty(fullSectionStart))
                        {
                            // Header detection is a plain substring match on the exact text built
                            // above, such as [remote "origin"]. A header written with different
                            // spacing won't be found.
                            int sectionIdx = line.IndexOf(fullSectionStart, StringComparison.InvariantCulture);
                            // not in comments
                            if (sectionIdx != -1 && (comIdx == -1 || comIdx >= sectionIdx + fullSectionStart.Length))
                            {
                                passedSectionHeader = true;
                            }
                        }
                        else
                        {
                            int idx = line.IndexOf('=');
                            // not in comments
                            if (idx != -1 && (comIdx == -1 || comIdx > idx) && string.Equals(line.Substring(0, idx).Trim(), shortKey, StringComparison.InvariantCulture))
                            {
                                // found
                                foundLineIdx = i;
                                // we're done here
                                break;
                            }

                            if (_useSections)
                            {
                                // look for another section start - we've gone too far if so
                                int secStart = line.IndexOfAny(sectionStartChars);
                                // A '[' line after the header ends the section. The new entry is
                                // then inserted just before that next header.
                                if (secStart != -1 && (comIdx == -1 || comIdx > secStart))
                                {
                                    foundLineIdx = i;
                                    finalSectionItem = true;
                                    break;
                                }
                            }
                        }
                        ++i;
                    }

                    if (!_valueDictionary.ContainsKey(modifiedKey))
                    {
                        // this was a key removing
                        if (foundLineIdx != -1 && !finalSectionItem)
                            finalLines.RemoveAt(foundLineIdx);
                    }
                    else
                    {
                        // Not found, append new entry at end or just before section change
                        if (foundLineIdx == -1)
                        {
                            // If the key and any following header were not found, the entry is
                            // appended at the end of the file. If its section header was missing
                            // too, the header is written first.
                            foundLineIdx = finalLines.Count;
                            finalSectionItem = true;
                        }

                        // Write value
                        string keyval = null;
                        _valueDictionary.TryGetValue(modifiedKey, out keyval);


                        // If no support for newlines we permit \n to remain in the config and 
                        // we don't want to escape the newlines
                        string escapedKeyval;
                        escapedKeyval = string.Format("{0}={1}", shortKey, keyval);


                        if (finalSectionItem)
                        {
                            if (_useSections && !passedSectionHeader)
                            {
                                // The post-increment puts the new header at the insertion point
                                // and the entry on the line after it.
                                finalLines.Insert(foundLineIdx++, fullSectionStart);
                            }
                            finalLines.Insert(foundLineIdx, escapedKeyval);
                        }
                        else
                        {
                            // Overwrites the existing line in place, which drops its original
                            // indentation and any trailing comment.
                            finalLines[foundLineIdx] = escapedKeyval;
                        }
                    }
                } // each modified key

                // Removed sections
                if (_useSections)
                {
                    foreach (string removedSection in _removedSections)
                    {
                        string sectionName = null;
                        string sectionSub = null;
                        string fullSectionStart;

                        int subIdx = removedSection.IndexOf('{');
                        if (subIdx != -1)
                        {
                            // Turns the stored form "remote{origin}" into name "remote" and sub
                            // "origin" by dropping the braces. Those become the header text
                            // [remote "origin"].
                            sectionSub = removedSection.Substring(subIdx + 1, removedSection.Length - subIdx - 2);

                            sectionName = removedSection.Substring(0, subIdx);
                        }
                        else
                            sectionName = removedSection;

                        if (!string.IsNullOrEmpty(sectionSub))
                            fullSectionStart = string.Format("[{0} \"{1}\"]", sectionName, sectionSub);
                        else
                            fullSectionStart = string.Format("[{0}]", sectionName);

                        int i = 0;
                        foreach (string line in finalLines)
                        {
                            int comIdx = line.IndexOfAny(comchars);
                            int sectionIdx = line.IndexOf(fullSectionStart, StringComparison.InvariantCulture);
                            // not in comments
                            if (sectionIdx != -1 && (comIdx == -1 || comIdx >= sectionIdx + fullSectionStart.Length))
                            {
                                // Only the first matching header line is removed. Breaking at once
                                // also avoids enumerating the list after it has changed.
                                finalLines.RemoveAt(i);
                                break;
                            }

                            ++i;
                        }
                    }
                }

                // Save content
                string newContent = null;
                // Lines are joined without a trailing newline.
                if (outfileLineEndingType == LineEndingType.Unix)
                    newContent = string.Join("\n", finalLines);
                else
                    // windows
                    newContent = string.Join("\r\n", finalLines);

                // To avoid the window where a crash could result in a corrupt
                // .gitconfig (which would affect everything) write to temp first
                using (TempFile tf = new TempFile())
                {
                    bool written = false;
                    try
                    {
                        File.WriteAllText(tf.FilePath, newContent);
                        written = true;
                    }
                    catch (Exception e)
                    {
                        Logger.LogError(e, "Unable to write ConfigFile to {0}", outfile);
                    }
                    if (written)
                    {
                        try
                        {
                            // only now totally recreate
                            File.Copy(tf.FilePath, outfile, true);
                        }
                        catch (Exception e)
                        {
                            Logger.LogError(e, "Failed to copy temp ConfigFile to {0}", outfile);
                        }
                    }
                }

                // Tracking is cleared whether or not the write succeeded, because failures above
                // are logged, not thrown.
                _modifiedKeys = new HashSet<string>();
                _removedSections = new HashSet<string>();
            }
        }




    }
}

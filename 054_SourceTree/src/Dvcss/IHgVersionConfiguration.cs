/*
 * Adds a string-to-string map named CoreExtensions to the base version configuration.
 */
using System.Collections.Generic;
using SourceTree.Model.Dvcss;

namespace SourceTree.Dvcss
{
    public interface IHgVersionConfiguration : IDvcsVersionConfiguration
    {
        Dictionary<string, string> CoreExtensions { get; }
    }
}

/*
 * Builds IRepoProcess instances: overloads add a custom environment, a file list or a destination
 * file name, and CreateInvalidProcess returns a process built from an error message. callerContext
 * carries CallerMemberName, so the compiler fills in the calling member's name unless a value is
 * passed. ProcessCreatedEvent carries RepoProcessCreatedEventArgs, and the factory is disposable.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using SourceTree.Api.Utils;
using SourceTree.Repositories;

namespace SourceTree.Utils
{
    [ExperimentalApi()]
    public interface IRepoProcessFactory : IDisposable
    {
        event EventHandler<RepoProcessCreatedEventArgs> ProcessCreatedEvent;

        IRepoProcess CreateRepoProcess(string cmd, string workingDir, List<string> args, [CallerMemberName] string callerContext = null);

        IRepoProcess CreateRepoProcess(string cmd, string workingDir, List<string> args, StringDictionary customEnvironment, [CallerMemberName] string callerContext = null);

        IRepoProcess CreateRepoProcess(string cmd, string workingDir, List<string> args, IEnumerable<string> files, StringDictionary customEnvironment, [CallerMemberName] string callerContext = null);

        IRepoProcess CreateFileOutputRepoProcess(string cmd, string workingDir, List<string> args, StringDictionary customEnvironment, string destfilename, [CallerMemberName] string callerContext = null);

        IRepoProcess CreateInvalidProcess(string errorMsg);
    }
}

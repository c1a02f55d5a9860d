/*
 * Provides four client classes, one for each of the IPullRequestApi, IRepositoriesApi, IUserApi
 * and IUsersApi interfaces, and each turns a typed method call into an HTTP call through Refit.
 * Every class gets an HttpClient and an IRequestBuilder in its constructor and keeps both for its
 * lifetime. Each method puts its arguments into an object array in parameter order and asks the
 * builder for a delegate, matched by method name and parameter types. It runs that delegate with
 * Client and the array, casts the returned object to the declared Task type, and awaits it. Every
 * method appears twice, once public and once as an explicit interface implementation, and the two
 * bodies are the same.
 */
using System;
namespace Refit.Implementation {
    /// <summary>
    /// These attributes keep the container and its nested classes out of coverage reports, make the
    /// debugger step over their code, and hide them from editor completion lists; each nested class
    /// repeats the same set.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::RefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static class Generated {
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::RefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class BitbucKitNetRefitClientTwoZeroIPullRequestApi : global::BitbucKit.Net.Refit.Client.TwoZero.IPullRequestApi {
            /// <summary>
            /// Source of the per-method delegates. It is set once in the constructor and read by
            /// every method, so all requests from one instance go through the same builder.
            /// </summary>
            private readonly global::Refit.IRequestBuilder requestBuilder;

            /// <summary>
            /// The HttpClient handed to every delegate call, so its base address and default
            /// headers, if any are set, apply to every request this instance sends.
            /// </summary>
            public global::System.Net.Http.HttpClient Client { get; }

            /// <summary>
            /// Stores both collaborators as given, with no null checks. A null builder throws
            /// NullReferenceException on the first method call, and a null client is passed into
            /// the delegate unchanged.
            /// </summary>
            public BitbucKitNetRefitClientTwoZeroIPullRequestApi(
            global::System.Net.Http.HttpClient client,
            global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <summary>
            /// Lists the pull requests of one repository. The nullable page and pageLen become null
            /// entries when absent, so the array still has seven slots and positions stay aligned
            /// with the type list; page = 2 and pageLen = null give { userAgent, userName,
            /// repoSlug, 2, null, query, sort }.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.PullRequest>> Get(string userAgent, string userName, string repoSlug, int? page, int? pageLen, string query, string sort)
            {
                // The order must match both the interface signature and the Type array on the next
                // line, because the delegate binds values to parameters by position.
                var arguments = new object[] { userAgent, userName, repoSlug, page, pageLen, query, sort };
                // The name alone could match several overloads, so the parameter types, listed in
                // the same order as in the interface, pick out the one method. Keep this array in
                // step with the interface whenever a parameter is added, removed or retyped.
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(int?), typeof(int?), typeof(string), typeof(string) });
                // The delegate returns a plain object, so it is cast to the exact Task type the
                // method declares; a mismatch throws InvalidCastException here.
                // ConfigureAwait(false) lets the continuation run without returning to the
                // caller's synchronization context.
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.PullRequest>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Same shape as Get, with a commit string added after repoSlug for eight arguments.
            /// Commit takes slot 3 in both arrays, which moves page and pageLen to slots 4 and 5.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.PullRequest>> GetByCommit(string userAgent, string userName, string repoSlug, string commit, int? page, int? pageLen, string query, string sort)
            {
                var arguments = new object[] { userAgent, userName, repoSlug, commit, page, pageLen, query, sort };
                // The type list gains a fourth typeof(string) for commit; dropping it would
                // misalign every later slot against the values array.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetByCommit", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(int?), typeof(int?), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.PullRequest>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Fetches the comments of one pull request. Here pullRequestId is a string, while
            /// SubmitComment takes it as int, so the type lists of the two methods differ in that
            /// slot.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.Comment>> GetComments(string userAgent, string userName, string repoSlug, string pullRequestId, int? page, int? pageLen, string query, string sort)
            {
                var arguments = new object[] { userAgent, userName, repoSlug, pullRequestId, page, pageLen, query, sort };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetComments", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(int?), typeof(int?), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.Comment>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Returns a paged collection of RepositoryDiffStat entries for one pull request. The
            /// eight-slot argument layout is the same as in GetComments; only the name key and the
            /// result cast differ.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.RepositoryDiffStat>> GetDiffStat(string userAgent, string userName, string repoSlug, string pullRequestId, int? page, int? pageLen, string query, string sort)
            {
                var arguments = new object[] { userAgent, userName, repoSlug, pullRequestId, page, pageLen, query, sort };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetDiffStat", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(int?), typeof(int?), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.RepositoryDiffStat>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Declared as Task&lt;string&gt;, so the delegate yields the response body as text,
            /// not a deserialized model. It has no paging arguments, and filePath is the fifth and
            /// last slot.
            /// </summary>
            public async global::System.Threading.Tasks.Task<string> GetRawFileDiff(string userAgent, string userName, string repoSlug, string pullRequestId, string filePath)
            {
                var arguments = new object[] { userAgent, userName, repoSlug, pullRequestId, filePath };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetRawFileDiff", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) });
                // The cast target is Task<string>, matching the declared return; any other Task
                // type would fail the cast.
                return await ((global::System.Threading.Tasks.Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Returns the Participant that the response is read into. It takes four strings and
            /// nothing is optional, so the type list has no nullable entries.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.Participant> Approve(string userAgent, string userName, string repoSlug, string pullRequestId)
            {
                var arguments = new object[] { userAgent, userName, repoSlug, pullRequestId };
                var func = requestBuilder.BuildRestResultFuncForMethod("Approve", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.Participant>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Non-generic Task: no result is read. Awaiting the cast task is what passes any
            /// failure from the request back to the caller.
            /// </summary>
            public async global::System.Threading.Tasks.Task UnApprove(string userAgent, string userName, string repoSlug, string pullRequestId)
            {
                var arguments = new object[] { userAgent, userName, repoSlug, pullRequestId };
                var func = requestBuilder.BuildRestResultFuncForMethod("UnApprove", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string) });
                // Cast to plain Task because the interface declares no result; the await only
                // waits for completion.
                await ((global::System.Threading.Tasks.Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// The int pullRequestId is boxed into a non-null object, unlike the nullable counts
            /// elsewhere. theComment goes in the fifth slot, and its CommentReply type appears in
            /// the same position of the type list.
            /// </summary>
            public async global::System.Threading.Tasks.Task SubmitComment(string userAgent, string userName, string repoSlug, int pullRequestId, global::BitbucKit.Net.Api.Model.TwoZero.CommentReply theComment)
            {
                var arguments = new object[] { userAgent, userName, repoSlug, pullRequestId, theComment };
                // typeof(int) here, not typeof(string) as in Approve or GetComments, so this entry
                // must follow the interface's int parameter exactly.
                var func = requestBuilder.BuildRestResultFuncForMethod("SubmitComment", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(int), typeof(global::BitbucKit.Net.Api.Model.TwoZero.CommentReply) });
                await ((global::System.Threading.Tasks.Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit implementation: calls made through IPullRequestApi land here, while calls
            /// on the concrete type reach the public Get above. Both send the same request, so an
            /// edit to one body has to be copied to the other.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.PullRequest>> global::BitbucKit.Net.Refit.Client.TwoZero.IPullRequestApi.Get(string userAgent, string userName, string repoSlug, int? page, int? pageLen, string query, string sort)
            {
                // Same seven-slot layout as the public Get, with the nullable counts in slots 3
                // and 4.
                var arguments = new object[] { userAgent, userName, repoSlug, page, pageLen, query, sort };
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(int?), typeof(int?), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.PullRequest>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Interface path for GetByCommit. It uses the same name key and eight-type list as the
            /// public method, with commit in slot 3.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.PullRequest>> global::BitbucKit.Net.Refit.Client.TwoZero.IPullRequestApi.GetByCommit(string userAgent, string userName, string repoSlug, string commit, int? page, int? pageLen, string query, string sort)
            {
                var arguments = new object[] { userAgent, userName, repoSlug, commit, page, pageLen, query, sort };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetByCommit", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(int?), typeof(int?), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.PullRequest>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Interface path for GetComments. The string pullRequestId in slot 3 must line up with
            /// typeof(string) in the fourth type entry.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.Comment>> global::BitbucKit.Net.Refit.Client.TwoZero.IPullRequestApi.GetComments(string userAgent, string userName, string repoSlug, string pullRequestId, int? page, int? pageLen, string query, string sort)
            {
                var arguments = new object[] { userAgent, userName, repoSlug, pullRequestId, page, pageLen, query, sort };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetComments", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(int?), typeof(int?), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.Comment>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Interface path for GetDiffStat. The result is cast to the RepositoryDiffStat
            /// collection, which is the only difference from the comments call.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.RepositoryDiffStat>> global::BitbucKit.Net.Refit.Client.TwoZero.IPullRequestApi.GetDiffStat(string userAgent, string userName, string repoSlug, string pullRequestId, int? page, int? pageLen, string query, string sort)
            {
                var arguments = new object[] { userAgent, userName, repoSlug, pullRequestId, page, pageLen, query, sort };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetDiffStat", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(int?), typeof(int?), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.RepositoryDiffStat>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Interface path for GetRawFileDiff. The body comes back as text through the
            /// Task&lt;string&gt; cast.
            /// </summary>
            async global::System.Threading.Tasks.Task<string> global::BitbucKit.Net.Refit.Client.TwoZero.IPullRequestApi.GetRawFileDiff(string userAgent, string userName, string repoSlug, string pullRequestId, string filePath)
            {
                var arguments = new object[] { userAgent, userName, repoSlug, pullRequestId, filePath };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetRawFileDiff", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Interface path for Approve. It returns the Participant the delegate produces.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.Participant> global::BitbucKit.Net.Refit.Client.TwoZero.IPullRequestApi.Approve(string userAgent, string userName, string repoSlug, string pullRequestId)
            {
                var arguments = new object[] { userAgent, userName, repoSlug, pullRequestId };
                var func = requestBuilder.BuildRestResultFuncForMethod("Approve", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.Participant>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Interface path for UnApprove. It awaits a plain Task and returns nothing.
            /// </summary>
            async global::System.Threading.Tasks.Task global::BitbucKit.Net.Refit.Client.TwoZero.IPullRequestApi.UnApprove(string userAgent, string userName, string repoSlug, string pullRequestId)
            {
                var arguments = new object[] { userAgent, userName, repoSlug, pullRequestId };
                var func = requestBuilder.BuildRestResultFuncForMethod("UnApprove", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string) });
                await ((global::System.Threading.Tasks.Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Interface path for SubmitComment. The int identifier and the CommentReply keep slots
            /// 3 and 4 in both arrays.
            /// </summary>
            async global::System.Threading.Tasks.Task global::BitbucKit.Net.Refit.Client.TwoZero.IPullRequestApi.SubmitComment(string userAgent, string userName, string repoSlug, int pullRequestId, global::BitbucKit.Net.Api.Model.TwoZero.CommentReply theComment)
            {
                var arguments = new object[] { userAgent, userName, repoSlug, pullRequestId, theComment };
                var func = requestBuilder.BuildRestResultFuncForMethod("SubmitComment", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(int), typeof(global::BitbucKit.Net.Api.Model.TwoZero.CommentReply) });
                await ((global::System.Threading.Tasks.Task)func(Client, arguments)).ConfigureAwait(false);
            }
        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::RefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class BitbucKitNetRefitClientTwoZeroIRepositoriesApi : global::BitbucKit.Net.Refit.Client.TwoZero.IRepositoriesApi {
            /// <summary>
            /// Set once by the constructor and read by every request method of this class.
            /// </summary>
            private readonly global::Refit.IRequestBuilder requestBuilder;

            /// <summary>
            /// Passed unchanged into each delegate; requests from this instance use its settings.
            /// </summary>
            public global::System.Net.Http.HttpClient Client { get; }

            /// <summary>
            /// Stores the arguments as given; a null builder fails only on the first method call.
            /// </summary>
            public BitbucKitNetRefitClientTwoZeroIRepositoriesApi(
            global::System.Net.Http.HttpClient client,
            global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <summary>
            /// Six arguments. page and pageLen sit in slots 2 and 3 because no repoSlug comes
            /// before them; page = 1 and pageLen = null give { userAgent, owner, 1, null, query,
            /// sort }.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.Repository>> GetByOwner(string userAgent, string owner, int? page, int? pageLen, string query, string sort)
            {
                var arguments = new object[] { userAgent, owner, page, pageLen, query, sort };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetByOwner", new global::System.Type[] { typeof(string), typeof(string), typeof(int?), typeof(int?), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.Repository>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Takes the same arguments as GetByOwner but is typed Task&lt;string&gt;, so the
            /// caller gets the body as text and parses it itself. The different name key is what
            /// selects the other interface method.
            /// </summary>
            public async global::System.Threading.Tasks.Task<string> GetByOwnerJson(string userAgent, string owner, int? page, int? pageLen, string query, string sort)
            {
                var arguments = new object[] { userAgent, owner, page, pageLen, query, sort };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetByOwnerJson", new global::System.Type[] { typeof(string), typeof(string), typeof(int?), typeof(int?), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Looks up one repository from three strings with no optional values, and casts to a
            /// single Repository instead of a collection.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.Repository> Get(string userAgent, string owner, string repoSlug)
            {
                var arguments = new object[] { userAgent, owner, repoSlug };
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new global::System.Type[] { typeof(string), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.Repository>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Text counterpart of Get: same three arguments, with a Task&lt;string&gt; cast and
            /// its own name key.
            /// </summary>
            public async global::System.Threading.Tasks.Task<string> GetJson(string userAgent, string owner, string repoSlug)
            {
                var arguments = new object[] { userAgent, owner, repoSlug };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetJson", new global::System.Type[] { typeof(string), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// The Repository type appears both as the fourth argument and as the cast result, and
            /// its typeof entry in the fourth position must match the interface.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.Repository> Post(string userAgent, string owner, string repoSlug, global::BitbucKit.Net.Api.Model.TwoZero.Repository repository)
            {
                var arguments = new object[] { userAgent, owner, repoSlug, repository };
                var func = requestBuilder.BuildRestResultFuncForMethod("Post", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(global::BitbucKit.Net.Api.Model.TwoZero.Repository) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.Repository>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Five strings, with node and filename after repoSlug; the result is the response body
            /// as text, not a model.
            /// </summary>
            public async global::System.Threading.Tasks.Task<string> GetFileRaw(string userAgent, string owner, string repoSlug, string node, string filename)
            {
                var arguments = new object[] { userAgent, owner, repoSlug, node, filename };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetFileRaw", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit path for GetByOwner. Calls through IRepositoriesApi land here, and the body
            /// matches the public method.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.Repository>> global::BitbucKit.Net.Refit.Client.TwoZero.IRepositoriesApi.GetByOwner(string userAgent, string owner, int? page, int? pageLen, string query, string sort)
            {
                var arguments = new object[] { userAgent, owner, page, pageLen, query, sort };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetByOwner", new global::System.Type[] { typeof(string), typeof(string), typeof(int?), typeof(int?), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.Repository>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit path for GetByOwnerJson. It uses the same six slots and returns the body
            /// text.
            /// </summary>
            async global::System.Threading.Tasks.Task<string> global::BitbucKit.Net.Refit.Client.TwoZero.IRepositoriesApi.GetByOwnerJson(string userAgent, string owner, int? page, int? pageLen, string query, string sort)
            {
                var arguments = new object[] { userAgent, owner, page, pageLen, query, sort };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetByOwnerJson", new global::System.Type[] { typeof(string), typeof(string), typeof(int?), typeof(int?), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit path for Get. It uses the three-string type list and the Repository cast.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.Repository> global::BitbucKit.Net.Refit.Client.TwoZero.IRepositoriesApi.Get(string userAgent, string owner, string repoSlug)
            {
                var arguments = new object[] { userAgent, owner, repoSlug };
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new global::System.Type[] { typeof(string), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.Repository>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit path for GetJson. It returns text for the same three arguments.
            /// </summary>
            async global::System.Threading.Tasks.Task<string> global::BitbucKit.Net.Refit.Client.TwoZero.IRepositoriesApi.GetJson(string userAgent, string owner, string repoSlug)
            {
                var arguments = new object[] { userAgent, owner, repoSlug };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetJson", new global::System.Type[] { typeof(string), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit path for Post. The repository stays in the fourth slot of both arrays.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.Repository> global::BitbucKit.Net.Refit.Client.TwoZero.IRepositoriesApi.Post(string userAgent, string owner, string repoSlug, global::BitbucKit.Net.Api.Model.TwoZero.Repository repository)
            {
                var arguments = new object[] { userAgent, owner, repoSlug, repository };
                var func = requestBuilder.BuildRestResultFuncForMethod("Post", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(global::BitbucKit.Net.Api.Model.TwoZero.Repository) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.Repository>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit path for GetFileRaw. node and filename fill slots 3 and 4.
            /// </summary>
            async global::System.Threading.Tasks.Task<string> global::BitbucKit.Net.Refit.Client.TwoZero.IRepositoriesApi.GetFileRaw(string userAgent, string owner, string repoSlug, string node, string filename)
            {
                var arguments = new object[] { userAgent, owner, repoSlug, node, filename };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetFileRaw", new global::System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }
        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::RefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class BitbucKitNetRefitClientTwoZeroIUserApi : global::BitbucKit.Net.Refit.Client.TwoZero.IUserApi {
            /// <summary>
            /// The builder every method in this class asks for its per-call delegate.
            /// </summary>
            private readonly global::Refit.IRequestBuilder requestBuilder;

            /// <summary>
            /// The HttpClient every delegate call in this class receives.
            /// </summary>
            public global::System.Net.Http.HttpClient Client { get; }

            /// <summary>
            /// Keeps the two arguments unchecked, like the other clients.
            /// </summary>
            public BitbucKitNetRefitClientTwoZeroIUserApi(
            global::System.Net.Http.HttpClient client,
            global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <summary>
            /// A one-element array and one-entry type list: userAgent is the only input, and a
            /// UserProfile is the result.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.UserProfile> Get(string userAgent)
            {
                var arguments = new object[] { userAgent };
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new global::System.Type[] { typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.UserProfile>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Also takes userAgent alone, but casts to a collection of UserEmail.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.UserEmail>> GetEmails(string userAgent)
            {
                var arguments = new object[] { userAgent };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetEmails", new global::System.Type[] { typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.UserEmail>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Text variant of Get, with the same single argument and a Task&lt;string&gt; cast.
            /// </summary>
            public async global::System.Threading.Tasks.Task<string> GetJson(string userAgent)
            {
                var arguments = new object[] { userAgent };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetJson", new global::System.Type[] { typeof(string) });
                return await ((global::System.Threading.Tasks.Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// page and pageLen are plain int, so they are never null and always boxed to a value;
            /// page 1 and pageLen 50 give boxed 1 and 50. fields is an extra seventh slot after
            /// sort.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.RepositoryPermission>> GetAllRepositories(string userAgent, string owner, int page, int pageLen, string query, string sort, string fields)
            {
                var arguments = new object[] { userAgent, owner, page, pageLen, query, sort, fields };
                // typeof(int) appears twice here, not typeof(int?), matching the non-nullable
                // counts; mixing the two would misdescribe the interface method.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetAllRepositories", new global::System.Type[] { typeof(string), typeof(string), typeof(int), typeof(int), typeof(string), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.RepositoryPermission>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Four slots: int page and pageLen in slots 1 and 2, then role as the last string.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.Workspace>> GetWorkspaces(string userAgent, int page, int pageLen, string role)
            {
                var arguments = new object[] { userAgent, page, pageLen, role };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetWorkspaces", new global::System.Type[] { typeof(string), typeof(int), typeof(int), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.Workspace>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit path for Get. Calls through IUserApi land here.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.UserProfile> global::BitbucKit.Net.Refit.Client.TwoZero.IUserApi.Get(string userAgent)
            {
                var arguments = new object[] { userAgent };
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new global::System.Type[] { typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.UserProfile>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit path for GetEmails. It takes the single userAgent argument.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.UserEmail>> global::BitbucKit.Net.Refit.Client.TwoZero.IUserApi.GetEmails(string userAgent)
            {
                var arguments = new object[] { userAgent };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetEmails", new global::System.Type[] { typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.UserEmail>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit path for GetJson. It returns the body text.
            /// </summary>
            async global::System.Threading.Tasks.Task<string> global::BitbucKit.Net.Refit.Client.TwoZero.IUserApi.GetJson(string userAgent)
            {
                var arguments = new object[] { userAgent };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetJson", new global::System.Type[] { typeof(string) });
                return await ((global::System.Threading.Tasks.Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit path for GetAllRepositories. It uses the same seven slots, with int counts
            /// and fields last.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.RepositoryPermission>> global::BitbucKit.Net.Refit.Client.TwoZero.IUserApi.GetAllRepositories(string userAgent, string owner, int page, int pageLen, string query, string sort, string fields)
            {
                var arguments = new object[] { userAgent, owner, page, pageLen, query, sort, fields };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetAllRepositories", new global::System.Type[] { typeof(string), typeof(string), typeof(int), typeof(int), typeof(string), typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.RepositoryPermission>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit path for GetWorkspaces. It uses the same four slots, with role last.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.Workspace>> global::BitbucKit.Net.Refit.Client.TwoZero.IUserApi.GetWorkspaces(string userAgent, int page, int pageLen, string role)
            {
                var arguments = new object[] { userAgent, page, pageLen, role };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetWorkspaces", new global::System.Type[] { typeof(string), typeof(int), typeof(int), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.BitbucketEntityCollection<global::BitbucKit.Net.Api.Model.TwoZero.Workspace>>)func(Client, arguments)).ConfigureAwait(false);
            }
        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::RefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class BitbucKitNetRefitClientTwoZeroIUsersApi : global::BitbucKit.Net.Refit.Client.TwoZero.IUsersApi {
            /// <summary>
            /// Set once in the constructor and used by both lookups.
            /// </summary>
            private readonly global::Refit.IRequestBuilder requestBuilder;

            /// <summary>
            /// The HttpClient passed to each delegate call of this class.
            /// </summary>
            public global::System.Net.Http.HttpClient Client { get; }

            /// <summary>
            /// Stores both arguments without checks, as the other clients do.
            /// </summary>
            public BitbucKitNetRefitClientTwoZeroIUsersApi(
            global::System.Net.Http.HttpClient client,
            global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <summary>
            /// Two strings in, and a UserProfile out through the typed cast.
            /// </summary>
            public async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.UserProfile> Get(string userAgent, string user)
            {
                var arguments = new object[] { userAgent, user };
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new global::System.Type[] { typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.UserProfile>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Same two arguments as Get, but cast to Task&lt;string&gt;, so the profile arrives as
            /// unparsed text.
            /// </summary>
            public async global::System.Threading.Tasks.Task<string> GetJson(string userAgent, string user)
            {
                var arguments = new object[] { userAgent, user };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetJson", new global::System.Type[] { typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit path for Get. Calls through IUsersApi land here, and the body matches the
            /// public method.
            /// </summary>
            async global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.UserProfile> global::BitbucKit.Net.Refit.Client.TwoZero.IUsersApi.Get(string userAgent, string user)
            {
                var arguments = new object[] { userAgent, user };
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new global::System.Type[] { typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<global::BitbucKit.Net.Api.Model.TwoZero.UserProfile>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <summary>
            /// Explicit path for GetJson. It uses the two-string type list and returns text.
            /// </summary>
            async global::System.Threading.Tasks.Task<string> global::BitbucKit.Net.Refit.Client.TwoZero.IUsersApi.GetJson(string userAgent, string user)
            {
                var arguments = new object[] { userAgent, user };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetJson", new global::System.Type[] { typeof(string), typeof(string) });
                return await ((global::System.Threading.Tasks.Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }
        }
    }
}
#pragma warning restore 1591

/*
 * Implements the IBatch Put call by passing its arguments to a Refit request builder, which turns
 * the interface method's declared HTTP details into a function that sends the request over the
 * held HttpClient. Each Put packs the user agent and batch into an argument array, looks up that
 * function by method name and parameter types, calls it, and casts the returned task to a
 * BatchResponse task. The public Put and the explicit interface Put do the same work, each with
 * its own identical type array.
 */
#pragma warning disable
#nullable disable
namespace Refit.Implementation
{
    using global::System;
    using global::System.Net.Http;
    using global::System.Reflection;
    using global::System.Runtime.CompilerServices;
    using global::System.Threading.Tasks;
    using global::System.Linq;
    using static global::Refit.RequestBuilderImplementation;

    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::Atlassian.AnalyticsService.ClientRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static class Generated
    {
        /// <inheritdoc />
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Atlassian.AnalyticsService.ClientRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private class AtlassianAnalyticsServiceClientApiIBatch : global::Atlassian.AnalyticsService.Client.Api.IBatch
        {
            /// <inheritdoc />
            public HttpClient Client { get; }
            /// <summary>
            /// Builds the per-method request functions; it and Client are set only in the
            /// constructor and never reassigned.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <inheritdoc />
            public AtlassianAnalyticsServiceClientApiIBatch(HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <summary>
            /// These types pick which Put the builder resolves, and their order must match the
            /// arguments array built in Put.
            /// </summary>
            private static readonly Type[] putParameterTypes = new Type[] { typeof(string), typeof(global::Atlassian.AnalyticsService.Client.Model.Batch) };

            /// <inheritdoc />
            public async Task<global::Atlassian.AnalyticsService.Client.Model.BatchResponse> Put(string userAgent, global::Atlassian.AnalyticsService.Client.Model.Batch batch)
            {
                object[] arguments = new object[] { userAgent, batch };

                // The null means no generic type arguments are given for the method lookup.
                var func = requestBuilder.BuildRestResultFuncForMethod("Put", putParameterTypes, null);

                // The cast throws at run time if the function's task has a different result type;
                // ConfigureAwait(false) lets the continuation skip the caller's synchronization
                // context.
                return await ((Task<global::Atlassian.AnalyticsService.Client.Model.BatchResponse>) func(Client, arguments)).ConfigureAwait(false);
            }

            private static readonly Type[] explicitPutParameterTypes = new Type[] { typeof(string), typeof(global::Atlassian.AnalyticsService.Client.Model.Batch) };

            /// <inheritdoc />
            async Task<global::Atlassian.AnalyticsService.Client.Model.BatchResponse> global::Atlassian.AnalyticsService.Client.Api.IBatch.Put(string userAgent, global::Atlassian.AnalyticsService.Client.Model.Batch batch)
            {
                object[] arguments = new object[] { userAgent, batch };

                var func = requestBuilder.BuildRestResultFuncForMethod("Put", explicitPutParameterTypes, null);

                return await ((Task<global::Atlassian.AnalyticsService.Client.Model.BatchResponse>) func(Client, arguments)).ConfigureAwait(false);
            }
        }
    }
}
#pragma warning restore
#nullable enable

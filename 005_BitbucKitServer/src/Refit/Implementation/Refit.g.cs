#pragma warning disable
namespace Refit.Implementation {
    using System;
    using System.Net.Http;
    using Refit.Implementation;
    using System.Threading.Tasks;
    
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::RefitInternalGenerated.PreserveAttribute]
    [System.Reflection.Obfuscation(Exclude=true)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    static class Generated
    {
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::RefitInternalGenerated.PreserveAttribute]
        [System.Reflection.Obfuscation(Exclude=true)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        class BitbucKitServerNetRefitClientOneZeroIApplicationPropertiesApi : global::BitbucKitServer.Net.Refit.Client.OneZero.IApplicationPropertiesApi
        {
            public global::System.Net.Http.HttpClient Client { get; }
            readonly global::Refit.IRequestBuilder requestBuilder;
            
            public BitbucKitServerNetRefitClientOneZeroIApplicationPropertiesApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }
            
            
            
            public async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.ApplicationProperties> Get(string userAgent)
            {
                var arguments =  new object[] { userAgent };
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new Type[] { typeof(string) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.ApplicationProperties>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<string> GetJson(string userAgent)
            {
                var arguments =  new object[] { userAgent };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetJson", new Type[] { typeof(string) });
                return await ((Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.ApplicationProperties> global::BitbucKitServer.Net.Refit.Client.OneZero.IApplicationPropertiesApi.Get(string userAgent)
            {
                var arguments =  new object[] { userAgent };
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new Type[] { typeof(string) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.ApplicationProperties>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<string> global::BitbucKitServer.Net.Refit.Client.OneZero.IApplicationPropertiesApi.GetJson(string userAgent)
            {
                var arguments =  new object[] { userAgent };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetJson", new Type[] { typeof(string) });
                return await ((Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }
        }
        
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::RefitInternalGenerated.PreserveAttribute]
        [System.Reflection.Obfuscation(Exclude=true)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        class BitbucKitServerNetRefitClientOneZeroIReposApi : global::BitbucKitServer.Net.Refit.Client.OneZero.IReposApi
        {
            public global::System.Net.Http.HttpClient Client { get; }
            readonly global::Refit.IRequestBuilder requestBuilder;
            
            public BitbucKitServerNetRefitClientOneZeroIReposApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }
            
            
            
            public async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repositories> GetRepositories(string userAgent, string name, string projectname, string permission, string visibility, int limit, int start)
            {
                var arguments =  new object[] { userAgent, name, projectname, permission, visibility, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetRepositories", new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repositories>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<string> GetRepositoriesJson(string userAgent, string name, string projectname, string permission, string visibility, int limit, int start)
            {
                var arguments =  new object[] { userAgent, name, projectname, permission, visibility, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetRepositoriesJson", new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repositories> global::BitbucKitServer.Net.Refit.Client.OneZero.IReposApi.GetRepositories(string userAgent, string name, string projectname, string permission, string visibility, int limit, int start)
            {
                var arguments =  new object[] { userAgent, name, projectname, permission, visibility, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetRepositories", new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repositories>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<string> global::BitbucKitServer.Net.Refit.Client.OneZero.IReposApi.GetRepositoriesJson(string userAgent, string name, string projectname, string permission, string visibility, int limit, int start)
            {
                var arguments =  new object[] { userAgent, name, projectname, permission, visibility, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetRepositoriesJson", new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }
        }
        
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::RefitInternalGenerated.PreserveAttribute]
        [System.Reflection.Obfuscation(Exclude=true)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        class BitbucKitServerNetRefitClientOneZeroIUsersApi : global::BitbucKitServer.Net.Refit.Client.OneZero.IUsersApi
        {
            public global::System.Net.Http.HttpClient Client { get; }
            readonly global::Refit.IRequestBuilder requestBuilder;
            
            public BitbucKitServerNetRefitClientOneZeroIUsersApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }
            
            
            
            public async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.Users> Get(string userAgent, string filter, int limit, int start)
            {
                var arguments =  new object[] { userAgent, filter, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new Type[] { typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.Users>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<string> GetJson(string userAgent, string filter, int limit, int start)
            {
                var arguments =  new object[] { userAgent, filter, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetJson", new Type[] { typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.User> GetUser(string userAgent, string userSlug)
            {
                var arguments =  new object[] { userAgent, userSlug };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetUser", new Type[] { typeof(string), typeof(string) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.User>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.User> GetUserJson(string userAgent, string userSlug)
            {
                var arguments =  new object[] { userAgent, userSlug };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetUserJson", new Type[] { typeof(string), typeof(string) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.User>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repositories> GetUserRepositories(string userAgent, string userSlug, int limit, int start)
            {
                var arguments =  new object[] { userAgent, userSlug, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetUserRepositories", new Type[] { typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repositories>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<string> GetUserRepositoriesJson(string userAgent, string userSlug, int limit, int start)
            {
                var arguments =  new object[] { userAgent, userSlug, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetUserRepositoriesJson", new Type[] { typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repository> PostRepository(string userAgent, string userSlug, global::BitbucKitServer.Net.Api.Model.OneZero.Repository repository)
            {
                var arguments =  new object[] { userAgent, userSlug, repository };
                var func = requestBuilder.BuildRestResultFuncForMethod("PostRepository", new Type[] { typeof(string), typeof(string), typeof(global::BitbucKitServer.Net.Api.Model.OneZero.Repository) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repository>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.Users> global::BitbucKitServer.Net.Refit.Client.OneZero.IUsersApi.Get(string userAgent, string filter, int limit, int start)
            {
                var arguments =  new object[] { userAgent, filter, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new Type[] { typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.Users>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<string> global::BitbucKitServer.Net.Refit.Client.OneZero.IUsersApi.GetJson(string userAgent, string filter, int limit, int start)
            {
                var arguments =  new object[] { userAgent, filter, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetJson", new Type[] { typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.User> global::BitbucKitServer.Net.Refit.Client.OneZero.IUsersApi.GetUser(string userAgent, string userSlug)
            {
                var arguments =  new object[] { userAgent, userSlug };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetUser", new Type[] { typeof(string), typeof(string) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.User>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.User> global::BitbucKitServer.Net.Refit.Client.OneZero.IUsersApi.GetUserJson(string userAgent, string userSlug)
            {
                var arguments =  new object[] { userAgent, userSlug };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetUserJson", new Type[] { typeof(string), typeof(string) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.User>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repositories> global::BitbucKitServer.Net.Refit.Client.OneZero.IUsersApi.GetUserRepositories(string userAgent, string userSlug, int limit, int start)
            {
                var arguments =  new object[] { userAgent, userSlug, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetUserRepositories", new Type[] { typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repositories>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<string> global::BitbucKitServer.Net.Refit.Client.OneZero.IUsersApi.GetUserRepositoriesJson(string userAgent, string userSlug, int limit, int start)
            {
                var arguments =  new object[] { userAgent, userSlug, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetUserRepositoriesJson", new Type[] { typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repository> global::BitbucKitServer.Net.Refit.Client.OneZero.IUsersApi.PostRepository(string userAgent, string userSlug, global::BitbucKitServer.Net.Api.Model.OneZero.Repository repository)
            {
                var arguments =  new object[] { userAgent, userSlug, repository };
                var func = requestBuilder.BuildRestResultFuncForMethod("PostRepository", new Type[] { typeof(string), typeof(string), typeof(global::BitbucKitServer.Net.Api.Model.OneZero.Repository) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repository>)func(Client, arguments)).ConfigureAwait(false);
            }
        }
        
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::RefitInternalGenerated.PreserveAttribute]
        [System.Reflection.Obfuscation(Exclude=true)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        class BitbucKitServerNetRefitClientOneZeroIProjectsApi : global::BitbucKitServer.Net.Refit.Client.OneZero.IProjectsApi
        {
            public global::System.Net.Http.HttpClient Client { get; }
            readonly global::Refit.IRequestBuilder requestBuilder;
            
            public BitbucKitServerNetRefitClientOneZeroIProjectsApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }
            
            
            
            public async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.Projects> Get(string userAgent, int limit, int start)
            {
                var arguments =  new object[] { userAgent, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new Type[] { typeof(string), typeof(int), typeof(int) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.Projects>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<string> GetJson(string userAgent, int limit, int start)
            {
                var arguments =  new object[] { userAgent, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetJson", new Type[] { typeof(string), typeof(int), typeof(int) });
                return await ((Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repositories> GetRepositories(string userAgent, string projectKey, int limit, int start)
            {
                var arguments =  new object[] { userAgent, projectKey, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetRepositories", new Type[] { typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repositories>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<string> GetRepositoriesJson(string userAgent, string projectKey, int limit, int start)
            {
                var arguments =  new object[] { userAgent, projectKey, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetRepositoriesJson", new Type[] { typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repository> PostRepository(string userAgent, string projectKey, global::BitbucKitServer.Net.Api.Model.OneZero.Repository repository)
            {
                var arguments =  new object[] { userAgent, projectKey, repository };
                var func = requestBuilder.BuildRestResultFuncForMethod("PostRepository", new Type[] { typeof(string), typeof(string), typeof(global::BitbucKitServer.Net.Api.Model.OneZero.Repository) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repository>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.Projects> global::BitbucKitServer.Net.Refit.Client.OneZero.IProjectsApi.Get(string userAgent, int limit, int start)
            {
                var arguments =  new object[] { userAgent, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new Type[] { typeof(string), typeof(int), typeof(int) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.Projects>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<string> global::BitbucKitServer.Net.Refit.Client.OneZero.IProjectsApi.GetJson(string userAgent, int limit, int start)
            {
                var arguments =  new object[] { userAgent, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetJson", new Type[] { typeof(string), typeof(int), typeof(int) });
                return await ((Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repositories> global::BitbucKitServer.Net.Refit.Client.OneZero.IProjectsApi.GetRepositories(string userAgent, string projectKey, int limit, int start)
            {
                var arguments =  new object[] { userAgent, projectKey, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetRepositories", new Type[] { typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repositories>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<string> global::BitbucKitServer.Net.Refit.Client.OneZero.IProjectsApi.GetRepositoriesJson(string userAgent, string projectKey, int limit, int start)
            {
                var arguments =  new object[] { userAgent, projectKey, limit, start };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetRepositoriesJson", new Type[] { typeof(string), typeof(string), typeof(int), typeof(int) });
                return await ((Task<string>)func(Client, arguments)).ConfigureAwait(false);
            }
            
            
            
            async global::System.Threading.Tasks.Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repository> global::BitbucKitServer.Net.Refit.Client.OneZero.IProjectsApi.PostRepository(string userAgent, string projectKey, global::BitbucKitServer.Net.Api.Model.OneZero.Repository repository)
            {
                var arguments =  new object[] { userAgent, projectKey, repository };
                var func = requestBuilder.BuildRestResultFuncForMethod("PostRepository", new Type[] { typeof(string), typeof(string), typeof(global::BitbucKitServer.Net.Api.Model.OneZero.Repository) });
                return await ((Task<global::BitbucKitServer.Net.Api.Model.OneZero.Repository>)func(Client, arguments)).ConfigureAwait(false);
            }
        }
    }
}
#pragma warning restore

/*
 * Resolves type names read from serialized account data, for both SerializationBinder and
 * Json.NET's ISerializationBinder through the same two methods. Two names for the basic-auth
 * credentials and authentication scheme, in the assembly named by _basicAuthAssemblyName, are
 * redirected to the types in SourceTree.Api.Account.Basic. Every other name resolves by loading
 * the named assembly.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

using SourceTree.Api.Account.Basic;


namespace SourceTree.Accounts
{
    /// <summary>
    /// This binder allows for the Model assembly to be renamed. This was done as part of the move
    /// to Sourcetree.Api.Account.Basic
    /// </summary>
    public class AccountsSerializationBinder : SerializationBinder, Newtonsoft.Json.Serialization.ISerializationBinder
    {
        const string _basicAuthAssemblyName = "SourceTree.Api.Account";
        const string _basicAuthCredentials = "SourceTree.Model.BasicAuthCredentials";
        const string _basicAuthAuthenticationScheme = "SourceTree.Model.BasicAuthAuthenticationScheme";

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Blank names return null instead of a type.
            if (string.IsNullOrWhiteSpace(assemblyName) || string.IsNullOrWhiteSpace(typeName))
            {
                return null;
            }
            else if (assemblyName.Equals(_basicAuthAssemblyName) && typeName.Equals(_basicAuthCredentials))
                return typeof(SourceTree.Api.Account.Basic.BasicAuthCredentials);
            else if (assemblyName.Equals(_basicAuthAssemblyName) && typeName.Equals(_basicAuthAuthenticationScheme))
                return typeof(SourceTree.Api.Account.Basic.BasicAuthAuthenticationScheme);
            else
            {
                // Assembly.Load throws when the assembly cannot be found. GetType returns null for
                // an unknown type name in an assembly that was found.
                var loadedAssembly = Assembly.Load(assemblyName);
                return loadedAssembly.GetType(typeName);
            }
        }

        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            // Writes the simple assembly name, without version, culture or key, together with the
            // type's full name.
            assemblyName = serializedType.Assembly.GetName().Name;
            typeName = serializedType.FullName;
        }
    }
}

/*
 * A basic account whose HostInstance is a SimpleHostInstance built from its constructor arguments.
 * It is mutable and deletable, and it never counts as the default for its type.
 */
namespace SourceTree.Model
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Api.Host;

    [SuppressMessage(
         "ReSharper",
         "UnusedMember.Global",
         Justification = "Json.Net requires a default constructor to deserialise the account")]
    public class SimpleAccount : AbstractAccount, ISimpleAccount
    {
        public SimpleAccount(
            IUserCredentials credentials,
            string domain,
            string category,
            string baseUrl)
        {
            this.Credentials = credentials;
            // AbstractAccount derives Id and DisplayName from this host instance's Domain and Host
            // and from the credentials' username, so both depend on these constructor arguments.
            this.HostInstance = new SimpleHostInstance(baseUrl, domain, category);
        }

        public override object Clone()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The getter is fixed at false and assignments are discarded, including the value read
        /// from the "IsDefault" JSON property.
        /// </summary>
        public override bool IsDefaultForType
        {
            get => false;
            set { }
        }

        public override string TypeLabel => Localisation.Labels.AccountTypeSimple;

        public override bool IsMutable => true;
        public override bool IsDeletable => true;
    }
}

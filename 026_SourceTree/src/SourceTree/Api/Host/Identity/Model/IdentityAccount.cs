/*
 * Implements an identity account built from a host instance and user credentials. The
 * three-argument constructor chains to the four-argument one with authenticate set to true. Clone
 * rebuilds the account from cloned parts, and the account reports itself as neither mutable nor
 * deletable.
 */
namespace SourceTree.Api.Host.Identity.Model
{
    using System;
    using System.Linq.Expressions;
    using Localisation;
    using SourceTree.Model;

    public class IdentityAccount : AbstractAccount, IIdentityAccount
    {
        public IdentityAccount() : base()
        {

        }

        public IdentityAccount(IHostInstance hostInstance, IUserCredentials credentials, bool isDefaultForType) : this(hostInstance, credentials, isDefaultForType, true)
        {

        }

        public IdentityAccount(IHostInstance hostInstance, IUserCredentials credentials, bool isDefaultForType, bool authenticate) : base()
        {
            Require.ArgumentNotNull(() => hostInstance);
            HostInstance = hostInstance;

            Require.ArgumentNotNull(() => credentials);
            Credentials = credentials;

            IsDefaultForType = isDefaultForType;
            Authenticate = authenticate;
        }

        /// <summary>
        /// Copies the host instance and credentials by cloning them; both must implement
        /// ICloneable, or the casts throw InvalidCastException.
        /// </summary>
        public override object Clone()
        {
            return new IdentityAccount(
                (IHostInstance)((ICloneable)HostInstance).Clone(),
                (IUserCredentials)((ICloneable)Credentials).Clone(),
                IsDefaultForType,
                Authenticate);
        }

        public override bool IsDefaultForType { get; set; }

        public override string TypeLabel => Labels.AccountTypeIdentity;

        public override bool IsMutable => false;

        public override bool IsDeletable => false;

        /// <summary>
        /// Returns null when the host instance is not an IIdentityHostInstance, because the cast
        /// uses as.
        /// </summary>
        public IIdentityHostInstance IdentityHostInstance => HostInstance as IIdentityHostInstance;
    }
}

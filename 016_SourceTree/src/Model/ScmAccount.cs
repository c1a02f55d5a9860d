/*
 * Account bound to an SCM host instance, mutable and deletable, whose default-for-type flag is the
 * same value as IsDefaultScmAccount.
 */
using System;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Localisation;
using SourceTree.Shared;


namespace SourceTree.Model
{
	public class ScmAccount : AbstractAccount, IScmAccount
	{
	    /// <summary>
	    /// If HostInstance is not an IScmHostInstance, ScmHostInstance is null and reading this
	    /// throws.
	    /// </summary>
	    public string ProtocolName
	    {
	        get
	        {
	            switch (ScmHostInstance.Protocol) {
	                case Api.Host.Scm.Model.Protocol.SSH:
	                    return "SSH";
	                case Api.Host.Scm.Model.Protocol.HTTPS:
	                    return "HTTPS";
	                default:
	                    return string.Empty;
	            }
	        }
	    }

        /// <summary>
        /// Calls Clone on both the host instance and the credentials and keeps the default flag and
        /// the Authenticate setting.
        /// </summary>
        public override object Clone()
        {
            return new ScmAccount( (IHostInstance) HostInstance.Clone(), (IUserCredentials) Credentials.Clone(), IsDefaultScmAccount, Authenticate);
        }

        /// <summary>
        /// One shared instance from the parameterless constructor, so this class sets no host
        /// instance or credentials on it.
        /// </summary>
        private static ScmAccount _genericAccount = new ScmAccount();
        public static ScmAccount GenericAccount => _genericAccount;

        public ScmAccount()
		    : base()
        {
        }

		/// <summary>
		/// Callers using this overload get Authenticate set to true.
		/// </summary>
		public ScmAccount(IHostInstance hostInstance, IUserCredentials credentials, bool isDefaultScmAccount)
			: this(hostInstance, credentials, isDefaultScmAccount, true) {
		}

		/// <summary>
		/// The host instance and the credentials are each checked with Require.ArgumentNotNull
		/// before assignment.
		/// </summary>
		public ScmAccount(IHostInstance hostInstance, IUserCredentials credentials, bool isDefaultScmAccount, bool authenticate)
		{
			Require.ArgumentNotNull(() => hostInstance);
			this.HostInstance = hostInstance;

			Require.ArgumentNotNull(() => credentials);
			this.Credentials = credentials;

            this.IsDefaultScmAccount = isDefaultScmAccount;	
			this.Authenticate = authenticate;
		}

	    public IScmHostInstance ScmHostInstance => HostInstance as IScmHostInstance;

	    public bool IsDefaultScmAccount { get; set; }

		/// <summary>
		/// Reading or writing this goes straight to IsDefaultScmAccount, so the two never differ.
		/// </summary>
		public override bool IsDefaultForType
		{
			get => IsDefaultScmAccount;
            set => IsDefaultScmAccount = value;
        }

		public override string TypeLabel => Labels.Accounts;

		public override bool IsMutable => true;

		public override bool IsDeletable => true;
		
		public override string ToString() => DisplayName;
	}
}

/*
 * Model of one repository listed by a host, bound to the account that fetched it. Most settable
 * properties write through the base class's SetProperty; WebUrl, IconUrl and Language are set only
 * by the constructor. Derived text such as the first description line, the summary name and the
 * organisation path is recomputed on every read. Clone URL choice, equality, hashing and the
 * project link all reach through Account.HostInstance, so they throw when Account is null.
 */
using System;
using System.Text;
using Microsoft.Extensions.Logging;

using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Utils;

namespace SourceTree.Api.Host.Scm.Model
{
    public class HostedRepo : Notifier
    {
	    private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(HostedRepo));

		private bool   _isSelected;

		public bool IsSelected
		{
			get { return _isSelected; }
			set { SetProperty(ref _isSelected, value); }
		}

		private string _name;

		public string Name
		{
			get { return _name; }
			set { SetProperty(ref _name, value); }
		}

		private string _slug;

		public string Slug
		{
			get => _slug;
			set => SetProperty(ref _slug, value);
		}

		private string _project;

		public string Project
		{
			get { return _project; }
			set { SetProperty(ref _project, value); }
		}

		private string _group;

		public string Group
		{
			get { return _group; }
			set { SetProperty(ref _group, value); }
		}

		private string _owner;

		public string Owner
		{
			get { return _owner; }
			set { SetProperty(ref _owner, value); }
		}

        private string _description;

		public string Description
		{
			get { return _description; }
			set { SetProperty(ref _description, value); }
		}

		/// <summary>
		/// Cuts at the first CR or LF, so "Fix\r\nmore" gives "Fix"; a break at index 0 fails cr
		/// &gt; 0 and the whole description, leading break included, comes back.
		/// </summary>
		public string DescriptionFirstLine
		{
			get
			{
				if (Description == null) return null;
				
				int cr = Description.IndexOfAny(new [] {'\r', '\n'});
				if (cr > 0) return Description.Substring(0, cr);
				return Description;
			}
		}

		/// <summary>
		/// Owner label precedence is Project, then Group, then Owner, picked by null check only: an
		/// empty Project still wins and then yields just DisplayName. With Project null, Group
		/// "team" and Name "app" the result is "team / app".
		/// </summary>
		public string SummaryName
		{
			get
			{
				string ownerName = null;
				if (Project != null) ownerName = Project;
				else if (Group != null) ownerName = Group;
				else ownerName = Owner;

				if (!String.IsNullOrEmpty(ownerName))
					return $"{ownerName} / {DisplayName}";

				return DisplayName;
			}
		}
		
		/// <summary>
		/// Starts from the host's display name and appends Group, then Project, each only when
		/// non-empty: host "H" with Group "g" and no Project gives "H / g".
		/// </summary>
		public string RepoOrgPath
		{
		    get
		    {
		        var sb = new StringBuilder(HostTypeName);
		        if (!String.IsNullOrEmpty(Group))
		        {
		            sb.Append(" / ");
		            sb.Append(Group);
		        }
		        if (!String.IsNullOrEmpty(Project))
		        {
		            sb.Append(" / ");
		            sb.Append(Project);
		        }
		        return sb.ToString();
		    }
		}

		private bool _isPrivate;

		public bool IsPrivate
		{
			get { return _isPrivate; }
			set { SetProperty(ref _isPrivate, value); }
		}

        private string _scmId;
        public string ScmId
        {
            get { return _scmId; }
            set { SetProperty(ref _scmId, value); }
        }
		
		private string _remoteName;
		
		public string RemoteName
		{
			get { return _remoteName; }
			set { SetProperty(ref _remoteName, value); }
		}

        private string _displayName;
        public string DisplayName
        {
            // With no display name given, the repository name is shown.
            get { return _displayName ?? _name; }
            set { SetProperty(ref _displayName, value); }
        }

        private string _webUrl;
        public string WebUrl
        {
            get { return _webUrl; }
        }		
		
        private string _httpsCloneUrl;
        public string HttpsCloneUrl
        {
            get => _httpsCloneUrl;
            set => SetProperty(ref _httpsCloneUrl, value);
        }

        private string _sshCloneUrl;
        public string SshCloneUrl
        {
            get { return _sshCloneUrl; }
            set { SetProperty(ref _sshCloneUrl, value); }
        }

		public string HostTypeName => Account.HostInstance.Host.DisplayName;

		private string _iconUrl;

		public string IconUrl => _iconUrl;

	    private string _language;

	    public string Language => _language;
		public bool HasValidIcon => !string.IsNullOrEmpty(IconUrl);

	    private IAccount _account;

	    public IAccount Account
	    {
	        get { return _account; }
	        set { SetProperty(ref _account, value); }
	    }

        public IScmHostInstance ScmHostInstance => Account.HostInstance as IScmHostInstance;

	    public HostedRepo(IAccount acc, string name, string slug, string scmId, string remoteName, string webUrl, string httpsUrl, 
            string sshUrl, string owner, string project, string group, string desc, bool isPrivate, string displayName = null, string iconURL = null, string language = null)
        {
            _account = acc;
	        _name = name;
	        _slug = slug;
            _scmId = scmId;
		    _remoteName = remoteName;
			_description = desc;
			_isPrivate = isPrivate;
			_displayName = displayName;
			_webUrl = webUrl;
			_httpsCloneUrl = httpsUrl;
			_sshCloneUrl = sshUrl;
			_owner = owner;
			_group = group;
			_project = project;
			_iconUrl = iconURL;
			_language = language;
		}


		/// <summary>
		/// If the account's host instance is not an IScmHostInstance, this logs and returns an
		/// empty string instead of throwing; otherwise HTTPS picks HttpsCloneUrl and any other
		/// protocol picks SshCloneUrl.
		/// </summary>
		public string GetCloneUrl()
		{
			if (!(Account.HostInstance is IScmHostInstance scmHostInstance))
			{
				Logger.LogError("Account associated with HostedRepo does not contain an ScmHostInstance, instead = [{0}]", Account.HostInstance.GetType().ToString());
				return string.Empty;
			}
			return ScmHostInstance.Protocol == Protocol.HTTPS ? HttpsCloneUrl : SshCloneUrl;
		}

		/// <summary>
		/// Equal means the same account instance by reference, the same host display name, and
		/// ordinal-equal Owner, Slug and Group; Name, display name, URLs and IsSelected are
		/// ignored.
		/// </summary>
		public override bool Equals(object obj) 
		{
			HostedRepo other = obj as HostedRepo;
			if (other == null)
				return false;

			return 
				ReferenceEquals(other.Account, Account) && 
				other.HostTypeName.Equals(HostTypeName) && 
				string.Equals(other.Owner, Owner) && 
                string.Equals(other.Slug, Slug) && 
				string.Equals(other.Group, Group);
        }

		/// <summary>
		/// Joins the host display name twice (once directly, once via HostTypeName) with Owner,
		/// Slug and Group, with nulls joining as empty; the account instance is left out, so repos
		/// that are equal still hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return (Account.HostInstance.Host.DisplayName + HostTypeName + Owner + Slug + Group).GetHashCode();
		}

		/// <summary>
		/// CloneUrl follows GetCloneUrl and so depends on the instance's protocol; ProjectUrl and
		/// AvatarUrl come from constructor-only fields.
		/// </summary>
		public RepositoryRemoteProjectLink GetRemoteProjectLink()
		{
			return new RepositoryRemoteProjectLink
            {
				BaseUrl = Account.HostInstance.BaseUrl,
				AccountId = Account.Id,
				Identifier = "",
				RemoteName = RemoteName,
				Username = Account.Credentials.Username,
				CloneUrl = GetCloneUrl(),
				ProjectUrl = _webUrl,
				AvatarUrl =  _iconUrl
			};
		}
    }
}

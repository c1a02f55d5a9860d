/*
 * Holds the OAuth 2.0 settings for one Bitbucket host instance: endpoint paths, callback URL,
 * consumer key and secret, and scopes. Every value is read once in the constructor from the
 * configuration manager, with a built-in default for each setting, and the result is logged.
 * ToString reports only whether the consumer key and secret are the default or custom values,
 * never the values themselves.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Extensions.Logging;
using SourceTree.Api.Account.OAuth.TwoZero;
using SourceTree.Api.Host;
using SourceTree.Configuration;
using SourceTree.Logging;

namespace SourceTree.Host.Bitbucket
{
    public class BitbucketOAuthConfiguration : IOAuthTwoZeroOAuthConfiguration
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(BitbucketOAuthConfiguration));

        /// <summary>
        /// The setting names are public while the matching defaults stay private.
        /// </summary>
        public const string DefaultConsumerKeySettingName = "BitbucketOAuthConsumerKey";
        private const string DefaultConsumerKey = "YOUR_OAUTH_CONSUMER_KEY";
        
        public const string DefaultConsumerSecretSettingName = "BitbucketOAuthConsumerSecret";
        private const string DefaultConsumerSecret = "YOUR_OAUTH_CONSUMER_SECRET";
        
        public const string DefaultScopesSettingName = "BitbucketOAuthScopes";
        /// <summary>
        /// With the empty default, the Split below returns one empty element, so Scopes then holds
        /// a single empty string rather than nothing.
        /// </summary>
        private const string DefaultScopes = "";
        
        public const string DefaultCallbackUrlSettingName = "BitbucketOAuthCallbackUrl";
        
        // MUST match the redirect URI registered in the Bitbucket OAuth consumer settings
        const string DefaultCallbackUrl = "http://localhost:34106/";

        public BitbucketOAuthConfiguration(IHostInstance hostInstance, IConfigurationManager configurationManager)
        {
            Require.ArgumentNotNull(() => hostInstance);
            Require.ArgumentNotNull(() => configurationManager);

            // Domain is set to the whole base URL, not to the host's domain.
            BaseUri = hostInstance.BaseUrl;
            Domain = BaseUri;
            // Both endpoint paths are fixed here and cannot be changed through configuration.
            AuthorizeUri = "/site/oauth2/authorize";
            TokenUri = "/site/oauth2/access_token";
            // Each lookup passes the setting name, its default and a predicate that returns true
            // for null or whitespace values.
            CallbackUri = configurationManager.GetSettingValue(DefaultCallbackUrlSettingName, DefaultCallbackUrl, v =>
            {
                if (string.IsNullOrWhiteSpace(v))
                {
                    return true;
                }
                return false;
            });
            ConsumerSecret = configurationManager.GetSettingValue(DefaultConsumerSecretSettingName, DefaultConsumerSecret, v=>
            {
                if (string.IsNullOrWhiteSpace(v))
                {
                    return true;
                }
                return false;    
            });
            ConsumerKey = configurationManager.GetSettingValue(DefaultConsumerKeySettingName, DefaultConsumerKey, v => {
                if (string.IsNullOrWhiteSpace(v))
                {
                    return true;
                }
                return false;    
            });
            Scopes = configurationManager.GetSettingValue(DefaultScopesSettingName, DefaultScopes, v => {
                if (string.IsNullOrWhiteSpace(v))
                {
                    return true;
                }
                return false;    
            }).Split(new []{','});
            
            // Logging goes through ToString, so this line shows whether the key and secret are
            // default or custom but never their contents.
            Logger.LogDebug("OAuth configuration [{0}]", ToString());
        }

        public string AuthorizeUri { get; }

        public string TokenUri { get; }

        public string ConsumerKey { get; }
        
        public string ConsumerSecret { get; }

        public string Domain { get; }

        public IEnumerable<string> Scopes { get; }

        public string BaseUri { get; }

        public string CallbackUri { get; }

        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.AppendFormat("Domain [{0}] BaseUri [{1}] Callback [{2}] Scopes [{3}]", Domain, BaseUri, CallbackUri, string.Join(",", Scopes));
            // Compared with the default constant and printed as Default or Custom, so the consumer
            // key itself stays out of the text.
            builder.AppendFormat(" ConsumerKey [{0}]", DefaultConsumerKey.Equals(ConsumerKey) ? "Default" : "Custom");
            builder.AppendFormat(" ConsumerSecret [{0}]", DefaultConsumerSecret.Equals(ConsumerSecret) ? "Default" : "Custom");

            return builder.ToString();
        }
    }
}

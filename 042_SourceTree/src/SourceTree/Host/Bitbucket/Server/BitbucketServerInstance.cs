/*
 * Represents one SCM host instance and reports where a user's credentials for it may be stored.
 * SecretCategories gives two categories, and SecretKeysWithCategories gives, for one user, two
 * category/key pairs. One pair comes from GitCredentialManagerHelper and one from the base key
 * generator, both built from the same username and BaseUrl. The constructors only forward to the
 * base.
 */
using System;
using System.Collections.Generic;

using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Authentication;

namespace SourceTree.Host.Bitbucket.Server {
    public class BitbucketServerInstance : ScmHostInstance {
        public BitbucketServerInstance () { }

        /// <summary>
        /// AbsoluteUri throws InvalidOperationException for a relative Uri, so baseUri must be
        /// absolute here.
        /// </summary>
        public BitbucketServerInstance ( IHost host,
                                          Uri      baseUri,
                                          Protocol protocol ) : base ( host,
                                                                       baseUri.AbsoluteUri,
                                                                       protocol ) { }

        public BitbucketServerInstance ( IHost   host,
                                          string  baseUri,
                                          Protocol protocol ) : base ( host,
                                                                       baseUri,
                                                                       protocol ) { }

        /// <summary>
        /// The order is fixed, with the credential manager pair first and the base pair second. A
        /// null or empty username goes unchanged to both generators.
        /// </summary>
        public override IEnumerable< Tuple< string, string > > SecretKeysWithCategories ( string username ) {
            var result = new List< Tuple< string, string > > () {
                                                                    GitCredentialManagerHelper.GenerateCredentialsCategoryAndKey ( username,
                                                                                                                                   BaseUrl ),
                                                                    base.GenerateCredentialsCategoryAndKey ( username,
                                                                                                             BaseUrl )
                                                                };

            return result;
        }

        /// <summary>
        /// There is one category for each key source in SecretKeysWithCategories, listed in the
        /// same order.
        /// </summary>
        public override IEnumerable< string > SecretCategories() {
            var result = new List< string > () {
                                                   GitCredentialManagerHelper.WindowsCredentialManagerCategory,
                                                   RestCredentialsCategory
                                               };

            return result;
        }
    }
}

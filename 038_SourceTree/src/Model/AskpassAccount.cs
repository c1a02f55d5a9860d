/*
 * A SimpleAccount built from a key string. An optional leading "category:" part becomes the
 * title-cased category and is stripped to form the base URL. It also drives the type label. For
 * example, key "sourcetree-svc:u@h" gives category "Sourcetree-Svc", base URL "u@h" and label
 * "Svc". Key must not be null, because the base-constructor arguments call key.Contains.
 */
namespace SourceTree.Model
{
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    [SuppressMessage(
        "ReSharper",
        "UnusedMember.Global",
        Justification = "Json.Net requires a default constructor to deserialise the account")]
    public class AskpassAccount : SimpleAccount
    {
        private string _overrideId = null;

        private string _displayTypeLabel = "";

        public AskpassAccount(
            IUserCredentials credentials,
            string domain,
            string key,
            CultureInfo cultureInfo)
            : base(credentials, domain, GetCategory(key, cultureInfo), GetBaseUrl(key, GetCategory(key, cultureInfo)))
        {
            // Restore original, non-split domain value
            if (!key.Contains("@"))
            {
                // Without an "@" the key holds no user part. Id then returns the given domain
                // unchanged instead of the composed username@domain form.
                this._overrideId = domain;
            }

            this.SetDisplayTypeLabel(key, cultureInfo);
        }

        private static string GetBaseUrl(string key, string category)
        {
            // Prefix matching ignores case, so the title-cased category still strips the original
            // lowercase prefix. When there is no colon, the category is null and the whole key is
            // returned.
            var prefix = category + ":";

            if (string.IsNullOrWhiteSpace(category)
                || !key.StartsWith(prefix, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return key;
            }

            return key.Substring(prefix.Length);
        }

        private static string GetCategory(string key, CultureInfo cultureInfo)
        {
            string category = null;

            if (key.Contains(":"))
            {
                category = key.Substring(0, key.IndexOf(":"));
                var ti = cultureInfo.TextInfo;
                // ToTitleCase follows the supplied culture, so the same key can give different
                // categories under different cultures.
                category = ti.ToTitleCase(category);
            }

            return category;
        }

        public override string Id
        {
            get
            {
                // A whitespace-only override falls back to the base Id.
                if (!string.IsNullOrWhiteSpace(this._overrideId))
                {
                    return this._overrideId;
                }

                return base.Id;
            }
        }

        /// <summary>
        /// When the key has no colon, the label stays empty and the result begins with a space.
        /// </summary>
        public override string TypeLabel => $"{this._displayTypeLabel} {Localisation.Labels.AccountTypeAskpass}";

        public override bool IsMutable => true;

        private void SetDisplayTypeLabel(string key, CultureInfo cultureInfo)
        {
            if (key.Contains(":"))
            {
                var forDisplay = key.Substring(0, key.IndexOf(":"));
                // This test is case-sensitive. Given "sourcetree-svc", the split on '-' picks
                // "svc", so the label becomes "Svc"; any further dash-separated parts are dropped.
                if (forDisplay.StartsWith("sourcetree"))
                {
                    var prefixSplit = forDisplay.Split('-');
                    if (prefixSplit.Length > 1)
                    {
                        forDisplay = prefixSplit[1];
                    }
                }

                var ti = cultureInfo.TextInfo;
                this._displayTypeLabel = ti.ToTitleCase(forDisplay);
            }
        }
    }
}

/*
 * Deployment environments; StringEnumConverter writes the EnumMember strings for Properties.Env.
 */
using System.Runtime.Serialization;

namespace Atlassian.AnalyticsService.Client.Model
{
    public enum EnvType
    {
        [EnumMember(Value = "local")] Local,
        [EnumMember(Value = "dev")] Dev,
        [EnumMember(Value = "staging")] Staging,
        [EnumMember(Value = "prod")] Prod
    }
}

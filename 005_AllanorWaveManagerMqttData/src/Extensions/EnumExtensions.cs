using System.Reflection;
using Allanor.WaveManager.MqttData.Attributes;
using Allanor.WaveManager.MqttData.Enums;

namespace Allanor.WaveManager.MqttData.Extensions
{
    /// <summary>
    /// Reads the ActionDataAttribute placed on an enum member.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Allows to get the policy setup on an enum value
        /// </summary>
        /// <param name="enm">given enum value</param>
        /// <returns>Type of data given for the enum value advertised by its ActionDataAttribute</returns>
        public static EActionDataPolicy GetActionDataPolicy(this Enum enm)
        {
            // If the value is not a named member, or the enum has flags, ToString gives no single
            // member name, so no member is found and Required is returned.
            MemberInfo? memberInfo = enm.GetType().GetMember(enm.ToString()).FirstOrDefault();
            ActionDataAttribute? attribute = memberInfo?.GetCustomAttribute<ActionDataAttribute>();

            // If no policy found, data is considered required for the given action
            if (attribute == null)
            {
                return EActionDataPolicy.Required;
            }
            return (attribute).DataPolicy;
        }
    }
}

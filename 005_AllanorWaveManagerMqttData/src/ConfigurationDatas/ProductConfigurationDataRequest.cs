/*
 * Supplies a list of expected configuration item names, and an attribute that attaches such a name
 * to an enum member. EnumExtensions.GetProductConfigurationDataRequest reads that name back by
 * reflection.
 */
using Allanor.WaveManager.MqttData.Actions;
using Allanor.WaveManager.MqttData.Enums;
using System.Reflection;

namespace Allanor.WaveManager.MqttData.ConfigurationDatas
{
    public class ProductConfigurationDataRequest
    {
        public List<string>? ExpectedConfigurationData { get; set; }
    }


    /// <summary>
    /// The primary constructor parameter only seeds the property initializer, and the property can
    /// still be reassigned afterwards.
    /// </summary>
    public class ProductConfigurationDataRequestAttribute(string someProperty) : Attribute
    {
        public string? ProductConfigurationStateRequestItem { get; set; } = someProperty;
    }


    public static class EnumExtensions
    {
        public static string GetProductConfigurationDataRequest(this Enum enm)
        {
            // The lookup goes through the member whose name matches ToString. A value with no
            // named member, such as (EProductConfigurationComponents)3, prints as "3" and matches
            // nothing, so FirstOrDefault yields null.
            var memberInfo = enm.GetType().GetMember(enm.ToString()).FirstOrDefault();
            var attribute = memberInfo?.GetCustomAttribute<ProductConfigurationDataRequestAttribute>();
            // A missing member or a missing attribute both give an empty string, never null.
            return attribute?.ProductConfigurationStateRequestItem??"";
        }

    }
}

using Allanor.WaveManager.Shared.Enums;
using System.ComponentModel;
using System.Reflection;

namespace Allanor.WaveManager.Shared.Extensions
{
    /// <summary>
    /// Reads display metadata off enum members by reflection and maps description text back to a
    /// member. Each reader finds the member whose name equals the value's ToString and takes one
    /// attribute from it. It falls back to a fixed default when the member or attribute is missing.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// A combined flags value or an undefined number prints as text that names no member, so it
        /// yields the empty string, just like a member without Description.
        /// </summary>
        public static string GetDescription(this Enum enm)
        {
            var memInfo = enm.GetType().GetMember(enm.ToString());
            var attribute = memInfo.FirstOrDefault()?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? "";
        }

        /// <summary>
        /// A member with a Description matches only by that text; one without matches by its name.
        /// The first match wins, and no match returns default(T), which is the zero value for an
        /// enum type, not null.
        /// </summary>
        public static T? GetValueFromDescription<T>(this string description) where T : Enum
        {
            var type = typeof(T);
            foreach (var field in type.GetFields())
            {
                var attribute = System.Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
                if (attribute != null)
                {
                    if (attribute.Description == description)
                        return (T?)field.GetValue(null);
                }
                else
                {
                    if (field.Name == description)
                        return (T?)field.GetValue(null);
                }
            }
            return default;
        }

        public static string GetChannelWidthNumber(this Enum enm)
        {
            var memInfo = enm.GetType().GetMember(enm.ToString());
            var attribute = memInfo.FirstOrDefault()?.GetCustomAttribute<ChannelWidthAttribute>();
            return attribute?.ChannelWidthNumber ?? "";
        }

        public static string GetDashboardColumnGrid(this Enum enm)
        {
            var memInfo = enm.GetType().GetMember(enm.ToString());
            var attribute = memInfo.FirstOrDefault()?.GetCustomAttribute<DashboardColumnGridAttribute>();
            // Without the attribute the column value is "4", not empty.
            return attribute?.DashboardColumnGrid ?? "4";
        }

        public static string GetDashboardView(this Enum enm)
        {
            var memInfo = enm.GetType().GetMember(enm.ToString());
            var attribute = memInfo.FirstOrDefault()?.GetCustomAttribute<DashboardViewAttribute>();
            return attribute?.DashboardView ?? "";
        }

        public static string GetTypedBigDataColor(this Enum enm)
        {
            var memInfo = enm.GetType().GetMember(enm.ToString());
            var attribute = memInfo.FirstOrDefault()?.GetCustomAttribute<TypedBigDataColorAttribute>();
            return attribute?.TypedBigDataColor ?? "";
        }

        public static Version GetMinVersion(this Enum enm)
        {
            var memInfo = enm.GetType().GetMember(enm.ToString());
            var attribute = memInfo.FirstOrDefault()?.GetCustomAttribute<MinVersionAttribute>();
            return attribute?.MinVersion ?? new Version(0, 0, 0, 0);
        }
    }
}

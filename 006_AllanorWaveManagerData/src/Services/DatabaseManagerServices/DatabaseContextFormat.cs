/*
 * Reads the string stored in a DatabaseContextFormatAttribute on an enum member, using reflection.
 */
using System.Reflection;

namespace Allanor.WaveManager.Data.Services.DatabaseManagerServices;

public class DatabaseContextFormatAttribute : Attribute
{
    public String DatabaseContextFormat { get; set; }

    public DatabaseContextFormatAttribute(string someProperty)
    {
        DatabaseContextFormat = someProperty;
    }
}

public static class EnumExtensions
{
    public static string GetDatabaseContextFormat(this Enum enm)
    {
        // GetMember looks up by name, so an undefined value (ToString gives its number) or a
        // combined flags value finds no member and yields the empty string.
        var member = enm.GetType().GetMember(enm.ToString()).FirstOrDefault();

        var attribute = member?.GetCustomAttribute<DatabaseContextFormatAttribute>();

        return attribute?.DatabaseContextFormat ?? "";
    }
}

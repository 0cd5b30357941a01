/*
 * Fields a user search can target, with each Description giving its display label. No member has
 * value 5.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Client.Components.SettingComponents;

public enum EUserResearchField
{
    [Description("None")]
    None = 0,

    [Description("Username (email)")]
    UserName = 1,

    [Description("First name")]
    FirstName = 2,

    [Description("Last name")]
    LastName = 3,

    [Description("Phone number")]
    PhoneNumber = 4,

    [Description("Company name")]
    CompanyName = 6,

    [Description("Role")]
    Role = 7
}

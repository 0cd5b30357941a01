/*
 * Fields the user list can be searched by, with None as the zero default. No member has the value
 * 5, and CompanyName is 6.
 */
using Microsoft.AspNetCore.Components;
using System.ComponentModel;

namespace Allanor.WaveManager.Client.Pages;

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

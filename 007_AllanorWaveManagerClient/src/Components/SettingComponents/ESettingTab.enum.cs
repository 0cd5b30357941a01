/*
 * Settings tabs, with None as the default zero value.
 */
namespace Allanor.WaveManager.Client.Components.SettingComponents;

public enum ESettingTab
{
    None,
    Preference,
    Collect,
    Discovery,
    Command,
    Group,
    Dashboard,
    Alarm,
    Notification,
    User,
    License,
    Database
}

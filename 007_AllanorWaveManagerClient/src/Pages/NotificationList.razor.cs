/*
 * Fields the notification list can be searched by. ProductId is 0, so it is the default value.
 */
using Microsoft.AspNetCore.Components;
using Blazored.Modal;
using System.ComponentModel;

namespace Allanor.WaveManager.Client.Pages;

public enum ENotificationResearchField
{
    [Description("Product Id ")]
    ProductId = 0,
    [Description("Alarm Type ")]
    AlarmType = 1,
    [Description("Trigger Date Time")]
    TriggerDateTime = 2,

}

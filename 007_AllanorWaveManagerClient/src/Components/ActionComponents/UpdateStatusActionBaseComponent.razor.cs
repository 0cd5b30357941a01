/*
 * Lists the status update actions. None is 0, so an unset field of this type reads as None.
 */
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using System.ComponentModel;

namespace Allanor.WaveManager.Client.Components.ActionComponents;

public enum EUpdateStatusActionType
{
    [Description("")]
    None = 0,
    [Description("Activate")]
    Activate = 1,
    [Description("Desactivate")]
    Desactivate = 2
}

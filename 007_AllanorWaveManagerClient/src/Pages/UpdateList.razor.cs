/*
 * Fields the update list can be searched by. They are numbered 0 to 3, so ProductId is the default
 * value of an unset field.
 */
using Allanor.WaveManager.Shared.Enums;
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using System.ComponentModel;

namespace Allanor.WaveManager.Client.Pages;

public enum EUpdateResearchField
{
    [Description("Product Id ")]
    ProductId = 0,
    [Description("Operation Type ")]
    OperationType = 1,
    [Description("Status")]
    Status = 2,
    [Description("UserName")]
    UserName = 3
}

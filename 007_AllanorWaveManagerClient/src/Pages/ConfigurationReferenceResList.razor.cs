/*
 * Fields the reference configuration list can be searched by. They are numbered 0 to 3, so
 * ProductId is the default value.
 */
using Allanor.WaveManager.Shared.Enums;
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using System.ComponentModel;

namespace Allanor.WaveManager.Client.Pages;

public enum EReferenceConfigurationResearchField
{
    [Description("Product Id")]
    ProductId = 0,
    [Description("Product Model")]
    ProductModel = 1,
    [Description("Type ")]
    Type = 2,
    [Description("Download Date Time")]
    DownloadDateTime = 3
}

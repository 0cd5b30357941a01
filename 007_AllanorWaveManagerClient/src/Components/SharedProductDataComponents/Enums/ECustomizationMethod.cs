/*
 * Ways product data can be customized: not at all, by manual editing, or by CSV import.
 */
namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.Enums;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

public enum ECustomizationMethod
{
    [Description("None")]
    None = 0,
    [Description("Edit manually")]
    Manual = 1,
    [Description("Import from CSV")]
    Csv = 2
}

/*
 * An abstract WMComponentBase subclass declaring the same three boolean Blazor parameters for
 * edition, selection and increment. It can only be used through a subclass, which receives these
 * flags from its parent's markup.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components.Forms;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents;

public abstract class BaseProductItemDataComponent : WMComponentBase
{
    #region Parameters

    [Parameter] public bool IsEditionActivated { get; set; }
    [Parameter] public bool IsSelectionActivated { get; set; }
    [Parameter] public bool IsIncrementActivated { get; set; }

    #endregion

}

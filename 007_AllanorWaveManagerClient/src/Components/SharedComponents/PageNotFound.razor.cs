/*
 * Redirects every visit to this component to the site root during initialization, using
 * client-side navigation that adds a history entry.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
  public class PageNotFound : ComponentBase
  {
    #region Injections
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    #endregion

    protected override void OnInitialized()
    {
      Navigation.NavigateTo("/", false, false);
    }

  }
}

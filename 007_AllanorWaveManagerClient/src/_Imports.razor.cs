/*
 * Declares an injectable IJSRuntime property and an Execute method that does nothing.
 */
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client
{
    public class _Imports
    {
        [Microsoft.AspNetCore.Components.Inject] private IJSRuntime JSRuntime { get; set; }

        protected void Execute()
        { }
    }
}

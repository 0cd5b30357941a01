/*
 * A filter tag whose Value holds an ESnrState as a number; it matches clients by that state and
 * shows the state's description.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;
using Allanor.WaveManager.Client.Components.WiFiViewComponents.ViewModels;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.WiFiViewComponents.FilterTags
{
    public class AssociatedClientStateFilterTag: FilterTag
    {
        public AssociatedClientStateFilterTag(string value) : base("AssociatedClientStateFilterTag","SnrState", "State", value) { }
        public override bool WhereRequest<T>(object associatedClient)
        {
            // True only for an AssociatedClientVM whose SnrState equals the parsed number; a
            // non-numeric Value matches nothing.
            return associatedClient is AssociatedClientVM && int.TryParse(Value, out var result) && result == (int)((AssociatedClientVM)associatedClient).SnrState;
        }
        public override string GetDescription() 
        { 
            // A non-numeric Value shows as an empty description.
            if (!int.TryParse(Value, out var result)) return string.Empty;
            return ((ESnrState)result).GetDescription() ; 
        } 
    }
}

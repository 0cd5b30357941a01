/*
 * Sets up the product search by filling the inherited filter tag list with one tag per searchable
 * product field and choosing the model tag as the starting tag. It then loads the stored display
 * filters and runs the base initialization. GetFilterTagPath supplies the namespace where the
 * product tag types live.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;
using Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags;
using Allanor.WaveManager.Client.Components.SearchComponents;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents;

public class ProductSearchComponent : SearchComponent
{
    [Inject]
    private IStringLocalizer<ProductSearchComponent> _localize { get; set; }

    #region Life Cycle

    protected override void OnInitialized()
    {
        _filterTags.Add(new ProductIdFilterTag(string.Empty));
        _filterTags.Add(new ProductModelFilterTag(string.Empty));
        _filterTags.Add(new ProductHostnameFilterTag(string.Empty));
        _filterTags.Add(new ProductDescriptionFilterTag(string.Empty));
        _filterTags.Add(new ProductIPAdressFilterTag(string.Empty));
        _filterTags.Add(new ProductSerialNumberFilterTag(string.Empty));
        // The state, configuration state, license level and role tags start with a preset value
        // instead of an empty string, and each is flagged HasEnumFixedValue.
        _filterTags.Add(new ProductStateFilterTag(1.ToString()) { HasEnumFixedValue = true });
        _filterTags.Add(new ProductConfigurationStateFilterTag(1.ToString()) { HasEnumFixedValue = true });
        _filterTags.Add(new ProductLicenseLevelFilterTag(3.ToString()) { HasEnumFixedValue = true });
        _filterTags.Add(new ProductRoleFilterTag(2.ToString()) { HasEnumFixedValue = true });
        _filterTags.Add(new ProductFirmwareVersionFilterTag(string.Empty));

        _currentFilterTag = new ProductModelFilterTag(string.Empty);

        // Called only after the tag list and the current tag are both in place.
        LoadStoredDisplayFilters();
        base.OnInitialized();
    }
    #endregion

    #region Internal Methods
    protected override string GetFilterTagPath()
    {
        // This string equals the namespace imported above for the tag types, so moving or renaming
        // that namespace means updating it by hand.
        return "Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags";
    }
    #endregion
}

/*
 * Builds a list of serial numbers to associate with groups, then sends them to the server in one
 * batch request and shows a status for each row. Rows come either from manual entry or from a CSV
 * import, and both paths fill the shared `_productAssociationUpdateVM.ProductAssociationVMs` list.
 * The import runs in stages: read the file, parse it, check each row's format, reject duplicate
 * serial numbers, match group names to groups, then load each group's template and apply the CSV
 * customizations. Any failing stage clears the list and the file name and shows every error in a
 * modal dialog. The association request is built only from selected rows, and each server response
 * is matched back to its row by serial number.
 */
using Allanor.WaveManager.Client.Components.ProductAssociationComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.CsvTools;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.Enums;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Allanor.WaveManager.Client.Helpers;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DeploymentManagers;
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.ProductAssociationComponents;

public partial class AwsProductAssociationComponent : BaseProductAssociationComponent
{
    [Inject]
    private IStringLocalizer<AwsProductAssociationComponent> _localize { get; set; } = null!;
    [Inject]
    private GroupService _groupService { get; set; } = null!;
    [Inject]
    private ReferenceConfigurationService _referenceConfigurationService { get; set; } = null!;
    [Inject]
    private IDeploymentManager _deploymentManager { get; set; } = null!;
    [Inject]
    private IModalService _modalService { get; set; } = null!;
    [Inject]
    private IToastService _toastService { get; set; } = null!;
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;
    /// <summary>
    /// Holds the name of the imported CSV file. `ResetDataState` clears it, so it is empty after a
    /// failed import or a deselected file.
    /// </summary>
    private string _selectedFileName = string.Empty;

    /// <summary>
    /// Reports this concrete component type through the base class contract.
    /// </summary>
    public override Type GetAssociationComponentType() => typeof(AwsProductAssociationComponent);


    /// <summary>
    /// An async void event handler, so the try block must catch every failure from building the
    /// request or calling the server. If form validation fails, nothing is sent and the method only
    /// resets the progress flag. When automatic license activation is on, every request gets a
    /// license request built from the same shared level, duration and renewal settings; when it is
    /// off, each request's license request is null.
    /// </summary>
    public override async void OnAssociateSerialNumbersClicked()
    {
        if ( _editContext.Validate() )
        {
            if ( _productAssociationUpdateVM.ProductAssociationVMs.Any(p => p.IsSelected) )
            {
                try
                {
                    // The flag is raised and the UI re-rendered before the server call is awaited,
                    // so the in-progress state shows during the request.
                    _isProductAssociationOperationInProgess = true;
                    StateHasChanged();

                    var selectedProductAssociationVMs = _productAssociationUpdateVM.ProductAssociationVMs.Where(p => p.IsSelected);

                    if ( selectedProductAssociationVMs != null && selectedProductAssociationVMs.Any() )
                    {
                        var multipleProductAssociationRequest = new MultipleProductAssociationRequestDTO
                        {
                            Requests = selectedProductAssociationVMs.Select(p => new ProductAssociationRequestDTO
                            {
                                SerialNumber = p.SerialNumber,
                                GroupId = p.GroupId,
                                CustomizationData = p.CustomizationData,
                                CustomizationVersion = p.CustomizationVersion,
                                LicenseRequest = !_productAssociationUpdateVM.IsAutomaticLicenseActivationEnabled
                                        ? null
                                        : new LicenseRequestDTO
                                        {
                                            Level = _productAssociationUpdateVM.LicenseLevel,
                                            DurationMonths = _productAssociationUpdateVM.LicenseDurationMonths,
                                            AutomaticRenewalState = _productAssociationUpdateVM.AutomaticLicenseRenewalState,
                                        }
                            }).ToArray()
                        };

                        // The batch request carries one entry per selected row. Its response is
                        // mapped back onto the rows by serial number below.
                        var productAssociationResponse = await this._productService.AssociateMultipleProductsAPI(multipleProductAssociationRequest);

                        if ( productAssociationResponse != null )
                        {
                            // If a response's serial number matches no row, it is ignored.
                            // Associated maps to the success color, PreAssociated to the warning
                            // color, and any other status shows the server's error message in the
                            // error color.
                            productAssociationResponse.Responses.ToList().ForEach(response =>
                            {
                                var productAssociationVM = _productAssociationUpdateVM.ProductAssociationVMs
                                    .FirstOrDefault(p => p.SerialNumber == response.SerialNumber);

                                if ( productAssociationVM != null )
                                {

                                    if ( response.AssociationStatus == EProductAssociationStatus.Associated )
                                    {
                                        productAssociationVM.StateDetails = "The product is well associated";
                                        productAssociationVM.StateColor = PRODUCT_ASSOCIATION_SUCCESS_COLOR;
                                    }
                                    else if ( response.AssociationStatus == EProductAssociationStatus.PreAssociated )
                                    {
                                        productAssociationVM.StateDetails = "The product is pre-associated";
                                        productAssociationVM.StateColor = PRODUCT_ASSOCIATION_WARNING_COLOR;
                                    }
                                    else
                                    {
                                        productAssociationVM.StateDetails = response.ErrorMessage;
                                        productAssociationVM.StateColor = PRODUCT_ASSOCIATION_ERROR_COLOR;
                                    }
                                }
                            });
                        }
                        else
                        {
                            // A null response means no result came back, so only selected rows get
                            // the localized failure text. Their StateColor is left as it was.
                            _productAssociationUpdateVM.ProductAssociationVMs.ForEach(productUpdateVM =>
                            {
                                if ( productUpdateVM.IsSelected )
                                {
                                    productUpdateVM.StateDetails = _localize["Cannot send the product association request to the server..."].Value;
                                }
                            });
                        }

                        StateHasChanged();
                    }
                }
                catch ( Exception ex )
                {
                    // The exception message is joined into the localizer key, so the key changes
                    // with each error text.
                    _toastService.ShowError(_localize["An error has occured, error " + ex.Message]);
                }
            }
            else
            {
                _toastService.ShowWarning(_localize["Please select at least one serial number"]);
            }
        }

        // This runs on every path: failed validation, an empty selection, success and caught
        // exceptions. The progress flag therefore never stays raised.
        _isProductAssociationOperationInProgess = false;
        StateHasChanged();
    }

    /// <summary>
    /// The trimmed serial number is used for both the duplicate check and the stored value. An
    /// entry that is already listed is ignored with no message. The input box is cleared in every
    /// case, including invalid input.
    /// </summary>
    public void OnAddSerialNumberClicked(MouseEventArgs args)
    {
        if ( !SerialNumberHelper.IsValidSerialNumber(_selectedSerialNumber) )
        {
            _toastService.ShowError("Invalid serial number " + _selectedSerialNumber);
        }
        else if ( !_productAssociationUpdateVM.ProductAssociationVMs.Any(p => p.SerialNumber == _selectedSerialNumber.Trim()) )
        {
            _productAssociationUpdateVM.ProductAssociationVMs.Add(new ProductAssociationVM
            {
                SerialNumber = _selectedSerialNumber.Trim(),
                IsSelected = true
            });
        }

        _selectedSerialNumber = string.Empty;
    }

    /// <summary>
    /// Every early return still reaches the finally block, so the UI re-renders whichever way the
    /// import ends. The list is cleared before parsing starts, so a failed import leaves it empty
    /// instead of keeping earlier rows.
    /// </summary>
    public async Task OnFileSelected(InputFileChangeEventArgs e)
    {
        // An empty selection is treated as "no file" and clears any earlier import.
        IBrowserFile? file = e.FileCount > 0 ? e.File : null;

        if ( file == null )
        {
            ResetDataState();

            return;
        }

        try
        {
            _productAssociationUpdateVM.ProductAssociationVMs.Clear();
            _selectedFileName = file.Name;

            // Passing the file's own size as the limit lets files larger than the default
            // `OpenReadStream` maximum be read instead of throwing.
            using var stream = file.OpenReadStream(file.Size);
            using var reader = new StreamReader(stream);
            var content = await reader.ReadToEndAsync();

            // A parse failure may come without error text. In that case the modal opens with an
            // empty global error list.
            var (isValid, customizationRows, error) = CsvCustomizationRow.TryToGetCsvCustomizationRows(content, true);

            if ( !isValid || customizationRows == null )
            {
                var csvImportResult = new CsvValidationResult();

                if ( !string.IsNullOrWhiteSpace(error) )
                {
                    csvImportResult.GlobalErrors.Add(error);
                }

                await HandleImportErrorsAsync(csvImportResult);

                return;
            }

            var validationResult = new CsvValidationResult();

            // The formatting errors of all invalid rows go into one result, so the user sees every
            // bad line at once. The import stops before any group lookup.
            var invalidRows = customizationRows
                .Where(r => !r.IsValid)
                .SelectMany(r => r.FormattingErrors);

            validationResult.CsvLineErrors.AddRange(invalidRows);

            if ( !validationResult.IsValid )
            {
                await HandleImportErrorsAsync(validationResult);

                return;
            }

            // Serial numbers are compared exactly, so "A1" and "a1" are not duplicates. GroupBy
            // also puts null serial numbers together, so two rows without one count as duplicated.
            var duplicatedParentSerialNumber = customizationRows
                .GroupBy(r => r.SerialNumber)
                .Any(g => g.Count() > 1);

            if ( duplicatedParentSerialNumber )
            {
                var duplicatedRow = new CsvValidationResult();
                duplicatedRow.GlobalErrors.Add("One or more serial numbers are duplicated");

                await HandleImportErrorsAsync(duplicatedRow);

                return;
            }

            // The same validation result collects "group not found" errors. Rows with such errors
            // are left out of the resolved list.
            var resolvedCustomizationRows = await MatchCustomizationRowsWithGroupsAsync(customizationRows, validationResult);

            if ( !validationResult.IsValid )
            {
                await HandleImportErrorsAsync(validationResult);

                return;
            }

            // Template and customization errors are added to the same result. Only rows that pass
            // every check become association rows.
            var productAssociationVMs = await ProcessTemplatesAndApplyCustomizationsAsync(resolvedCustomizationRows, validationResult);

            if ( !validationResult.IsValid )
            {
                await HandleImportErrorsAsync(validationResult);

                return;
            }

            // Reached only when every stage passed. It adds to the list that was emptied at the
            // start of the import.
            _productAssociationUpdateVM.ProductAssociationVMs.AddRange(productAssociationVMs);
        }
        catch ( Exception ex )
        {
            // Read, parse, lookup and template fetch failures end here. The list stays cleared,
            // but `_selectedFileName` keeps the name set above.
            _toastService.ShowError(_localize["Cannot read file, error " + ex.Message]);
        }
        finally
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// Collects the distinct non-blank group names and fetches all matching groups in one service
    /// call. They are indexed case-insensitively by name, so rows naming "Paris" and "paris" both
    /// resolve to the same group. If the service returns two groups whose names differ only by
    /// case, ToDictionary throws and the caller's catch handles it. The result is ordered by group
    /// name key, not by CSV line order.
    /// </summary>
    private async Task<List<ResolvedCustomizationRow>> MatchCustomizationRowsWithGroupsAsync(
     List<CsvCustomizationRow> customizationRows,
     CsvValidationResult validationResult)
    {
        var resolvedRows = new List<ResolvedCustomizationRow>(customizationRows.Count);
        var uniqueGroupNames = customizationRows
            .Where(r => !string.IsNullOrWhiteSpace(r.GroupName))
            .Select(r => r.GroupName!).Distinct()
            .ToList();

        var groupsLookup = (await _groupService.GetFilteredItemsAsync(g => uniqueGroupNames.Contains(g.Name)))
            .ToDictionary(g => g.Name, g => g, StringComparer.OrdinalIgnoreCase);

        // Whitespace-only names count as blank, so those rows get no group, group id or template.
        foreach ( var group in customizationRows.GroupBy(r => r.GroupName) )
        {
            if ( string.IsNullOrWhiteSpace(group.Key) )
            {
                // Auto-matching: no group name → no group, no template
                resolvedRows.AddRange(group.Select(r =>
                    new ResolvedCustomizationRow(r, null, null, null)));
            }
            else if ( groupsLookup.TryGetValue(group.Key, out var matchedGroup) )
            {
                // Manual matching: group found
                resolvedRows.AddRange(group.Select(r =>
                    new ResolvedCustomizationRow(r, matchedGroup.Name, matchedGroup.Id, matchedGroup.ReferenceConfigurationTemplateId)));
            }
            else
            {
                // Manual matching: group not found → error
                foreach ( var invalidRow in group )
                {
                    // Each row of an unknown group gets its own line error. The rows themselves
                    // are dropped.
                    validationResult.CsvLineErrors.Add(
                        invalidRow.GetError(_localize["The group " + group.Key + " is not found"]));
                }
            }
        }

        return resolvedRows;
    }

    /// <summary>
    /// Groups the rows by template id and fetches each distinct template in parallel. Each template
    /// group is then handled one of three ways. With no template id, or no customizable data, the
    /// rows go through the fallback path. Otherwise the rows are applied to a CSV-mode customizable
    /// data model built from the template. If that application fails, its line errors are recorded
    /// and the whole group is skipped.
    /// </summary>
    private async Task<List<ProductAssociationVM>> ProcessTemplatesAndApplyCustomizationsAsync(
    List<ResolvedCustomizationRow> resolvedCustomizationRows,
    CsvValidationResult validationResult)
    {
        var associations = new List<ProductAssociationVM>();

        var groupedByTemplate = resolvedCustomizationRows.GroupBy(r => r.TemplateId).ToList();

        var templateIds = groupedByTemplate
            .Where(g => g.Key.HasValue)
            .Select(g => g.Key!.Value)
            .Distinct()
            .ToList();

        // Fetch all templates 
        var templateTasks = templateIds.ToDictionary(id => id, id => _referenceConfigurationService.GetReferenceConfigurationTemplateAPI(id));
        // If any fetch faults, this await throws to OnFileSelected's catch. Otherwise every task
        // has finished, so reading Result below cannot block.
        await Task.WhenAll(templateTasks.Values);

        var templateLookup = templateTasks.ToDictionary(t => t.Key, t => t.Value.Result);

        // Apply customizations 
        foreach ( var templateGroup in groupedByTemplate )
        {
            var templateId = templateGroup.Key;

            if ( templateId == null )
            {
                HandleFallbackCustomizationRows(templateGroup, associations, validationResult,
                    _localize["No template is specified for the group"]);

                continue;
            }

            // Every non-null key was fetched above, so this lookup always finds an entry, although
            // its value may be null.
            var template = templateLookup[templateId.Value];

            if ( template?.CustomizableData == null )
            {
                HandleFallbackCustomizationRows(templateGroup, associations, validationResult,
                    _localize["No customizable data is specified for the group"]);

                continue;
            }

            var customizableProductDataVM = CustomizableProductDataVM
                .MapCustomizableProductData(template.CustomizableData, true, true, ECustomizationMethod.Csv, null);

            var customizationRowsInGroup = templateGroup.Select(g => g.CustomizationRow).ToList();

            var customizationImportResult = customizableProductDataVM.TryToApplyCsvCustomizationRows(customizationRowsInGroup, _localize);

            if ( !customizationImportResult.IsValid )
            {
                validationResult.CsvLineErrors.AddRange(customizationImportResult.Result.CsvLineErrors);

                continue;
            }

            // Associate customizations with products 
            var resolvedBySerialNumber = templateGroup
                .Where(r => !string.IsNullOrEmpty(r.CustomizationRow.SerialNumber))
                .GroupBy(r => r.CustomizationRow.SerialNumber!)
                .ToDictionary(g => g.Key, g => g.First());

            // A customized product is kept only if its serial number maps back to a row of this
            // group. Others are dropped without an error. Every kept row gets the same fixed
            // customization version string.
            foreach ( var productCustomizationVM in customizationImportResult.CustomizableProductDataVMs )
            {
                if ( !string.IsNullOrEmpty(productCustomizationVM.SerialNumber)
                    && resolvedBySerialNumber.TryGetValue(productCustomizationVM.SerialNumber, out var resolved) )
                {
                    associations.Add(new ProductAssociationVM
                    {
                        IsSelected = true,
                        SerialNumber = productCustomizationVM.SerialNumber,
                        GroupId = resolved.GroupId,
                        GroupName = resolved.GroupName,
                        CustomizationData = CustomizableProductDataVM.BuildCustomizationUpdateRequestDTO(productCustomizationVM),
                        CustomizationVersion = "Version 1.0"
                    });
                }
            }
        }

        return associations;
    }

    /// <summary>
    /// A row with customization values cannot be applied without a template, so it becomes an error
    /// made of the prefix plus the group name. For a row with no group, the name is blank and the
    /// message ends with a space. A row without values becomes a selected association carrying only
    /// its group, and a null serial number becomes an empty string.
    /// </summary>
    private void HandleFallbackCustomizationRows(
    IEnumerable<ResolvedCustomizationRow> resolvedCustomizationRows,
    List<ProductAssociationVM> associations,
    CsvValidationResult validationResult,
    string errorMessagePrefix)
    {
        foreach ( var resolved in resolvedCustomizationRows )
        {
            if ( resolved.CustomizationRow.HasCustomizationValues )
            {
                validationResult.CsvLineErrors.Add($"{errorMessagePrefix} {resolved.GroupName}");
            }
            else
            {
                associations.Add(new ProductAssociationVM
                {
                    IsSelected = true,
                    SerialNumber = resolved.CustomizationRow.SerialNumber ?? string.Empty,
                    GroupId = resolved.GroupId,
                    GroupName = resolved.GroupName
                });
            }
        }
    }

    /// <summary>
    /// The data is cleared before the modal opens, so no partial rows show behind it. Awaiting the
    /// modal's Result keeps the import from finishing until the user dismisses the dialog.
    /// </summary>
    private async Task HandleImportErrorsAsync(object result)
    {
        ResetDataState();
        var title = _localize["CSV import errors"];
        var parameters = new ModalParameters()
            .Add("Result", result);

        var modal = _modalService.Show<CsvImportErrorComponent>(title, parameters);

        await modal.Result;
    }

    /// <summary>
    /// Does not re-render by itself. OnFileSelected's finally block does that for the import paths.
    /// </summary>
    private void ResetDataState()
    {
        _productAssociationUpdateVM.ProductAssociationVMs.Clear();
        _selectedFileName = string.Empty;
    }

    /// <summary>
    /// Copies the grid's select-all state onto every row, selecting or deselecting the whole list
    /// at once.
    /// </summary>
    private void OnSelectAllClicked()
    {
        _productAssociationUpdateVM.ProductAssociationVMs.ForEach(pa => pa.IsSelected = _sortingGrid.IsAllSelected);
        StateHasChanged();
    }

    /// <summary>
    /// Pairs a parsed CSV row with its resolved group name, group id and template id. All three
    /// stay null when the row names no group.
    /// </summary>
    public sealed record ResolvedCustomizationRow(
    CsvCustomizationRow CustomizationRow,
    string? GroupName = null,
    int? GroupId = null,
    int? TemplateId = null);
}

/*
 * Supplies the local variant of a product license update screen on top of
 * BaseProductLicenseUpdateComponent. The base class provides the edit context, the row view
 * models, the product service, the submit handler and the IsForActivation flag; this class adds
 * request building and markup. Rows are drawn as a table with a selection checkbox, the product
 * id, the current level with its icon, and a result cell. ActivateSelectedProductLicensesAsync
 * packs the selected ids into one batch request, sends it through the API and hands the response
 * back to the base.
 */
using Allanor.WaveManager.Client.Components.LicenseComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.LicenseComponents;

public class LocalProductLicenseUpdateComponent : BaseProductLicenseUpdateComponent
{
    [Inject]
    protected IStringLocalizer<LocalProductLicenseUpdateComponent> _localize { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    /// <summary>
    /// Builds one ActivateProductLicenseRequestDTO per id, setting only ProductId. For example, ids
    /// "A" and "B" give a two-element Requests array sent in one call. Ids are not deduplicated,
    /// and an empty sequence still sends a request with an empty array.
    /// </summary>
    protected override async Task ActivateSelectedProductLicensesAsync(IEnumerable<string> selectedProductLicenseIds)
    {
        // Prépare la requête
        ActivateMultipleProductLicensesRequestDTO request = new ActivateMultipleProductLicensesRequestDTO()
        {
            Requests = selectedProductLicenseIds.Select(pId => new ActivateProductLicenseRequestDTO()
            {
                ProductId = pId,
            }).ToArray()
        };
        // Envoi la requête : API
        HandleProductLicenseUpdateResponse(await _productService.ActivateMultipleProductLicensesAPI(request));
    }

    /// <summary>
    /// Overrides the base member so it reports this concrete component type.
    /// </summary>
    public override Type GetProductLicenseUpdateComponentType() => typeof(LocalProductLicenseUpdateComponent);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without an edit context only a spinner is drawn; the early return keeps the two branches
        // exclusive.
        if (_editContext != null)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddComponentParameter(1, nameof(EditForm.EditContext), _editContext);
            // OnSubmit, unlike OnValidSubmit, makes EditForm call HandleValidSubmit on every
            // submit without validating first, so any validation is up to that handler.
            builder.AddComponentParameter(2, nameof(EditForm.OnSubmit), EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            builder.AddComponentParameter(3, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
            return;
        }

        // En attente des données
        builder.OpenComponent<SpinnerComponent>(4);
        builder.CloseComponent();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(10);
        builder.CloseComponent();
        builder.OpenComponent<ValidationSummary>(11);
        builder.CloseComponent();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "container p-0 overflow-auto");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "tablecontainer mt-3");

        builder.OpenElement(16, "table");
        builder.AddAttribute(17, "class", "table table-sm m-0");

        // En-tête
        builder.OpenElement(18, "thead");
        builder.AddAttribute(19, "class", "table-light no-wrap text-truncate");
        builder.OpenElement(20, "tr");
        builder.AddMarkupContent(21, "<th></th>");
        builder.OpenElement(22, "th");
        builder.AddContent(23, _localize["Product Id"]);
        builder.CloseElement();
        builder.OpenElement(24, "th");
        builder.AddContent(25, _localize["Old License Level"]);
        builder.CloseElement();
        builder.OpenElement(26, "th");
        builder.AddContent(27, _localize["Result"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Lignes
        builder.OpenElement(28, "tbody");
        builder.AddAttribute(29, "class", "text-truncate");
        // Every row reuses sequence numbers 30 to 47. That is expected, since sequence numbers
        // identify code positions, not rows.
        foreach (ProductLicenseVM productLicenseVM in _productLicenseVMs)
        {
            builder.OpenElement(30, "tr");

            builder.OpenElement(31, "td");
            builder.AddAttribute(32, "align", "center");
            builder.OpenElement(33, "input");
            builder.AddAttribute(34, "type", "checkbox");
            builder.AddAttribute(35, "checked", BindConverter.FormatValue(productLicenseVM.IsSelected));
            // The binder writes the new checkbox state straight into the row's IsSelected. The
            // foreach variable is fresh on each iteration, so each lambda updates its own row.
            builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => productLicenseVM.IsSelected = value, productLicenseVM.IsSelected));
            // Tells the renderer that onchange updates checked, so its stored value follows what
            // the browser already shows and the next diff does not reset the box.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(37, "td");
            builder.AddContent(38, productLicenseVM.ProductId);
            builder.CloseElement();

            builder.OpenElement(39, "td");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "my-1 d-flex align-items-center");
            builder.OpenElement(42, "i");
            // LevelIcon supplies CSS classes and me-2 adds spacing before the level text;
            // aria-hidden keeps screen readers from reading the icon.
            builder.AddAttribute(43, "class", productLicenseVM.LevelIcon + " me-2");
            builder.AddAttribute(44, "aria-hidden", "true");
            builder.CloseElement();
            builder.AddContent(45, productLicenseVM.Level);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(46, "td");
            // Result stays empty until something sets it on the row view model.
            builder.AddContent(47, productLicenseVM.Result);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Bouton de validation
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "mt-3 d-flex justify-content-center");
        builder.OpenElement(50, "button");
        builder.AddAttribute(51, "class", "btn btn-primary");
        builder.AddAttribute(52, "type", "submit");
        // IsForActivation true shows Update and false shows Deactivate; either way the button
        // submits the EditForm.
        builder.AddContent(53, IsForActivation ? _localize["Update"] : _localize["Deactivate"]);
        builder.CloseElement();
        builder.CloseElement();
    }
}

/*
 * Shows a form for resetting selected products to factory settings, optionally at a chosen time,
 * and sends one request for the whole selection. Initialization creates the view model and an
 * EditContext over it. Until the EditContext exists the component renders only a spinner; after
 * that it renders the form. In the form, the date-time picker writes into the view model and each
 * row's checkbox toggles IsSelected on an entry of _productUpdateVMs. IsUpdateConfirmedAsync asks
 * the user through a modal dialog. SendUpdateRequests gathers the selected product ids and the UTC
 * time into one DTO and passes the service reply to HandleCreationResponses.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Shared.DTO.Updates;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.UpdateComponents;

/// <summary>
/// Class used to upddate products to the factory configuration
/// </summary>
public class ResetToFactoryUpdateComponent : BaseUpdateComponent
{
    #region injected services

    [Inject]
    IJSRuntime JSRuntime { get; set; } = default!;

    /// <summary>
    /// Filled in by Blazor dependency injection; SendUpdateRequests dereferences it with the
    /// null-forgiving operator, so it relies on this being set.
    /// </summary>
    [Inject]
    private ResetToFactoryUpdateService? _resetToFactoryUpdateService { get; set; }
    #endregion
    #region private Members
    /// <summary>
    /// Reset to factory update View Model
    /// </summary>
    private ResetToFactoryUpdateVM? _resetToFactoryUpdateVM;

    /// <summary>
    /// Css class of the columns hidden on small screens
    /// </summary>
    private const string ResponsiveCellClass = "d-none d-md-table-cell align-self-center";
    #endregion
    #region Component Lifecycle Methods 
    /// <summary>
    /// Component initilization
    /// </summary>
    protected async override Task OnInitializedAsync()
    {
        base.OnInitializedAsync();
        // The view model must exist before the EditContext, because the EditContext wraps this
        // exact instance and validation reads its annotations. BuildRenderTree keeps showing the
        // spinner while _editContext is still null.
        _resetToFactoryUpdateVM = new ResetToFactoryUpdateVM(_localize);
        _editContext = new EditContext(_resetToFactoryUpdateVM);
    }
    #endregion

    #region public methods
    /// <summary>
    /// Ask user to confirm update factory request
    /// </summary>
    /// <returns>True if update can take place</returns>
    public async override Task<bool> IsUpdateConfirmedAsync()
    {
        // The confirmation dialog reads its message from the "Text" parameter.
        ModalParameters parameters = new ModalParameters();
        parameters.Add("Text", _localize["This action will reset all settings to factory values for the selected product(s). Do you want to continue?"].Value);
        var result = await _modalService.Show<ConfirmationComponent>(_localize["Reset to factory update"], parameters).Result;
        // Only an explicit confirmation counts. A null result, a cancelled dialog or any data
        // other than the string "OKResult" all yield false, so closing the dialog without choosing
        // also blocks the update.
        return result is not null && !result.Cancelled && result.Data?.ToString() == "OKResult";
    }
    /// <summary>
    /// Perfom update
    /// </summary>
    public async override Task SendUpdateRequests()
    {
        MultipleUpdateRequestDTO updateRequestDTO;
        // The query is deferred, so the ToArray call below reads IsSelected at send time. If
        // nothing is ticked, ProductIds is an empty array.
        var updateProductIdsQuery = from productUpdateVM in _productUpdateVMs where productUpdateVM.IsSelected select productUpdateVM.ProductId;

        // A null PredictedDateTime stays null through the ?. operator. Otherwise ToUniversalTime
        // treats a Local or Unspecified value as local time, so 14:00 entered at UTC+2 is sent as
        // 12:00 UTC.
        updateRequestDTO = new MultipleUpdateRequestDTO()
        {
            ProductIds = updateProductIdsQuery.ToArray(),
            PredictedDateTime_Utc = _resetToFactoryUpdateVM!.PredictedDateTime?.ToUniversalTime()
        };

        // A single API call covers every selected product, and its responses go to the shared
        // handler.
        HandleCreationResponses(await _resetToFactoryUpdateService!.CreateResetToFactoryUpdatesAPI(updateRequestDTO));
    }
    #endregion

    #region rendering
    /// <summary>
    /// Renders the update form, or a spinner while the form is not ready
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_editContext is null)
        {
            builder.OpenComponent<SpinnerComponent>(99);
            builder.CloseComponent();
            return;
        }

        // Sequence numbers are fixed per source position and drive the renderer's diffing. They
        // must stay constant and unique within this method, never computed at run time.
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "EditContext", _editContext);
        // OnSubmit is used rather than OnValidSubmit, so EditForm does not validate the model
        // before invoking HandleValidSubmit.
        builder.AddComponentParameter(2, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        // The EditContext passed to the child content is ignored; the content is always built by
        // BuildFormContent.
        builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => BuildFormContent(formBuilder)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the content of the update form
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder builder)
    {
        // The validator picks up the cascaded EditContext and applies the view model's data
        // annotations; the summary below lists the resulting messages.
        builder.OpenComponent<DataAnnotationsValidator>(4);
        builder.CloseComponent();
        builder.OpenComponent<ValidationSummary>(6);
        builder.CloseComponent();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "container p-0 overflow-auto");

        builder.OpenElement(10, "fieldset");
        builder.AddAttribute(11, "class", "form-fieldset");
        builder.OpenElement(12, "legend");
        builder.AddAttribute(13, "class", "w-auto h4");
        builder.AddContent(14, _localize["Application mode"].Value);
        builder.CloseElement();
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "form-row m-2");
        builder.OpenComponent<UpdateDateTimeComponent>(18);
        // Each change from the picker is stored straight into the view model. The value is not
        // passed back to the picker, so the picker keeps its own state.
        builder.AddComponentParameter(19, "OnPredictedDateTimeChanged",
            EventCallback.Factory.Create<DateTime?>(this, (DateTime? dateTime) => { _resetToFactoryUpdateVM!.PredictedDateTime = dateTime; }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "mt-2");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "overflow-auto");
        builder.AddAttribute(25, "style", "max-height: 450px");
        builder.OpenElement(26, "table");
        builder.AddAttribute(27, "class", "table table-hover");

        builder.OpenElement(28, "thead");
        builder.AddAttribute(29, "class", "table-light no-wrap text-truncate");
        builder.OpenElement(30, "tr");
        builder.AddMarkupContent(31, "<th></th>");
        builder.OpenElement(32, "th");
        builder.AddContent(33, _localize["Hostname"].Value);
        builder.CloseElement();
        builder.OpenElement(35, "th");
        builder.AddAttribute(36, "class", ResponsiveCellClass);
        builder.AddContent(37, _localize["Product Id"].Value);
        builder.CloseElement();
        builder.OpenElement(39, "th");
        builder.AddAttribute(40, "class", ResponsiveCellClass);
        builder.AddContent(41, _localize["Serial Number"].Value);
        builder.CloseElement();
        builder.OpenElement(43, "th");
        builder.AddContent(44, _localize["IPV4 Address"].Value);
        builder.CloseElement();
        builder.OpenElement(46, "th");
        builder.AddAttribute(47, "class", ResponsiveCellClass);
        builder.AddContent(48, _localize["Firmware"].Value);
        builder.CloseElement();
        builder.OpenElement(50, "th");
        builder.AddAttribute(51, "class", ResponsiveCellClass);
        builder.AddContent(52, _localize["Description"].Value);
        builder.CloseElement();
        builder.OpenElement(54, "th");
        builder.AddContent(55, _localize["Result"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(57, "tbody");
        builder.AddAttribute(58, "class", "text-truncate");
        // Every row reuses the same sequence numbers and no key is set, so rows are matched to
        // their previous render by position.
        foreach (var productUpdateVM in _productUpdateVMs)
        {
            builder.OpenElement(59, "tr");
            // The row colour follows the product's update state, so it refreshes whenever State
            // changes and the component re-renders.
            builder.AddAttribute(60, "style", "color:" + GetFrontColor(productUpdateVM.State));

            builder.OpenElement(61, "td");
            builder.AddAttribute(62, "align", "center");
            builder.OpenElement(63, "input");
            builder.AddAttribute(64, "type", "checkbox");
            // These three calls are a hand-written two-way binding. The checked attribute is
            // formatted from IsSelected, and the binder writes the new value back on change.
            builder.AddAttribute(65, "checked", BindConverter.FormatValue(productUpdateVM.IsSelected));
            builder.AddAttribute(66, "onchange",
                EventCallback.Factory.CreateBinder(this, (bool value) => { productUpdateVM.IsSelected = value; }, productUpdateVM.IsSelected));
            // Tells the renderer that the onchange handler updates "checked", so it treats the
            // browser's checkbox state as current and avoids overwriting it on the next diff.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(68, "td");
            builder.AddContent(69, productUpdateVM.Hostname);
            builder.CloseElement();
            builder.OpenElement(71, "td");
            builder.AddAttribute(72, "class", ResponsiveCellClass);
            builder.AddContent(73, productUpdateVM.ProductId);
            builder.CloseElement();
            builder.OpenElement(75, "td");
            builder.AddAttribute(76, "class", ResponsiveCellClass);
            builder.AddContent(77, productUpdateVM.SerialNumber);
            builder.CloseElement();
            builder.OpenElement(79, "td");
            builder.AddContent(80, productUpdateVM.IPAddress);
            builder.CloseElement();
            builder.OpenElement(82, "td");
            builder.AddAttribute(83, "class", ResponsiveCellClass);
            builder.AddContent(84, productUpdateVM.FirmwareVersion);
            builder.CloseElement();
            builder.OpenElement(86, "td");
            builder.AddAttribute(87, "class", ResponsiveCellClass);
            builder.AddContent(88, productUpdateVM.Description);
            builder.CloseElement();
            builder.OpenElement(90, "td");
            // StateDetails fills the Result column, which shows per-product feedback after a
            // request.
            builder.AddContent(91, productUpdateVM.StateDetails);
            builder.CloseElement();

            builder.CloseElement();
        }
        // The closing calls run in reverse order of opening: tbody, table, the scrolling div, the
        // mt-2 div, and finally the container div opened at the top of the form.
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "class", "mt-3 d-flex justify-content-center");
        builder.OpenElement(95, "button");
        builder.AddAttribute(96, "class", "btn btn-primary");
        // As a submit button inside the EditForm, this fires the form's OnSubmit callback rather
        // than a click handler.
        builder.AddAttribute(97, "type", "submit");
        builder.AddContent(98, _localize["Start"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }
    #endregion
}

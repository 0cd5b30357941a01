/*
 * Renders a collapsible card holding a license request form, and sends the entered data to support
 * either as a mailto link or as a downloaded text file. On initialization it builds the view model
 * and its EditContext, reads the subject and support address from configuration, and asks the
 * license service for the machine identifier that fills a read-only field. The submit button and
 * the download button both validate the same EditContext and then share
 * GetFormattedLicenseRequestBody. That method also fetches the current license status, so each
 * send makes a fresh service call. The render tree is built by hand, and AddTextField emits the
 * repeated field markup inside regions.
 */
using Allanor.WaveManager.Client.Components.LicenseComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.LicenseServices;
using Allanor.WaveManager.Shared.DTO.Licenses;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Text;
using Blazored.Toast.Services;

namespace Allanor.WaveManager.Client.Components.LicenseComponents;

public class LocalLicenseRequestComponent : WMComponentBase
{
	[Inject] IStringLocalizer<LocalLicenseRequestComponent> _localize { get; set; } = default!;
	[Inject] LicenseService LicenseService { get; set; }
	[Inject] IToastService _toastService { get; set; } = default!;
	[Inject] NavigationManager Navigation { get; set; } = default!;
	[Inject] IBlazorDownloadFileService BlazorDownloadFileService { get; set; } = default!;
	[Inject] LicenseService _licenseService { get; set; } = default!;
	[Inject] IConfiguration _configuration { get; set; } = default!;
	[Inject] IJSRuntime JSRuntime { get; set; }

	/// <summary>
	/// Created in OnInitializedAsync before any await, so it exists by the first render; every
	/// input reads from and writes into this one instance.
	/// </summary>
	private LicenceRequestVM _licenceRequestVM = null!;
	public string _subject = string.Empty; 
	public string _supportEmail = string.Empty;

	/// <summary>
	/// Shared by the EditForm and both handlers, so messages raised by Validate in either handler
	/// appear in the same form.
	/// </summary>
	private EditContext? _editContext;

	protected override async Task OnInitializedAsync()
	{
        _licenceRequestVM = new LicenceRequestVM();
        // The EditContext must wrap the same instance the inputs write into, otherwise validation
        // would check a different object than the one being edited.
        _editContext = new EditContext(_licenceRequestVM);

		// Lecture de la configuration
		_subject = _configuration["LocalLicenseRequest:Subject"];
		_supportEmail = _configuration["LocalLicenseRequest:SupportEmail"];

		// Injecter le mail dans le VM pour l'affichage en lecture seule
		if (!string.IsNullOrEmpty(_supportEmail))
		{
			_licenceRequestVM.MailTo = _supportEmail;
		}

		// Blazor renders once while this call is pending, so the machine id field may briefly show
		// empty until the second render.
		await RefreshUniqueMachineId();
		
	}

	private async Task HandleValidSubmit()
	{
		// Validate runs the DataAnnotations rules attached by the DataAnnotationsValidator inside
		// the form and returns false if any field fails, in which case no link is built.
		if (_editContext!.Validate())
		{
            try
			{
				// Called without a header, so the comment slot in the body template stays empty.
				string body = await GetFormattedLicenseRequestBody();
				// Encodage URL-safe du contenu
				string mailtoLink = $"mailto:{_licenceRequestVM.MailTo}?subject={Uri.EscapeDataString(_subject)}&body={Uri.EscapeDataString(body)}";

				// Navigation native : Blazor quittera l'app WASM pour lancer le client mail
				Navigation.NavigateTo(mailtoLink, forceLoad: true);
			}
			catch (Exception ex)
			{
				// A failure in fetching the license status or in navigating ends here and is shown
				// as a toast instead of propagating to the renderer.
				_toastService.ShowError("Failed to download file: " + ex.Message);
			}
        }
		
	}

	private async Task HandleDownloadEmail()
	{
		// This button has type button, so it does not go through EditForm submission; this
		// explicit Validate call is what enforces the field rules for the download.
		if (_editContext!.Validate())
		{
            try
			{
				// The header carries the support address because a downloaded file, unlike the
				// mailto link, has no recipient; it lands in the comment slot of the body.
				string header = $"Please send this e-mail to the following support address : {_supportEmail}\n\n";
				string subject = _subject;
				string body = await GetFormattedLicenseRequestBody(header);

				// For example, a subject of S yields a file that starts with "Subject: S", then a
				// blank line, then the field lines.
				string emailContent = $"Subject: {subject}\n\n{body}";
				string fileName = "license_request.txt";
				// UTF-8 keeps accented characters in names and addresses intact in the downloaded
				// file.
				byte[] bytes = Encoding.UTF8.GetBytes(emailContent);
				await BlazorDownloadFileService.DownloadFile(fileName, bytes, "text/plain");
			}
			catch (Exception ex)
			{
				_toastService.ShowError("Failed to download file: " + ex.Message);
			}
        }
	}


	/// <summary>
	/// Sets UniqueMachineId in all three outcomes: to ItemId when IsCreated is true, otherwise to
	/// an empty string along with an error toast that uses the response's own message when it has
	/// one.
	/// </summary>
	private async Task RefreshUniqueMachineId()
	{
		Allanor.WaveManager.Shared.DTO.Confirmations.CreateOperationResponseDTO? response = await LicenseService.GetUniqueMachineIdAPI();
		if(response != null)
		{
			if(response.IsCreated)
			{
				_licenceRequestVM.UniqueMachineId = response.ItemId;
			}
			else
			{
				_licenceRequestVM.UniqueMachineId = string.Empty;
				_toastService.ShowError(response.ErrorMessage ?? "An error occurred while retrieving the unique identifier.");
			}
		}
		else
        {
			_licenceRequestVM.UniqueMachineId = string.Empty;
			_toastService.ShowError("An unknown error occurred while retrieving the unique identifier.");
		}
	}

	/// <summary>
	/// Builds a plain-text body with one line per form field, plus the paid router count from the
	/// status call. The optional comment goes after a blank line and before the closing; a null
	/// comment interpolates as nothing. For example, RoutersNumber 3 gives "- Number of routers
	/// requested for the new license : 3".
	/// </summary>
	private async Task<string> GetFormattedLicenseRequestBody(string? comment = null)
	{
        LicenseStatusDTO licenseStatusDTO = await _licenseService.GetCurrentLicenseStatusAPI();

        string body = $"- Unique Machine Id : {_licenceRequestVM.UniqueMachineId}\n" +
						$"- Company : {_licenceRequestVM.Company}\n" +
						$"- Contact : {_licenceRequestVM.Contact}\n" +
						$"- Phone : {_licenceRequestVM.Phone}\n" +
						$"- Email : {_licenceRequestVM.Email}\n" +
						$"- Address : {_licenceRequestVM.Address}\n" +
						$"- Number of routers requested for the new license : {_licenceRequestVM.RoutersNumber}\n" +
						$"- Current number of routers included in paid license : {licenseStatusDTO.AvailableNumberOfPaidLicense}\n" +
						$"\n{comment}" +
						"Thank you,\n" +
						"Allanor\n";
		return body;
    }

	/// <summary>
	/// Sequence numbers are fixed literals so the diff can match the same frames between renders.
	/// The collapse button is emitted only when _isExtanded is false, and the card gets
	/// collapsed-card only when _isExtanded is false and _isReduced is true.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "col-12 mb-3");

		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "card p-0 m-0 " + (_isExtanded || !_isReduced ? "" : "collapsed-card"));

		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", "card-header d-flex flex-row align-items-center");
		builder.OpenElement(6, "h3");
		builder.AddAttribute(7, "class", "smallcaps");
		builder.AddContent(8, _localize["License request"].Value);
		builder.CloseElement();

		builder.OpenElement(9, "div");
		builder.AddAttribute(10, "class", "card-tools ms-auto d-flex flex-row align-items-center");
		if (!_isExtanded)
		{
			builder.OpenElement(11, "button");
			builder.AddAttribute(12, "type", "button");
			builder.AddAttribute(13, "class", "btn btn-tool");
			builder.AddAttribute(14, "data-card-widget", "collapse");
			builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnReduceModeChanged)));
			builder.AddMarkupContent(16, "<i class=\"fas fa-minus\"></i>");
			builder.CloseElement();
		}
		builder.OpenElement(17, "button");
		builder.AddAttribute(18, "type", "button");
		builder.AddAttribute(19, "class", "btn btn-tool");
		builder.AddAttribute(20, "data-card-widget", "maximize");
		builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnExtandModeChanged)));
		builder.AddMarkupContent(22, "<i class=\"fas fa-expand\"></i>");
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(23, "div");
		builder.AddAttribute(24, "class", "card-body m-0 p-0 overflow-auto");
		builder.OpenComponent<EditForm>(25);
		builder.AddComponentParameter(26, "EditContext", _editContext);
		builder.AddComponentParameter(27, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
		// The lambda ignores its EditContext argument and returns BuildFormContent as a
		// RenderFragment, so the form content reads the component's own fields.
		builder.AddComponentParameter(28, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
		builder.CloseComponent();
		builder.CloseElement();

		builder.CloseElement();
		builder.CloseElement();

		// Emitted after both card divs close, so it is a sibling of the card rather than part of
		// it.
		builder.AddMarkupContent(29, "<div class=\"col-12 pe-0 mb-3\"></div>");
	}

	private void BuildFormContent(RenderTreeBuilder builder)
	{
		// The validator has to sit inside the EditForm to attach to its cascaded EditContext;
		// without it, Validate would register no data annotation rules.
		builder.OpenComponent<DataAnnotationsValidator>(0);
		builder.CloseComponent();

		builder.OpenElement(1, "div");
		builder.AddAttribute(2, "class", "form-group m-0 p-3");
		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "form-row");

		AddTextField(builder, 5, "uniqueMachineId", _localize["Unique Machine Id"], "Unique Machine Id",
			_licenceRequestVM.UniqueMachineId, value => _licenceRequestVM.UniqueMachineId = value,
			() => _licenceRequestVM.UniqueMachineId, readOnly: true, withValidation: true);

		// Each region has its own sequence numbering, which is why the inner frames restart at 0
		// and why AddTextField can reuse 0 to 14 on every call.
		builder.OpenRegion(6);
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "form-group col-md-6");
		builder.OpenElement(2, "label");
		builder.AddAttribute(3, "for", "Routers");
		builder.AddContent(4, _localize["Number Of Product(s)"].Value);
		builder.CloseElement();
		builder.OpenComponent<InputNumber<int>>(5);
		builder.AddComponentParameter(6, "class", "form-control");
		builder.AddComponentParameter(7, "id", "Routers");
		// Unmatched parameters such as min are passed through as attributes on the rendered input
		// element.
		builder.AddComponentParameter(8, "min", "1");
		builder.AddComponentParameter(9, "Value", _licenceRequestVM.RoutersNumber);
		builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => _licenceRequestVM.RoutersNumber = value));
		builder.AddComponentParameter(11, "ValueExpression", (Expression<Func<int>>)(() => _licenceRequestVM.RoutersNumber));
		builder.CloseComponent();
		builder.OpenComponent<ValidationMessage<int>>(12);
		builder.AddComponentParameter(13, "For", (Expression<Func<int>>)(() => _licenceRequestVM.RoutersNumber));
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseRegion();

		AddTextField(builder, 7, "company", _localize["Company"], "Company Name",
			_licenceRequestVM.Company, value => _licenceRequestVM.Company = value,
			() => _licenceRequestVM.Company, withValidation: true);

		AddTextField(builder, 8, "Contact", _localize["Contact"], "Full Name",
			_licenceRequestVM.Contact, value => _licenceRequestVM.Contact = value,
			() => _licenceRequestVM.Contact, withValidation: true);

		builder.OpenRegion(9);
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "form-group col-md-6");
		builder.OpenElement(2, "label");
		builder.AddAttribute(3, "for", "Phone");
		builder.AddContent(4, _localize["Phone Number (optional)"].Value);
		builder.CloseElement();
		builder.OpenElement(5, "div");
		builder.AddAttribute(6, "class", "input-group");
		builder.AddAttribute(7, "id", "phoneNumberInput");
		builder.OpenElement(8, "input");
		builder.AddAttribute(9, "type", "tel");
		builder.AddAttribute(10, "class", "form-control");
		builder.AddAttribute(11, "placeholder", _localize["Phone number"].Value);
		builder.AddAttribute(12, "value", BindConverter.FormatValue(_licenceRequestVM.Phone));
		// The binder fires on change, so Phone updates when the field is committed rather than on
		// each keystroke; SetUpdatesAttributeName keeps the value attribute in step with what the
		// user typed.
		builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _licenceRequestVM.Phone = value, _licenceRequestVM.Phone));
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
		builder.AddMarkupContent(14, "<div class=\"input-group-append\"><div class=\"input-group-text\"><span class=\"fas fa-phone\"></span></div></div>");
		builder.CloseElement();
		builder.OpenComponent<ValidationMessage<string>>(15);
		builder.AddComponentParameter(16, "For", (Expression<Func<string>>)(() => _licenceRequestVM.Phone));
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseRegion();

		AddTextField(builder, 10, "email", _localize["E-mail"], "E-mail",
			_licenceRequestVM.Email, value => _licenceRequestVM.Email = value,
			() => _licenceRequestVM.Email, withValidation: true);

		AddTextField(builder, 11, "Address", _localize["Address (optional)"], "Address",
			_licenceRequestVM.Address, value => _licenceRequestVM.Address = value,
			() => _licenceRequestVM.Address);

		// No setter is passed, so this InputText gets no ValueChanged and MailTo is never written
		// from the form.
		AddTextField(builder, 12, "uniqueMachineId", _localize["Support Email"], "Send your request to this email address",
			_licenceRequestVM.MailTo, null,
			() => _licenceRequestVM.MailTo, readOnly: true);

		builder.CloseElement();

		// The submit button triggers EditForm, which calls HandleValidSubmit through OnValidSubmit
		// only when validation passes.
		builder.OpenElement(13, "button");
		builder.AddAttribute(14, "class", "btn btn-primary");
		builder.AddAttribute(15, "type", "submit");
		builder.AddContent(16, _localize["Send Request"].Value);
		builder.CloseElement();

		builder.OpenElement(17, "button");
		builder.AddAttribute(18, "class", "btn btn-secondary ms-2");
		builder.AddAttribute(19, "type", "button");
		builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDownloadEmail));
		builder.AddContent(21, _localize["Download Request"].Value);
		builder.CloseElement();

		builder.CloseElement();
	}

	/// <summary>
	/// Renders a labelled InputText inside its own region. readOnly adds the readonly attribute, a
	/// null setValue leaves the input without ValueChanged, and withValidation appends a
	/// ValidationMessage keyed on the same expression. The label parameter is a string, so each
	/// LocalizedString is converted at the call site.
	/// </summary>
	private void AddTextField(RenderTreeBuilder builder, int sequence, string id, string label, string placeholder,
		string? value, Action<string>? setValue, Expression<Func<string>> valueExpression,
		bool readOnly = false, bool withValidation = false)
	{
		builder.OpenRegion(sequence);
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "form-group col-md-6");
		builder.OpenElement(2, "label");
		builder.AddAttribute(3, "for", id);
		builder.AddContent(4, label);
		builder.CloseElement();
		builder.OpenComponent<InputText>(5);
		builder.AddComponentParameter(6, "class", "form-control");
		builder.AddComponentParameter(7, "id", id);
		if (readOnly)
		{
			builder.AddComponentParameter(8, "readonly", true);
		}
		builder.AddComponentParameter(9, "placeholder", placeholder);
		builder.AddComponentParameter(10, "Value", value);
		if (setValue != null)
		{
			builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
		}
		// Set on every call because InputText needs ValueExpression to identify its field for
		// validation, even when there is no setter.
		builder.AddComponentParameter(12, "ValueExpression", valueExpression);
		builder.CloseComponent();
		if (withValidation)
		{
			builder.OpenComponent<ValidationMessage<string>>(13);
			builder.AddComponentParameter(14, "For", valueExpression);
			builder.CloseComponent();
		}
		builder.CloseElement();
		builder.CloseRegion();
	}

}

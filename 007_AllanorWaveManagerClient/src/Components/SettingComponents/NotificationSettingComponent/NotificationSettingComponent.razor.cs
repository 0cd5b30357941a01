using Allanor.WaveManager.Client.Services.HttpServices.UserServices;
using Allanor.WaveManager.Shared.DTO.UsersDTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.SignalR.Client;
using System.Text.RegularExpressions;

namespace Allanor.WaveManager.Client.Components.SettingComponents.NotificationSettingComponent;
/// <summary>
/// Page to manage the notifications of the user.
/// </summary>
public partial class NotificationSettingComponent : ComponentBase
{
    /// <summary>
    /// Deployment notifications can only be sent to people in the same group.
    /// </summary>
    [CascadingParameter]
    public UserDTO? CurrentUser { get; set; }

    /// <summary>
    /// Validators for inputs.
    /// </summary>
    public class RegexValidator
    {
        /// <summary>
        /// Validator for the email input.
        /// </summary>
        public class RegexValidatorEmail : System.ComponentModel.DataAnnotations.ValidationAttribute
        {
            /// <summary>
            /// Function to validate email input fields.
            /// </summary>
            /// <param name="value">Email value set by user.</param>
            public override bool IsValid(object value)
            {
                if (value is not null)
                {
                    string? email = value.ToString();
                    return EmailRegox.IsMatch(email);
                }
                return false;
            }
        }

        /// <summary>
        /// Email address validation.
        /// </summary>
        static readonly Regex EmailRegox =
            new(
                @"^(?=.{1,64}@.{4,64}$)(?=.{6,100}$).*",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant
                );
    }

    private async Task GetStateChanged(EventArgs e)
    {
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Event launched when the component is initialized and once every render.
    /// </summary>
    /// <param name="firstRender">Is the first render of the component.</param>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        // Subscribes before the first fetch, so emails created during it still trigger a render.
        if (firstRender)
        {
            EmailService.EmailsCreated += GetStateChanged;

            if (Status is not null)
                (await Status.GetStateAsync()).User.Identity!.IsAuthenticated.PeekIsAuthenticated();

            if (HubConnection != null && HubConnection.State is not HubConnectionState.Connected)
                await HubConnection.StartAsync();

            await RetrieveAllEmailAsync();

            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Retrieve the list of emails in the database and update the UI.
    /// </summary>
    public async Task RetrieveAllEmailAsync()
    {
        if (EmailService != null)
        {
            await EmailService.RetrieveEmailsAsync();
            await InvokeAsync(StateHasChanged);
        }
    }
}

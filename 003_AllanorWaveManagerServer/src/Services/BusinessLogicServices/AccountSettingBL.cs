using AutoMapper;

using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.AuthenticationServices;
using Allanor.WaveManager.Server.Services.SignalRServices;
using Allanor.WaveManager.Shared.DTO.Settings;

using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// Business logic for account settings, extending the base settings BL.
    /// </summary>
    public class AccountSettingBL : BaseSettingBL<AccountSettingBL, AccountSetting, AccountSettingDTO>
    {
        /// <summary>
        /// Account-related JWT service.
        /// </summary>
        private readonly JwtService _jwtService;
        private readonly IInterServiceSignalClient _interServiceSignalClient;

        /// <summary>
        /// Constructor: injects application context, object mapper, logger, localization, repository, JWT service and inter-service signal client.
        /// </summary>
        public AccountSettingBL(
           ApplicationContext applicationContext,
           IMapper mapper,
           ILogger<AccountSettingBL> logger,
           IStringLocalizer<AccountSettingBL> localize,
           IUserRepository repository,
           JwtService jwtService,
           IInterServiceSignalClient signalRHandlerService) : base(applicationContext, mapper, logger, localize, repository)
        {
            _jwtService = jwtService;
            _interServiceSignalClient = signalRHandlerService;
        }

        /// <summary>
        /// Handles account setting changes by triggering JWT refresh logic and notifying all services.
        /// </summary>
        public override void HandleSettingChanges()
        {
            // Token rules are refreshed locally before the signal goes out, so if this call
            // throws, no other service is told of the change.
            _jwtService.HandleAccountSettingChanges();

            // The signal has no data of its own; it only marks that account settings changed.
            AccountSettingUpdatedInterServiceSignal signal = new AccountSettingUpdatedInterServiceSignal();

            // The payload is the signal serialized with System.Text.Json, and the Id comes from
            // the signal itself. Receivers can tell the kind of signal by Id without parsing the
            // payload.
            InterServiceSignalMessage message = new InterServiceSignalMessage()
            {
                Id = signal.GetId(),
                Payload = JsonSerializer.Serialize(signal),
                AssociatedClientId = this._applicationContext.AssociatedClientId
            };

            // This goes to every service, not just one. The associated client id lets receivers
            // scope the update to the client whose account settings changed.
            this._interServiceSignalClient.SendToAll(message);
        }

        /// <summary>
        /// Always returns false as AccountSetting does not enforce uniqueness.
        /// </summary>
        protected override bool IsSettingAlreadyExit(AccountSetting setting) => false;

        /// <summary>
        /// Returns the ID of the given AccountSetting.
        /// </summary>
        public override int GetSettingId(AccountSetting setting) => setting.Id;
    }
}

/*
 * Base for update jobs. A subclass supplies the Update record, a logger, and the execute, retry,
 * completion and precondition steps. SetUpdateState writes a status onto that Update and routes it
 * to the matching side effect and log level.
 */
using System;
using Allanor.WaveManager.Server.Jobs.Tools;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Update;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Server.Services.Jobs.Updates
{
    public abstract class BaseUpdateJob
    {
        public string                UpdateLogMessage { get; set; }
        public abstract Update       Update { get; }
        public abstract ILogger      Logger { get; set; }
        public abstract Task         ExecuteAsync(OperationalSetting operationalSetting, UpdateRequest updateRequest);
        public abstract DateTime     GetNextRetry();
        public abstract void         Done(string statusDetails);
        public abstract bool         CheckUpdatePossibility(UpdateRequest updateRequest);

        /// <summary>
        /// Status and details are written to Update before the switch, so Done and GetNextRetry
        /// already see the new status. Successful runs Done and then logs at information level.
        /// Failed also stores the next attempt time from GetNextRetry. Error logs without setting
        /// any retry time. Any other status only logs at debug level.
        /// </summary>
        public void SetUpdateState(EUpdateStatus status, string statusDetails)
        {
            Update.Status = status;
            Update.StatusDetails = statusDetails;

            switch (Update.Status)
            {
                case EUpdateStatus.Successful:
                    Done(statusDetails);
                    Logger.LogInformation(statusDetails);
                    break;
                case EUpdateStatus.Failed:
                    Update.NextAttemptExecutionDateTime_Utc = GetNextRetry();
                    Logger.LogError(statusDetails);
                    break;
                case EUpdateStatus.Error:
                    Logger.LogError(statusDetails);
                    break;
                default:
                    Logger.LogDebug(statusDetails);
                    break;
            }
        }
    }
}

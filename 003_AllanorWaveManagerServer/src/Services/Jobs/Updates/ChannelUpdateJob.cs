/*
 * Changes a product's channel over SNMP as a retryable update job. ExecuteAsync first runs
 * CheckUpdatePossibility. It then builds an SNMP request from the update request and the
 * ChannelUpdate's old and new channels, and has the range-specific handler set the channel. It
 * saves and applies the config only when something changed. Each outcome, including exceptions,
 * ends in SetUpdateState, which leads to success, a scheduled retry (Failed) or a final Error
 * depending on the attempt count.
 */
using System;
using System.Threading.Tasks;
using Allanor.WaveManager.Server.Jobs.Tools;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Update;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.Jobs.Updates
{
    public class ChannelUpdateJob : BaseUpdateJob
    {
        /// <summary>
        /// Attempts up to and including this count end as Failed with a retry time; beyond it they
        /// end as Error. Example: AttemptsNumber 3 gives Failed, 4 gives Error.
        /// </summary>
        private const int     NB_OF_RETRY = 3;
        private readonly ChannelUpdate _channelUpdate;

        public ChannelUpdateJob(IServiceScope scope, ChannelUpdate channelUpdate)
        {
            Logger = scope.ServiceProvider.GetService<ILogger<ChannelUpdateJob>>();
            _channelUpdate = channelUpdate;
        }

        public override Update Update => _channelUpdate;
        public override ILogger Logger { get; set; }

        /// <summary>
        /// The checks run in a fixed order: supported, no IP conflict, SNMP reachable. The first
        /// one that fails sets the state and returns false, so only that one reason is recorded.
        /// </summary>
        public override bool CheckUpdatePossibility(UpdateRequest updateRequest)
        {
            if (!updateRequest.ProductIsSupported)
            {
                SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.Failed : EUpdateStatus.Error, updateRequest.ProductDescription + " is not supported");
                return false;
            }

            if (updateRequest.ProductHasIPConflict)
            {
                SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.Failed : EUpdateStatus.Error, updateRequest.ProductDescription + " has an ip address conflict");
                return false;
            }

            if (!updateRequest.ProductIsSnmpReachable)
            {
                SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.Failed : EUpdateStatus.Error, updateRequest.ProductDescription + " is unreachable via SNMP");
                return false;
            }

            return true;
        }

        public override async Task ExecuteAsync(OperationalSetting operationalSetting, UpdateRequest updateRequest)
        {
            await Task.Run(() =>
                {
                    try
                    {
                        // When the check fails, the state has already been set inside
                        // CheckUpdatePossibility, so nothing more happens here.
                        if (CheckUpdatePossibility(updateRequest))
                        {
                            // A null OldChannel or NewChannel becomes 0 through GetValueOrDefault.
                            var snmpChannelUpdateRequest = new SnmpChannelUpdateRequest()
                            {
                                ProductIPAddress = updateRequest.ProductIPAddress,
                                ProductMACAddress = updateRequest.ProductMACAddress,
                                ProductRange = updateRequest.ProductRange,
                                OldChannel = _channelUpdate.OldChannel.GetValueOrDefault(),
                                NewChannel = _channelUpdate.NewChannel.GetValueOrDefault(),
                            };
                            var snmpEngine = SnmpRequestFactory.BuildSnmpEngine(operationalSetting, updateRequest.ProductFirmwareExtension);
                            var snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler(updateRequest.ProductRange);

                            var updateChannelNumber = snmpRequestHandler.SetChannel(Logger, snmpEngine, snmpChannelUpdateRequest);

                            // Save and apply are sent only when the handler reports at least one
                            // changed channel. With 0 the job still ends as Successful, and its
                            // message reports 0 updated channels.
                            if (updateChannelNumber > 0)
                            {
                                snmpEngine.SaveConfig(snmpChannelUpdateRequest.ProductIPAddress, snmpChannelUpdateRequest.ProductRange);
                                snmpEngine.ApplyConfig(snmpChannelUpdateRequest.ProductIPAddress, snmpChannelUpdateRequest.ProductRange);
                            }

                            SetUpdateState(EUpdateStatus.Successful, $"{updateChannelNumber} updated channels from {snmpChannelUpdateRequest.OldChannel} to {snmpChannelUpdateRequest.NewChannel}.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the checks, the factory, the handler or save/apply all
                        // land here and use the same attempt-count rule as the checks.
                        SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.Failed : EUpdateStatus.Error, $"Update Channel Error : {ex.Message}");
                    }
                });
        }

        public override DateTime GetNextRetry()
        {
            // Picks a delay of 1 to 4 minutes from the current UTC time, because the upper bound
            // of Next is exclusive.
            Random random = new Random();
            return DateTime.UtcNow.AddMinutes(random.Next(1, 5));
        }

        public override void Done(string statusDetails)
        {
            // Called by SetUpdateState on success. It stamps the execution time and keeps the
            // status text in UpdateLogMessage.
            Update.ExecutionDateTime_Utc = DateTime.UtcNow;
            UpdateLogMessage = statusDetails;
        }
    }
}

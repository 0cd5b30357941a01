using Allanor.WaveManager.Server.Jobs.Tools;
using Allanor.WaveManager.Server.Jobs.Tools.Mapper;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Update;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Udap;
using Allanor.WaveManager.Shared.Enums;
using System.Net;

namespace Allanor.WaveManager.Server.Services.Jobs.Updates
{
    public class IPAddressUpdateJob : BaseUpdateJob
    {
        private readonly IPAddressUpdate _ipAddressUpdate;
        private const int NB_OF_RETRY = 3;
        /// <summary>
        /// Wait in milliseconds before each confirmation poll; with NB_OF_GET_IP_RETRY at 36 this
        /// totals up to 36 × 5 s = 180 s, plus each poll's own timeout.
        /// </summary>
        private const int GET_IP_INTERVALL = 5000;
        private const int NB_OF_GET_IP_RETRY = 36;

        public override Update Update { get { return _ipAddressUpdate; } }
        public override ILogger Logger { get; set; }

        public IPAddressUpdateJob(IServiceScope scope, IPAddressUpdate ipAddressUpdate)
        {
            Logger = scope.ServiceProvider.GetService<ILogger<IPAddressUpdateJob>>();
            _ipAddressUpdate = ipAddressUpdate;

            if (_ipAddressUpdate.NewIPAddress == null)
            {
                _ipAddressUpdate.NewIPAddress = "0.0.0.0";
            }
        }

        /// <summary>
        /// Checks only product support and discovery-protocol reachability, recording the reason
        /// and returning false at the first that fails; IP conflicts are not checked here.
        /// </summary>
        public override bool CheckUpdatePossibility(UpdateRequest updateRequest)
        {
            if (!updateRequest.ProductIsSupported)
            {
                SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"{updateRequest.ProductDescription} is not supported");
                return false;
            }
            if (!updateRequest.ProductIsUdapReachable)
            {
                SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"{updateRequest.ProductDescription} is unreachable via the discovery protocol");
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
                    if (CheckUpdatePossibility(updateRequest))
                    {
                        // IPAddress.Parse throws on a malformed address, mask or gateway string,
                        // and the outer catch turns that into a retry-or-broken state.
                        UdapIPAddressUpdateRequest tmpReequest = new UdapIPAddressUpdateRequest
                        {
                            MACAddress = updateRequest.ProductMACAddress,
                            InterfaceIPAddress = updateRequest.ProductInterfaceIPAddress,
                            InterfaceName = updateRequest.ProductInterfaceName,
                            NewIPAddress = IPAddress.Parse(_ipAddressUpdate.NewIPAddress),
                            IPMask = IPAddress.Parse(_ipAddressUpdate.Mask),
                            IPGateway = IPAddress.Parse(_ipAddressUpdate.GateWay),
                            IsDhcpEnabled = _ipAddressUpdate.IsDhcpEnabled,
                            UserName = _ipAddressUpdate.UserName,
                            Password = _ipAddressUpdate.Password ?? "",
                            Timeout = operationalSetting.DiscoveringProductsTimeOut_Ms,
                            IsProductInEmergencyUpgrade = updateRequest.ProductCode == 0,
                            ListeningPort = NetworkTools.GetFreePort(11000)
                        };
                        // Error code 0 means the product accepted the change and 2 triggers one
                        // retry with credentials; any other code is recorded as a failure.
                        UdapIPAddressUpdateResponse tmpResponse = UdapRequestHandler.SetIPAddress(Logger, tmpReequest);
                        if (tmpResponse.ErrorCode == 0)
                        {
                            ConfirmIPAddressUpdate(operationalSetting, updateRequest);
                        }
                        else if (tmpResponse.ErrorCode == 2)
                        {
                            // The retry swaps the user name for Admin and adds the hash code from
                            // the first response, while the password stays as first sent.
                            tmpReequest.UserName = "Admin";
                            tmpReequest.HashCode = tmpResponse.HashCode;
                            tmpResponse = UdapRequestHandler.SetIPAddress(Logger, tmpReequest);
                            if (tmpResponse.ErrorCode == 0)
                            {
                                ConfirmIPAddressUpdate(operationalSetting, updateRequest);
                            }
                            else
                            {
                                SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"{updateRequest.ProductDescription} Cannot update the IP Address of the product : ErrorCode {tmpResponse.ErrorCode}");
                            }
                        }
                        else
                        {
                            SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"{updateRequest.ProductDescription} Cannot update the IP Address of the product : ErrorCode {tmpResponse.ErrorCode}");
                        }
                        // Releases the port reserved for the set requests only after the exchange,
                        // including all confirmation polling, has finished.
                        NetworkTools.UnassignPort(tmpReequest.ListeningPort);
                    }
                } 
                catch (Exception ex)
                {
                    SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"Update IPAddress Error : {ex.Message}");
                }
            });
        }

        public override DateTime GetNextRetry()
        {
            //Random delay of 1 to 5 min
            Random rand = new Random();
            // The upper bound is exclusive, so the delay is 1 to 4 whole minutes.
            return DateTime.UtcNow.AddMinutes(rand.Next(1, 5));
        }

        public override void Done(string statusDetails)
        {
            // Stamps the execution time in UTC and keeps statusDetails as the log message.
            Update.ExecutionDateTime_Utc = DateTime.UtcNow;
            UpdateLogMessage = statusDetails;
        }

        #region PrivateMethod
        /// <summary>
        /// Polls until the product reports the expected setting or all NB_OF_GET_IP_RETRY polls are
        /// used, blocking its thread with Thread.Sleep before each one. For example, success on the
        /// third poll returns after about 15 s plus poll time. The result is DONE with a
        /// mode-specific message, or retry-or-broken if no poll confirmed the change.
        /// </summary>
        private void ConfirmIPAddressUpdate(OperationalSetting operationalSetting, UpdateRequest updateRequest)
        {
            bool tmpIsConfirmed = false;

            for (int i = 0; i < NB_OF_GET_IP_RETRY; i++)
            {
                Thread.Sleep(GET_IP_INTERVALL);
                tmpIsConfirmed = IsIPAddressUpdateConfirmed(operationalSetting, updateRequest);
                if (tmpIsConfirmed)
                {
                    break;
                }
            }

            if (tmpIsConfirmed)
            {
                if (_ipAddressUpdate.IsDhcpEnabled)
                {
                    SetUpdateState(EUpdateStatus.DONE, $"Update IP Address successfully done :: Mode DHCP on");
                }
                else
                {
                    SetUpdateState(EUpdateStatus.DONE, $"Update IP Address successfully done :: New IP Address : {_ipAddressUpdate.NewIPAddress}, New IP Mask : {_ipAddressUpdate.Mask} and New IP Gateway : {_ipAddressUpdate.GateWay}");
                }
            }
            else
            {
                SetUpdateState(Update.AttemptsNumber <= NB_OF_RETRY ? EUpdateStatus.TODO : EUpdateStatus.BROKEN, $"{updateRequest.ProductDescription} IP address update not confirmed");
            }
        }
        private bool IsIPAddressUpdateConfirmed(OperationalSetting operationalSetting, UpdateRequest updateRequest)
        {
            bool tmpIsConfirmed = false;
            UdapIPAddressFetchingRequest tmpRequest = new UdapIPAddressFetchingRequest
            {
                MACAddress = updateRequest.ProductMACAddress,
                InterfaceIPAddress = updateRequest.ProductInterfaceIPAddress,
                InterfaceName = updateRequest.ProductInterfaceName,
                Timeout = operationalSetting.DiscoveringProductsTimeOut_Ms,
                ListeningPort = NetworkTools.GetFreePort(11000)
            };
            UdapIPAddressFetchingResponse tmpResponse = UdapRequestHandler.GetIPAddress(Logger, tmpRequest);
            if (tmpResponse.IsResponseReceived)
            {
                if (_ipAddressUpdate.IsDhcpEnabled)
                {
                    tmpIsConfirmed = true;
                }
                else if (tmpResponse.IPAddress == _ipAddressUpdate.NewIPAddress)
                {
                    tmpIsConfirmed = true;
                }
            }
            // Released whether or not a reply arrived, before the result is returned.
            NetworkTools.UnassignPort(tmpRequest.ListeningPort);
            return tmpIsConfirmed;
        }
        #endregion
    }
}

/*
 * Finds devices in an IP range on demand. Each address is pinged through each enabled interface in
 * parallel, and every successful ping is followed by SNMP queries that try handler "N" first and
 * handler "G" when the first gets no answer. Initialize must run before GetRemoteProducts, since
 * it supplies the settings and interface list that both steps use. The job is inactive, not
 * periodic and has an empty DoWork, so when started through RunningFetchingJob only Initialize and
 * Stop run.
 */
using Allanor.WaveManager.Server.Jobs.Tools;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Common;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Allanor.WaveManager.Server.Models;

using Microsoft.Extensions.DependencyInjection;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Server.Services.Jobs.Fetching
{
    public class RemoteDiscoveryJob : IFetchingJob
    {
        private Microsoft.Extensions.Logging.ILogger _logger;
        private CollectService _collectService;
        private OperationalSetting _currentOperationalSetting=null;
        private List<InterfaceData> _enabledInterfaceDatas;

        public string Name => "Remote Discovery Job";

        public bool IsActive { get; set; } = false;

        public bool IsPeriodic { get; set; } = false;

        public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(0);

        public TimeSpan StartDelay => TimeSpan.FromSeconds(0);

        public void Initialize(IServiceScope scopeSrvce)
        {
            _logger = scopeSrvce.ServiceProvider.GetService<Microsoft.Extensions.Logging.ILogger<RemoteDiscoveryJob>>();
            _collectService = scopeSrvce.ServiceProvider.GetService<CollectService>();
            _currentOperationalSetting = _collectService.GetOperationalSetting();
            _enabledInterfaceDatas = _collectService.GetEnabledInterfaceDatas();
        }
        public void DoWork(CancellationTokenSource canceltokensource, RunningFetchingJob context)
        {           
        }

        
        public void Stop()
        {
        }

        /// <summary>
        /// Returns one response per successful ping that then got an SNMP answer, so an address
        /// answering on two interfaces can appear twice. Queries run one after another, in the
        /// unordered sequence of the ping results. A reversed or mixed-family range raises
        /// ArgumentException, and a malformed address raises FormatException from IPAddress.Parse.
        /// </summary>
        public List<SnmpRemoteProductDataFetchingResponse> GetRemoteProducts(string beginningIPAddress, string endingIPAddress)
        {
            //Create response list for remote product's response
            List<SnmpRemoteProductDataFetchingResponse> snmpRemoteProductDataFetchingReponses = new List<SnmpRemoteProductDataFetchingResponse>();

            //Get available ips, depending on the range given in http request
            List<IPAddress> ipAddresses = GetIPAddresses(beginningIPAddress, endingIPAddress);
            List<ExtendedPing> validExtendedPingList = GetValidExtendedPingResponses(ipAddresses);

            validExtendedPingList.ForEach(validExtendedPingResponse =>
            {
                //Create a Product with no known Product ID, configured with the good interface ip address
                SnmpRequest snmpRequest = new SnmpRequest()
                {
                    ProductIPAddress = validExtendedPingResponse.HostAddress.ToString(),
                    ProductInterfaceIPAddress = validExtendedPingResponse.Interface.ToString()
                };

                // Built without a firmware extension, since the product is not known yet. The same
                // engine serves both handler attempts.
                SnmpEngine snmpEngine = SnmpRequestFactory.BuildSnmpEngine(_currentOperationalSetting);
                //Send Snmp request to retrieve Product ID
                SnmpRequestHandler snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler("N");
                if (snmpRequestHandler != null)
                {
                    SnmpRemoteProductDataFetchingResponse response = snmpRequestHandler.GetRemoteProductData(_logger, snmpEngine, snmpRequest);

                    // A reply to handler "N" settles this address. Otherwise the same request is
                    // retried with handler "G", and a device answering neither is left out of the
                    // result.
                    if (response.IsResponseReceived) //Mima executing device
                    {
                        snmpRemoteProductDataFetchingReponses.Add(response);
                    }
                    else //G-V5 executing device
                    {
                        snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler("G");
                        if (snmpRequestHandler != null)
                        {
                            response = snmpRequestHandler.GetRemoteProductData(_logger, snmpEngine, snmpRequest);
                            if (response.IsResponseReceived)
                            {
                                snmpRemoteProductDataFetchingReponses.Add(response);
                            }
                        }
                    }
                }
            });

            return snmpRemoteProductDataFetchingReponses;
        }

        /// <summary>
        /// Builds the inclusive list from the begin address to the end address. Identical strings
        /// return a single parsed address before any ordering check.
        /// </summary>
        private List<IPAddress> GetIPAddresses(string beginningIPAddress, string endingIPAddress)
        {
            List<IPAddress> ipAddresses = new List<IPAddress>();

            //If a single address has been entered
            if (beginningIPAddress == endingIPAddress)
            {
                ipAddresses.Add(IPAddress.Parse(beginningIPAddress));
                return ipAddresses;
            }

            //Else if a range has been entered, find all IP Addreses in the range, the bounds included
            IPAddress iPAddress = IPAddress.Parse(beginningIPAddress);
            IPAddress endIPAddress = IPAddress.Parse(endingIPAddress);

            if (iPAddress.AddressFamily != endIPAddress.AddressFamily || CompareIPAddresses(iPAddress, endIPAddress) > 0)
            {
                throw new ArgumentException("The ending IP address must not precede the beginning IP address.", nameof(endingIPAddress));
            }

            ipAddresses.Add(iPAddress);

            // The begin address is already in the list. Each step then appends the next address
            // and stops once the current one no longer precedes the end, so the end is included
            // when stepping lands on it.
            while (CompareIPAddresses(iPAddress, endIPAddress) < 0)
            {
                iPAddress = NetworkTools.GetNextIPAddress(iPAddress, 1);
                ipAddresses.Add(iPAddress);
            }

            return ipAddresses;
        }

        /// <summary>
        /// Orders addresses numerically, because GetAddressBytes returns network byte order with
        /// the most significant byte first, so the first differing byte decides. Arrays of
        /// different lengths (4-byte IPv4 against 16-byte IPv6) are ordered by length.
        /// </summary>
        private static int CompareIPAddresses(IPAddress first, IPAddress second)
        {
            byte[] firstBytes = first.GetAddressBytes();
            byte[] secondBytes = second.GetAddressBytes();

            if (firstBytes.Length != secondBytes.Length)
            {
                return firstBytes.Length.CompareTo(secondBytes.Length);
            }

            for (int i = 0; i < firstBytes.Length; i++)
            {
                if (firstBytes[i] != secondBytes[i])
                {
                    return firstBytes[i].CompareTo(secondBytes[i]);
                }
            }

            return 0;
        }

        /// <summary>
        /// Starts one task per address and interface pair and keeps every ExtendedPing whose Ping
        /// returns 0. For example, 254 addresses over 2 interfaces give 508 tasks.
        /// </summary>
        private List<ExtendedPing> GetValidExtendedPingResponses(List<IPAddress> ipAddresses)
        {
            //Find all available IP Addresses
            ConcurrentBag<ExtendedPing> validIps = new ConcurrentBag<ExtendedPing>();

            //Tasks of retrieving executing device from its IP address
            List<Task> ipFindingTasks = new List<Task>();

            foreach (IPAddress ipAddress in ipAddresses)
            {
                //For each ipAddress, send an extended echo ping through each interface
                foreach (InterfaceData enabledInterfaceData in _enabledInterfaceDatas)
                {                    
                    Task ipFindingTask = Task.Run(() =>
                    {
                        //Extended Ping
                        ExtendedPing extendedPingForSingleInterface = new ExtendedPing(ipAddress, IPAddress.Parse(enabledInterfaceData.IPAddress), 5);
                        int ret = extendedPingForSingleInterface.Ping();
                        if (ret == 0)
                        {
                            validIps.Add(extendedPingForSingleInterface);
                        }
                    });
                    ipFindingTasks.Add(ipFindingTask);
                }               
            }

            // Blocks the caller until every ping task ends. An exception in any of them surfaces
            // here as an AggregateException.
            Task.WhenAll(ipFindingTasks).Wait();
            // The bag keeps no insertion order, so the result does not follow address order.
            return validIps.ToList();
        }
    }
}

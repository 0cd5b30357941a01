/*
 * Abstract contract for one product family over SNMP: each subclass, created from a product range
 * by SnmpRequestFactory.CreateSnmpRequestHandler, implements reads of product data, networks,
 * elements, functions, links, telemetry and Wi-Fi scans, and writes of SSID, channel, certificate,
 * HTTP(S) servers, telemetry and LED tracking, plus configuration file transfer. Every operation
 * receives a logger and a built SnmpEngine instead of storing them.
 */
using System.Collections.Generic;
using SnmpSharpNet;
using Microsoft.Extensions.Logging;
using System.Net.NetworkInformation;
using Allanor.WaveManager.Server.Services.Jobs.Tools.LedTracking;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public abstract class SnmpRequestHandler
{
    /// <summary>
    /// Status codes: 1 disabled, 2 enabled, 3 configuration pending application; the first two
    /// match the numbering documented on SnmpFunctionState.Enable. They are public static fields,
    /// so a write anywhere changes them for all handlers.
    /// </summary>
    public static int DisabledStatusValue = 1;
    public static int EnabledStatusValue = 2;
    public static int HasPendingForApplyConfigurationStatusValue = 3;

    public abstract SnmpProductDataFetchingResponse GetProductData(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest);
    /// <summary>
    /// Returns the extended type, which adds remote interface fields to the GetProductData result
    /// type.
    /// </summary>
    public abstract SnmpRemoteProductDataFetchingResponse GetRemoteProductData(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest);
    public abstract SnmpNetworkFetchingResponse GetNetworks(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest);
    public abstract SnmpElementFetchingResponse GetElements(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest);
    public abstract SnmpCellularElementFetchingResponse GetCellularElements(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest);
    public abstract SnmpGpsElementFetchingResponse GetGpsElements(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest);
    public abstract SnmpFunctionFetchingResponse GetFunctions(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest);
    public abstract SnmpFunctionStateFetchingResponse GetFunctionState(ILogger logger, SnmpEngine snmpEngine, SnmpFunctionStateFetchingRequest snmpFunctionStateFetchingRequest);
    /// <summary>
    /// Unlike the other members, takes neither logger nor engine, only the request, and returns a
    /// list of OID strings.
    /// </summary>
    public abstract List<string> GetFunctionRecordOidTable(SnmpFunctionStateFetchingRequest snmpFunctionStateFetchingRequest);
    /// <summary>
    /// Both current-link queries take SnmpFunctionCurrentLinkFetchingRequest and return plain lists
    /// rather than response objects with a reply flag.
    /// </summary>
    public abstract List<SnmpFunctionState> GetFunctionCurrentAssociations(ILogger logger, SnmpEngine snmpEngine, SnmpFunctionCurrentLinkFetchingRequest snmpFunctionCurrentAssociationFetchingRequest);
    public abstract List<SnmpMeshLinkData> GetFunctionCurrentMeshLinks(ILogger logger, SnmpEngine snmpEngine, SnmpFunctionCurrentLinkFetchingRequest snmpFunctionCurrentLinkFetchingRequest);
    public abstract bool DoesProductHaveConfigurationAwaitingApplication(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest);

    public abstract SnmpTelemetrySettingStateFetchingResponse GetTelemetrySetting(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest);
    /// <summary>
    /// Wi-Fi scanning is split into separate start, availability and data calls, each taking a
    /// plain SnmpRequest.
    /// </summary>
    public abstract bool StartWifiScan(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest);
    public abstract bool IstWifiScanAvailable(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest);
    public abstract List<SnmpWifiScanData> GetWifiScanData(ILogger logger, SnmpEngine snmp, SnmpRequest snmpRequest);
    public abstract int SetSsid(ILogger logger, SnmpEngine snmpEngine, SnmpSsidUpdateRequest snmpSsidUpdateRequest);
    public abstract int SetChannel(ILogger logger, SnmpEngine snmpEngine, SnmpChannelUpdateRequest snmpChannelUpdateRequest);
    /// <summary>
    /// Certificate bytes come separately from the request; the HTTP, HTTPS and port setters below
    /// take a bare product IP address instead of a request object.
    /// </summary>
    public abstract bool SetCertificate(ILogger logger, SnmpEngine snmpEngine, SnmpHttpsCertificateUpdateRequest snmpHttpsCertificateUpdateRequest,byte[] certificationArray);
    public abstract bool SetHttpServeur(ILogger logger, SnmpEngine snmpEngine, string productIPAddress, bool state);

    public abstract bool SetHttpsServeur(ILogger logger, SnmpEngine snmpEngine, string productIPAddress, bool state);

	public abstract bool SetHttpsPort(ILogger logger, SnmpEngine snmpEngine, string productIPAddress, int portHttps);

	public abstract SnmpTelemetrySettingUpdateResponse SetTelemetrySetting(ILogger logger, SnmpEngine snmpEngine, SnmpTelemetrySettingUpdateRequest snmpTelemetrySettingUpdateRequest);
    public abstract LedTrackingUpdateResponse SetLedTrackingStatus(ILogger logger, SnmpEngine snmpEngine, LedTrackingUpdateRequest ledTrackingRequest);
    public abstract SnmpProductConfigurationFileDownloadResponse DownloadConfigurationFile(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest);
    public abstract SnmpProductConfigurationFileUploadResponse UploadConfigurationFile(ILogger logger, SnmpEngine snmpEngine, SnmpProductConfigurationFileUploadRequest snmpProductConfigurationFileUploadRequest);
 }

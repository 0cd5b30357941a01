/*
 * Implements the SNMP operations of the base SnmpRequestHandler for one product range. Each method
 * copies identifiers from the request into a new response, then queries the device through
 * SnmpEngine with single GETs, multi-OID GETs, table walks via GetAllQuickTable, or SETs, and
 * converts the returned text into typed fields. snmpEngine.Result is shared state that every
 * GetSnmp replaces, so each value is read from Result[0] right after its own GET and before the
 * next one. Exceptions are caught, logged and reported as IsResponseReceived false or an empty
 * list. Operations this range does not support return fixed empty or negative answers without
 * contacting the device.
 */
using Allanor.WaveManager.Server.Jobs.Tools;
using Allanor.WaveManager.Server.Services.Jobs.Tools.LedTracking;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.Extensions.Logging;
using SnmpSharpNet;
using Vb = SnmpSharpNet.Vb;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

/// <summary>
/// Holds no fields, so each call depends only on the logger, engine and request passed to it.
/// </summary>
public class SnmpRequestHandlerForGProducts : SnmpRequestHandler
{
    /// <summary>
    /// Gathers basic identity data with a single multi-OID GET and maps the returned values by
    /// position into the response.
    /// </summary>
    public override SnmpProductDataFetchingResponse GetProductData(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
    {
        SnmpProductDataFetchingResponse response = new SnmpProductDataFetchingResponse();
        response.ProductId = snmpRequest.ProductId;
        response.ProductIPAddress = snmpRequest.ProductIPAddress;
        // Starts false so that every early return reports no reply; only the successful path
        // further down sets it to true.
        response.IsResponseReceived = false;
        try
        {
            // The order of this list fixes the positions read below: value 0 becomes UniqueId,
            // value 1 becomes Description, and value 2 is handed to DeviceTypeNameParser. The
            // first OID is the same one GetRemoteProductData reads as MACAddress.
            List<string> oidsTable = new List<string> { "1.3.6.1.2.1.2.2.1.6.2", "1.3.6.1.2.1.1.6.0", "1.3.6.1.2.1.1.1.0" };
            VbCollection vbCollection = snmpEngine.GetMultipleSnmp(snmpRequest.ProductIPAddress, oidsTable.ToArray());
            if (vbCollection != null)
            {
                // Strips separators so the address text becomes a bare identifier, e.g.
                // "00-1A-2B-3C-4D-5E" becomes "001A2B3C4D5E".
                response.UniqueId = vbCollection[0].Value.ToString().Replace("-", "").Replace(" ", "");
                response.Description = vbCollection[1].Value.ToString();
                // Empty text skips parsing entirely; the firmware fields then stay unset, but the
                // reply still counts as received.
                if (vbCollection[2].Value.ToString() != "")
                {
                    DeviceTypeNameParser deviceTypeNameParser = new DeviceTypeNameParser();
                    deviceTypeNameParser.SplitInfo(vbCollection[2].Value.ToString());
                    // The firmware fields are copied only when SplitInfo produced a non-blank
                    // Model. Trim is called on Model directly, so a null Model throws here and the
                    // catch reports no reply.
                    if (!string.IsNullOrEmpty(deviceTypeNameParser.Model.Trim()))
                    {
                        response.FirmwareId = deviceTypeNameParser.FirmwareId;
                        response.FirmwareName = deviceTypeNameParser.Model;
                        response.FirmwareVersion = deviceTypeNameParser.FirmwareVersion;
                        response.FirmwareExtension = deviceTypeNameParser.Extension;
                    }
                }
                response.IsResponseReceived = true;

            }
            else
            {
                // A null collection means the multi-GET got no answer, so no field beyond the
                // request identifiers is filled.
                response.IsResponseReceived = false;
                return response;
            }
        }
        catch (Exception ex)
        {
            logger.LogError("Error during SnmpRequestHandlerForGProducts.GetProduct, error " + ex.Message);
            response.IsResponseReceived = false;
            return response;
        }

        return response;
    }

    /// <summary>
    /// Combines GetProductData with further single GETs to describe a product reached at the
    /// request address. Nothing beyond the copied addresses is filled unless the base read returned
    /// a non-empty UniqueId and the product-code GET also succeeded.
    /// </summary>
    public override SnmpRemoteProductDataFetchingResponse GetRemoteProductData(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
    {
        SnmpRemoteProductDataFetchingResponse response = new SnmpRemoteProductDataFetchingResponse();
        response.ProductIPAddress = snmpRequest.ProductIPAddress;
        response.ProductInterfaceIPAddress = snmpRequest.ProductInterfaceIPAddress;
        response.IsResponseReceived = false;
        try
        {
            SnmpProductDataFetchingResponse productData = GetProductData(logger, snmpEngine, snmpRequest);
            // This GET must stay after GetProductData and directly before the ProductCode read
            // below, because snmpEngine.Result holds only the values of the latest GET.
            bool responseReceived = snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.3.0");
            if ((productData.IsResponseReceived && !string.IsNullOrEmpty(productData.UniqueId)) && responseReceived)
            {
                response.SetProductData(productData);
                // ProductId is taken from the separator-free address text produced by
                // GetProductData, not from the request.
                response.ProductId = productData.UniqueId;

                // Convert.ToInt32 throws on non-numeric text, which sends the whole method to the
                // outer catch and reports no reply.
                response.ProductCode = Convert.ToInt32(snmpEngine.Result[0].Value.ToString());
                // The mask is optional: a failed GET leaves ProductIPMask unset without failing
                // the response.
                if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.5.3.0"))
                {
                    response.ProductIPMask = snmpEngine.Result[0].Value.ToString();
                }

                try
                {
                    if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.5.4.0"))
                    {
                        response.ProductIPGateway = snmpEngine.Result[0].Value.ToString();
                    }
                }
                catch (Exception)
                {
                    response.ProductIPGateway = "0.0.0.0";
                }

                if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.5.1.0"))
                {
                    // DHCP counts as enabled only when the value equals EnabledStatusValue; any
                    // other number sets false, while a failed GET leaves the flag untouched.
                    if (Convert.ToInt32(snmpEngine.Result[0].Value.ToString()) == EnabledStatusValue)
                    {
                        response.ProductIsDhcpEnabled = true;
                    }
                    else
                    {
                        response.ProductIsDhcpEnabled = false;
                    }
                }

                // Re-reads the address used for UniqueId but keeps separators, turning spaces and
                // dashes into colons, e.g. "00 1A-2B" becomes "00:1A:2B".
                if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.2.1.2.2.1.6.2"))
                {
                    response.MACAddress = snmpEngine.Result[0].Value.ToString().Replace(" ", ":").Replace("-", ":");
                }
            }
            else
            {
                response.IsResponseReceived = false;
                return response;
            }

        }
        catch (Exception ex)
        {
            logger.LogError("Error during SnmpRequestHandlerForNProducts.GetRemoteProductData, error " + ex.Message);
            response.IsResponseReceived = false;
            return response;
        }

        return response;
    }
    /// <summary>
    /// Builds exactly one network entry: fixed identity values plus mode, addresses, MAC and status
    /// read from the device.
    /// </summary>
    public override SnmpNetworkFetchingResponse GetNetworks(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
    {
        SnmpNetworkFetchingResponse response = new SnmpNetworkFetchingResponse();
        response.ProductId = snmpRequest.ProductId;
        response.IsResponseReceived = false;
        try
        {
            SnmpNetworkState networkState = new SnmpNetworkState();
            // These four values are constants, not device data; InterfaceIndex 2 is also the key
            // used to pick the matching row from the interfaces table below.
            networkState.Index = 1;
            networkState.Name = "ethernet";
            networkState.Label = "LAN";
            networkState.InterfaceIndex = 2;

            // The mode GET gates everything else: if it fails, the method returns no states even
            // though the later reads might succeed.
            if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.5.1.0"))
            {
                // The raw integer is cast straight to ENetworkMode; the cast does not check that
                // it names a defined member.
                networkState.Mode = (ENetworkMode)Convert.ToInt32(snmpEngine.Result[0].Value.ToString());
                if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.5.2.0"))
                {
                    networkState.IPAddress = snmpEngine.Result[0].Value.ToString();
                }

                if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.5.3.0"))
                {
                    networkState.IPMask = snmpEngine.Result[0].Value.ToString();
                }

                if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.5.4.0"))
                {
                    networkState.IPGateway = snmpEngine.Result[0].Value.ToString();
                }

                // GetAllQuickTable fills tableArgs with the row count and outputsArray with the
                // cells, indexed [column, row] from 1, for the 8 columns requested.
                int tableArgs = 0;
                string[,] outputsArray = null;

                // Walks the standard interfaces table (1.3.6.1.2.1.2.2.1).
                if (snmpEngine.GetAllQuickTable(snmpRequest.ProductIPAddress, "1.3.6.1.2.1.2.2.1", ref outputsArray, ref tableArgs, 8, "1", true))
                {
                    if (tableArgs > 0)
                    {

                        for (int i = 1; i <= tableArgs; i++)
                        {
                            // Column 1 holds each row's interface index; the first row equal to 2
                            // supplies column 6 as MAC (spaces turned into colons) and column 8 as
                            // status, then the search stops.
                            if (networkState.InterfaceIndex == Convert.ToInt32(outputsArray[1, i]))
                            {
                                networkState.MACAddress = outputsArray[6, i].Replace(" ", ":");
                                networkState.Status = (ENetworkStatus)Convert.ToInt32(outputsArray[8, i]);
                                break;
                            }
                        }
                    }
                    // Reached even when no row matched, so the state is then added with its
                    // address data but without MAC or status.
                    response.IsResponseReceived = true;
                    response.SnmpNetworkStates.Add(networkState);
                }
                else
                {
                    // A failed table read discards the mode and addresses already gathered and
                    // leaves the list empty.
                    response.IsResponseReceived = false;
                    response.SnmpNetworkStates.Clear();
                    return response;
                }
            }
            else
            {
                response.IsResponseReceived = false;
                response.SnmpNetworkStates.Clear();
                return response;
            }

        }
        catch (Exception ex)
        {
            logger.LogError("Error during SnmpRequestHandlerForGProducts.GetNetworks, error " + ex.Message);
            response.IsResponseReceived = false;
            response.SnmpNetworkStates.Clear();
            return response;
        }

        return response;
    }

    /// <summary>
    /// Turns every row of the standard interfaces table into one SnmpElementState, adding channel
    /// and mode from extra GETs for wireless rows.
    /// </summary>
    public override SnmpElementFetchingResponse GetElements(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
    {
        SnmpElementFetchingResponse response = new SnmpElementFetchingResponse();
        response.ProductId = snmpRequest.ProductId;
        response.IsResponseReceived = false;
        try
        {
            int index = 0;
            int tableArgs = 0;
            string[,] outputsArray = null;
            if (snmpEngine.GetAllQuickTable(snmpRequest.ProductIPAddress, "1.3.6.1.2.1.2.2.1", ref outputsArray, ref tableArgs, 8, "1", true))
            {
                for (int i = 1; i <= tableArgs; i++)
                {
                    SnmpElementState elementState = new SnmpElementState();
                    // Counts rows from 1 and becomes the element Index, independent of the
                    // device's own interface index held in column 1.
                    index++;
                    // Columns are handled in ascending order, which matters because column 3 can
                    // override the InterfaceIndex set from column 1; column 7 has no case and is
                    // ignored.
                    for (int j = 1; j <= 8; j++)
                    {
                        switch (j)
                        {
                            case 1:
                                elementState.InterfaceIndex = Convert.ToInt32(outputsArray[j, i]);
                                break;
                            case 2:
                                elementState.Label = outputsArray[j, i];
                                break;
                            case 3:
                                // Type code 6 maps to Wired "eth0" and forces InterfaceIndex to 2;
                                // 188 maps to Wifi "radio0"; 24 and 131 leave Type and Name unset;
                                // any other code becomes Unknown with an empty name.
                                switch (Convert.ToInt32(outputsArray[j, i]))
                                {
                                    case 24:
                                    case 131:
                                        break;
                                    case 6:
                                        elementState.Type = EElementType.Wired;
                                        elementState.Name = "eth0";
                                        elementState.InterfaceIndex = 2;
                                        break;
                                    case 188:
                                        elementState.Type = EElementType.Wifi;
                                        elementState.Name = "radio0";
                                        // Each of these two GETs is read from Result[0]
                                        // immediately, before the next GET replaces it.
                                        snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.1.1.3");
                                        elementState.Channel = Convert.ToInt32(snmpEngine.Result[0].Value.ToString());
                                        snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.1.1.4");
                                        elementState.Mode = Convert.ToInt32(snmpEngine.Result[0].Value.ToString());
                                        break;
                                    default:
                                        elementState.Type = EElementType.Unknown;
                                        elementState.Name = "";
                                        break;
                                }
                                break;
                            case 4:
                                elementState.Mtu = Convert.ToInt32(outputsArray[j, i]);
                                break;
                            case 5:
                                elementState.Rate = Convert.ToInt64(outputsArray[j, i]);
                                break;
                            case 6:
                                elementState.MACAddress = outputsArray[j, i].Replace(" ", ":");
                                break;
                            case 8:
                                elementState.Status = Convert.ToInt32(outputsArray[j, i]);
                                break;
                        }
                    }

                    elementState.Index = index;
                    // Set only when a row is added, so a successful table read with zero rows
                    // still reports no reply.
                    response.IsResponseReceived = true;
                    response.SnmpElementStates.Add(elementState);
                }
            }
            else
            {
                response.IsResponseReceived = false;
                response.SnmpElementStates.Clear();
                return response;
            }

        }
        catch (Exception ex)
        {
            logger.LogError("Error during SnmpRequestHandlerForGProducts.GetElements, error " + ex.Message);
            response.IsResponseReceived = false;
            response.SnmpElementStates.Clear();
            return response;
        }

        return response;
    }

    /// <summary>
    /// Does not query the device: reports a received reply without adding any cellular element.
    /// </summary>
    public override SnmpCellularElementFetchingResponse GetCellularElements(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
    {
        SnmpCellularElementFetchingResponse response = new SnmpCellularElementFetchingResponse();
        response.ProductId = snmpRequest.ProductId;
        response.IsResponseReceived = true;
        return response;
    }

    /// <summary>
    /// Does not query the device: reports a received reply without adding any GPS element.
    /// </summary>
    public override SnmpGpsElementFetchingResponse GetGpsElements(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
    {
        SnmpGpsElementFetchingResponse response = new SnmpGpsElementFetchingResponse();
        response.ProductId = snmpRequest.ProductId;
        response.IsResponseReceived = true;
        return response;
    }

    /// <summary>
    /// Reads one radio function from fixed OIDs and reports it as a single SnmpFunctionState whose
    /// fields depend on the role the device returns.
    /// </summary>
    public override SnmpFunctionFetchingResponse GetFunctions(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
    {
        SnmpFunctionFetchingResponse response = new SnmpFunctionFetchingResponse();
        response.ProductId = snmpRequest.ProductId;
        response.IsResponseReceived = false;
        try
        {
            SnmpFunctionState functionState = new SnmpFunctionState();
            // The SSID GET gates the whole method: if it fails, the response is marked not
            // received with an empty list.
            if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.1.1.1"))
            {
                functionState.Ssid = snmpEngine.Result[0].Value.ToString();
                if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.1.1.2"))
                {
                    // Role remapping: Sta with a safety-mode value of 2 becomes RSsta, IsoAp is
                    // reported as Ap with IsIsolatingAP true, Ap gets IsIsolatingAP false, and any
                    // other role keeps the device value.
                    functionState.Role = (ETypeRole)Convert.ToInt32(snmpEngine.Result[0].Value.ToString());
                    switch (functionState.Role)
                    {
                        case ETypeRole.Ap:
                            functionState.IsIsolatingAP = false;
                            break;
                        case ETypeRole.Sta:
                            snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.1.2.7");
                            int safetyMode = Convert.ToInt32(snmpEngine.Result[0].Value.ToString());
                            if (safetyMode == 2)
                            {
                                functionState.Role = ETypeRole.RSsta;
                            }

                            break;
                        case ETypeRole.IsoAp:
                            functionState.Role = ETypeRole.Ap;
                            functionState.IsIsolatingAP = true;
                            break;
                    }
                }
                else
                {
                    // A failed role GET returns null rather than a response, so callers must
                    // handle a null result.
                    return null;
                }

                if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.1.1.3"))
                {
                    int channel = Convert.ToInt32(snmpEngine.Result[0].Value.ToString());
                    // Only positive values are stored, so a reported 0 leaves Channel at whatever
                    // the new state object holds.
                    if (channel > 0)
                    {
                        functionState.Channel = channel;
                    }
                }

                if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.1.1.4"))
                {
                    int band = Convert.ToInt32(snmpEngine.Result[0].Value.ToString());
                    // The same rule applies to the band: 0 leaves Band unset, and a positive value
                    // is cast to EWifiBandType without a range check.
                    if (band > 0)
                    {
                        functionState.Band = (EWifiBandType)band;
                    }
                }

                if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.1.1.6"))
                {
                    functionState.Enable = Convert.ToInt32(snmpEngine.Result[0].Value.ToString());
                }

                if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.1.1.9.1"))
                {
                    functionState.Security = (EFunctionSecurity)Convert.ToInt32(snmpEngine.Result[0].Value.ToString());
                }

                // AP-like roles take the association count and zero both signal fields; station
                // roles, below, take signal, percentage and BSSID and zero the association count.
                // A role in neither group gets neither block.
                if ((functionState.Role == ETypeRole.Ap | functionState.Role == ETypeRole.IsoAp |
                        functionState.Role == ETypeRole.Repeater) &&
                    snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.1.3.3"))
                {
                    functionState.AssociationsNumber = Convert.ToInt32(snmpEngine.Result[0].Value.ToString());
                    functionState.Signal_dBm = 0;
                    functionState.SignalPrct = 0;
                }
                if (functionState.Role == ETypeRole.Sta | functionState.Role == ETypeRole.RSsta |
                    functionState.Role == ETypeRole.RCsta)
                {
                    if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.1.2.4"))
                    {
                        functionState.Signal_dBm = Convert.ToInt32(snmpEngine.Result[0].Value.ToString());

                    }

                    if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.1.2.5"))
                    {
                        functionState.SignalPrct = Convert.ToInt32(snmpEngine.Result[0].Value.ToString());

                    }

                    if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.1.2.2"))
                    {
                        // The BSSID separators become colons, e.g. "AA-BB CC" becomes "AA:BB:CC".
                        string bssid = Convert.ToString(snmpEngine.Result[0].Value.ToString()).Replace(" ", ":");
                        functionState.BSsid = bssid.Replace("-", ":");
                    }
                    functionState.AssociationsNumber = 0;
                }

                functionState.EltPhy = 1; // SNMP not managed on this range of products
                functionState.Index = 1; // SNMP not managed on this range of products
                // No device timestamp is read, so both times are the moment this state was built.
                functionState.ReceptionDateTime_Utc = DateTime.UtcNow;
                functionState.ProductionDateTime_Utc = functionState.ReceptionDateTime_Utc;

                response.IsResponseReceived = true;
                response.SnmpFunctionStates.Add(functionState);


            }
            else
            {
                response.IsResponseReceived = false;
                response.SnmpFunctionStates.Clear();
                return response;
            }

        }
        catch (Exception ex)
        {
            logger.LogError("Error during SnmpRequestHandlerForGProducts.GetFunctions, error " + ex.Message);
            response.IsResponseReceived = false;
            response.SnmpFunctionStates.Clear();
            return response;
        }

        return response;
    }

    /// <summary>
    /// Refreshes the live state of one known function with a single multi-OID GET and builds a new
    /// SnmpFunctionState from it.
    /// </summary>
    public override SnmpFunctionStateFetchingResponse GetFunctionState(ILogger logger, SnmpEngine snmpEngine, SnmpFunctionStateFetchingRequest snmpFunctionStateFetchingRequest)
    {
        SnmpFunctionStateFetchingResponse response = new SnmpFunctionStateFetchingResponse();
        response.ProductId = snmpFunctionStateFetchingRequest.ProductId;
        response.FunctionId = snmpFunctionStateFetchingRequest.FunctionId;

        try
        {
            // The OIDs come from GetFunctionRecordOidTable for the same role, and the positions 0
            // to 3 read below depend on that list's order; changing one requires changing the
            // other.
            List<string> oidsTable = GetFunctionRecordOidTable(snmpFunctionStateFetchingRequest);

            VbCollection vbCollection = snmpEngine.GetMultipleSnmp(snmpFunctionStateFetchingRequest.ProductIPAddress, oidsTable.ToArray());
            if (vbCollection != null)
            {
                SnmpFunctionState functionState = new SnmpFunctionState();
                // Index and Role are copied from the request, not read from the device.
                functionState.Index = snmpFunctionStateFetchingRequest.FunctionIndex;
                functionState.Role = snmpFunctionStateFetchingRequest.FunctionRole;
                switch (snmpFunctionStateFetchingRequest.FunctionRole)
                {
                    case ETypeRole.Ap:
                    case ETypeRole.Repeater:
                    case ETypeRole.IsoAp:
                        // A value whose text contains "SNMP" is treated as an error marker, such
                        // as the "SNMP No-Such-Object" text checked in GetWifiScanData, and the
                        // field is skipped.
                        if (!vbCollection[0].Value.ToString().Contains("SNMP"))
                        {
                            functionState.AssociationsNumber = Convert.ToInt32(vbCollection[0].Value.ToString());
                        }

                        // For AP-like roles the product's own MAC is reported as BSSID.
                        functionState.BSsid = snmpFunctionStateFetchingRequest.ProductMACAddress;
                        break;

                    case ETypeRole.Sta:
                    case ETypeRole.RSsta:
                    case ETypeRole.RCsta:
                        if (!vbCollection[0].Value.ToString().Contains("SNMP"))
                        {
                            // Only the value 1 counts as connected.
                            if (Convert.ToInt32(vbCollection[0].Value.ToString()) == 1)
                            {
                                functionState.IsConnected = true;
                            }
                            else
                            {
                                functionState.IsConnected = false;
                            }
                        }

                        if (!vbCollection[1].Value.ToString().Contains("SNMP"))
                        {
                            // Depends on IsConnected having been set just above: while
                            // disconnected the signal is forced to -100 dBm, whatever the device
                            // returned.
                            if (functionState.IsConnected)
                            {
                                functionState.Signal_dBm = Convert.ToInt32(vbCollection[1].Value.ToString());
                            }
                            else
                            {
                                functionState.Signal_dBm = -100;
                            }
                        }

                        if (!vbCollection[2].Value.ToString().Contains("SNMP"))
                        {
                            functionState.SignalPrct = Convert.ToInt32(vbCollection[2].Value.ToString());
                        }

                        if (!vbCollection[3].Value.ToString().Contains("SNMP"))
                        {
                            // Only spaces are turned into colons here; dashes are kept.
                            functionState.BSsid = vbCollection[3].Value.ToString().Replace(" ", ":");
                        }

                        break;
                }

                functionState.ReceptionDateTime_Utc = DateTime.UtcNow;
                functionState.ProductionDateTime_Utc = functionState.ReceptionDateTime_Utc;

                response.SnmpFunctionState = functionState;
                response.IsResponseReceived = true;
                return response;
            }
            else
            {
                // A null collection means the multi-GET got no answer, so no function state is
                // attached.
                response.IsResponseReceived = false;
                return response;
            }
        }
        catch (Exception ex)
        {
            logger.LogError("Error during SnmpRequestHandlerForGProducts.UpdateAdvancedFunctionData, error " + ex.Message);
            response.IsResponseReceived = false;
            return response;
        }
    }

    /// <summary>
    /// Builds the OID list that GetFunctionState requests: one OID for Ap, Repeater and IsoAp, four
    /// for the station roles in the order GetFunctionState reads them (connection flag, dBm,
    /// percentage, BSSID). Any other role yields an empty list.
    /// </summary>
    public override List<string> GetFunctionRecordOidTable(SnmpFunctionStateFetchingRequest snmpFunctionStateFetchingRequest)
    {
        List<string> oidsTable = new List<string>();
        switch (snmpFunctionStateFetchingRequest.FunctionRole)
        {
            case ETypeRole.Ap:
            case ETypeRole.Repeater:
            case ETypeRole.IsoAp:
                oidsTable.Add("1.3.6.1.4.1.28097.1.1.3.3");
                break;

            case ETypeRole.Sta:
            case ETypeRole.RSsta:
            case ETypeRole.RCsta:
                oidsTable.Add("1.3.6.1.4.1.28097.1.1.2.1");
                oidsTable.Add("1.3.6.1.4.1.28097.1.1.2.4");
                oidsTable.Add("1.3.6.1.4.1.28097.1.1.2.5");
                oidsTable.Add("1.3.6.1.4.1.28097.1.1.2.2");
                break;
        }

        return oidsTable;
    }

    /// <summary>
    /// Lists the stations currently associated with a function, one connected SnmpFunctionState per
    /// row of a device table.
    /// </summary>
    public override List<SnmpFunctionState> GetFunctionCurrentAssociations(ILogger logger, SnmpEngine snmpEngine, SnmpFunctionCurrentLinkFetchingRequest snmpFunctionCurrentLinkFetchingRequest)
    {
        List<SnmpFunctionState> snmpFunctionStates = new List<SnmpFunctionState>();
        try
        {
            string[,] outputsArray = null;
            // listSize starts as the association count from the request and is passed by ref, so
            // after the call it holds the row count the table read returned; the loop trusts that
            // value.
            int listSize = snmpFunctionCurrentLinkFetchingRequest.ProductAssociationsNumber;
            // Four columns are requested, but only column 1 (station MAC) and column 4 (signal
            // percentage) are used.
            if (snmpEngine.GetAllQuickTable(snmpFunctionCurrentLinkFetchingRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.1.3.1.1", ref outputsArray, ref listSize, 4, "1", false) &&
                listSize > 0)
            {
                int counter = 0;
                for (int i = 1; i <= listSize; i++)
                {
                    counter++;
                    SnmpFunctionState snmpFunctionState = new SnmpFunctionState();
                    snmpFunctionState.Index = counter;
                    string stationMACAddress = outputsArray[1, i].Replace(" ", ":");
                    snmpFunctionState.IsConnected = true;
                    // BSSID and SSID come from the request, so every entry carries the same
                    // values.
                    snmpFunctionState.BSsid = snmpFunctionCurrentLinkFetchingRequest.BSsid.Replace("-", ":").Replace(" ", ":");
                    snmpFunctionState.MACAddress = stationMACAddress.Replace("-", ":");
                    snmpFunctionState.Ssid = snmpFunctionCurrentLinkFetchingRequest.Ssid;

                    snmpFunctionState.SignalPrct = Convert.ToInt32(outputsArray[4, i]);
                    // dBm is derived from the percentage through Percent2dBm using the product
                    // range; no dBm value is read from the device.
                    snmpFunctionState.Signal_dBm = ConvertExtensions.Percent2dBm(snmpFunctionState.SignalPrct,
                        snmpFunctionCurrentLinkFetchingRequest.ProductRange);

                    snmpFunctionState.ReceptionDateTime_Utc = DateTime.UtcNow;
                    snmpFunctionState.ProductionDateTime_Utc = snmpFunctionState.ReceptionDateTime_Utc;
                    snmpFunctionStates.Add(snmpFunctionState);
                }

            }
        }
        catch (Exception ex)
        {
            logger.LogError("Error during SnmpRequestHandlerForGProducts.GetFunctionCurrentAssociation, error " + ex.Message);
            // Cleared so that a failure partway through the loop returns an empty list rather than
            // a partial one.
            snmpFunctionStates.Clear();
        }

        return snmpFunctionStates;
    }

    /// <summary>
    /// Mesh links are not read for this range; the list is returned empty.
    /// </summary>
    public override List<SnmpMeshLinkData> GetFunctionCurrentMeshLinks(ILogger logger, SnmpEngine snmpEngine, SnmpFunctionCurrentLinkFetchingRequest snmpFunctionCurrentLinkFetchingRequest)
    {
        List<SnmpMeshLinkData> snmpMeshLinkStates = new List<SnmpMeshLinkData>();
        return snmpMeshLinkStates;

    }

    /// <summary>
    /// Returns false without querying the device.
    /// </summary>
    public override bool DoesProductHaveConfigurationAwaitingApplication(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
    {
        return false;
    }

    /// <summary>
    /// Reports no reply without querying the device.
    /// </summary>
    public override SnmpTelemetrySettingStateFetchingResponse GetTelemetrySetting(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
    {
        SnmpTelemetrySettingStateFetchingResponse response = new SnmpTelemetrySettingStateFetchingResponse();
        response.ProductId = snmpRequest.ProductId;
        response.IsResponseReceived = false;
        return response;
    }

    /// <summary>
    /// Writes integer 1 to the scan trigger OID. True means the SET was accepted, not that a scan
    /// finished; GetWifiScanData neither triggers nor waits for a scan itself.
    /// </summary>
    public override bool StartWifiScan(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
    {
        bool isScanRunning = false;
        Vb vb1 = new Vb(new Oid("1.3.6.1.4.1.28097.7.5.0"), new Integer32(1));
        if (snmpEngine.SetSnmp(snmpRequest.ProductIPAddress, vb1))
        {
            isScanRunning = true;
        }
        return isScanRunning;
    }

    public override bool IstWifiScanAvailable(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
    {
        bool isWifiAvailable = false;
        if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.7.6.0"))
        {
            // Exact, case-sensitive match: only the text "available" gives true, and a failed GET
            // or any other text gives false.
            if (snmpEngine.Result[0].Value.ToString() == "available")
            {
                isWifiAvailable = true;
            }
        }
        return isWifiAvailable;
    }

    /// <summary>
    /// Reads the Wi-Fi scan result table into one SnmpWifiScanData per row, first probing how many
    /// columns the device exposes.
    /// </summary>
    public override List<SnmpWifiScanData> GetWifiScanData(ILogger logger, SnmpEngine snmp, SnmpRequest snmpRequest)
    {
        int lineNum;
        string testedOid;

        try
        {
            // Probes column 9: any value other than "SNMP No-Such-Object" selects nine columns,
            // otherwise eight; an exception during the probe also selects eight.
            testedOid = "1.3.6.1.4.1.28097.7.4.1.9";
            snmp.GetSnmp(snmpRequest.ProductIPAddress, testedOid);
            if (snmp.Result[0].Value.ToString() != "SNMP No-Such-Object")
            {
                lineNum = 9;
            }
            else
            {
                lineNum = 8;
            }
        }
        catch (Exception)
        {
            lineNum = 8;
        }

        int numItems = 0;
        List<SnmpWifiScanData> apWifiScans = new List<SnmpWifiScanData>();
        try
        {
            string[,] outputsArray = null;

            // numItems receives the row count and outputsArray the cells, indexed [column, row]
            // from 1.
            if (snmp.GetAllQuickTable(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.7.4.1", ref outputsArray,
                    ref numItems, lineNum, "1", true))
            {
                for (int i = 1; i <= numItems; i++)
                {
                    SnmpWifiScanData wifiScan = new SnmpWifiScanData();
                    for (int j = 1; j <= lineNum; j++)
                    {
                        switch (j)
                        {
                            case 1:
                                wifiScan.Index = Convert.ToInt32(outputsArray[j, i]);
                                break;

                            case 2:
                                wifiScan.Ssid = outputsArray[j, i];
                                break;
                            
                            case 3:
                                wifiScan.Signal = Convert.ToInt32(outputsArray[j, i]);
                                break;

                            case 4:
                                wifiScan.Frequency = Convert.ToInt32(outputsArray[j, i]);
                                // The channel is computed from the frequency through
                                // NetworkTools.CalculateChannelByFreq rather than read from the
                                // device.
                                wifiScan.Channel = NetworkTools.CalculateChannelByFreq(wifiScan.Frequency);
                                break;
                            
                            case 5:
                                wifiScan.Mode = outputsArray[j, i];
                                break;
                            
                            case 6:
                                wifiScan.Security = outputsArray[j, i];
                                break;

                            case 7:
                                wifiScan.BSsid = outputsArray[j, i];
                                break;

                            case 8:
                                wifiScan.PhysicalLabel = outputsArray[j, i];
                                break;

                            // Reached only when lineNum is 9, so HtWidth stays unset on devices
                            // with eight columns.
                            case 9:
                                wifiScan.HtWidth = Convert.ToInt32(outputsArray[j, i]);
                                break;
                        }
                    }
                    
                    apWifiScans.Add(wifiScan);
                }
            }
        }
        catch (Exception ex)
        {
            // The error is only logged; entries added before the failure are still returned.
            logger.LogError("Error during SnmpRequestHandlerForGProducts.GetDataWifiScan, error " + ex.Message);
        }

        return apWifiScans;
    }

    /// <summary>
    /// Changes the SSID only when the device's current SSID equals OldSsid, optionally followed by
    /// the security settings. Returns the number of accepted SSID writes, 0 or 1 here because tot
    /// is 1.
    /// </summary>
    public override int SetSsid(ILogger logger, SnmpEngine snmpEngine, SnmpSsidUpdateRequest snmpSsidUpdateRequest)
    {
        TableSnmp[] tab = null;
        int id = 0;
        string ipAddress = snmpSsidUpdateRequest.ProductIPAddress;
        int result = 0;
        try
        {
            int tot = 0;
            // tab is used from index 1; slot 0 stays unused. Each growth step allocates id + 1
            // slots and copies the earlier entries across.
            tab = new TableSnmp[id + 1];
            id = 1;
            tab = new TableSnmp[id + 1];
            tot = 1;
            // Slot 1 pairs the SSID OID with the value currently read from the device; that value
            // is compared with OldSsid below.
            tab[id].Oid = "1.3.6.1.4.1.28097.1.1.1.1";
            snmpEngine.GetSnmp(ipAddress, "1.3.6.1.4.1.28097.1.1.1.1");
            tab[id].Value = snmpEngine.Result[0].Value.ToString();

            if (snmpSsidUpdateRequest.CanModifySecurityKey)
            {
                id++;
                TableSnmp[] oldTab = tab;
                tab = new TableSnmp[id + 1];
                if (oldTab != null)
                {
                    Array.Copy(oldTab, tab, Math.Min(id + 1, oldTab.Length));
                }
                tab[id].Oid = "1.3.6.1.4.1.28097.1.1.1.9.1.0";
                // Maps the requested mode to the device value for slot 2: 0 becomes "1", 1 or 2
                // become "3", and 3 becomes "5". Any other mode leaves the value unset.
                switch (snmpSsidUpdateRequest.SecurityKeyMode)
                {
                    case 0:
                        tab[id].Value = "1";
                        break;
                    case 1:
                    case 2:
                        tab[id].Value = "3";
                        break;
                    case 3:
                        tab[id].Value = "5";
                        break;
                }

                id++;
                oldTab = tab;
                tab = new TableSnmp[id + 1];
                if (oldTab != null)
                {
                    Array.Copy(oldTab, tab, Math.Min(id + 1, oldTab.Length));
                }

                tab[id].Oid = "1.3.6.1.4.1.28097.1.1.1.9.3.4.0";
                // Slot 3 carries the requested mode itself for 1 and 2, and "0" otherwise; e.g.
                // mode 2 gives slot 2 "3" and slot 3 "2".
                switch (snmpSsidUpdateRequest.SecurityKeyMode)
                {
                    case 1:
                    case 2:
                        tab[id].Value = snmpSsidUpdateRequest.SecurityKeyMode.ToString();
                        break;
                    default:
                        tab[id].Value = "0";
                        break;
                }

                id++;
                oldTab = tab;
                tab = new TableSnmp[id + 1];
                if (oldTab != null)
                {
                    Array.Copy(oldTab, tab, Math.Min(id + 1, oldTab.Length));
                }

                // Slot 4 holds the key text, written as an OctetString below.
                tab[id].Oid = "1.3.6.1.4.1.28097.1.1.1.9.3.1.1.0";
                tab[id].Value = snmpSsidUpdateRequest.SecurityKey;
            }

            if (tot > 0)
            {
                // Restarts at slot 1; id then advances through the slots in the same order they
                // were filled.
                id = 1;
                for (int count = 1; count <= tot; count++)
                {
                    // On a mismatch nothing is written and result stays 0.
                    if (tab[id].Value == snmpSsidUpdateRequest.OldSsid)
                    {
                        //Set ssid
                        Vb vb1 = new Vb(new Oid(tab[id].Oid), new OctetString(snmpSsidUpdateRequest.NewSsid));
                        if (snmpEngine.SetSnmp(ipAddress, vb1))
                        {
                            // Only the SSID SET counts toward result; the outcomes of the security
                            // SETs are not checked.
                            result++;
                        }

                        id++;
                        if (snmpSsidUpdateRequest.CanModifySecurityKey)
                        {
                            Vb vb2 = new Vb(new Oid(tab[id].Oid), new Integer32(tab[id].Value));
                            snmpEngine.SetSnmp(ipAddress, vb2);
                            int securityKeyMode = Convert.ToInt32(tab[id].Value);
                            id++;
                            // The slot 3 write is skipped for device values 5 and 1, so only
                            // requested modes 1 and 2 send it; e.g. mode 1 writes "3", then "1",
                            // then the key.
                            if (securityKeyMode != 5 & securityKeyMode != 1)
                            {
                                Vb vb3 = new Vb(new Oid(tab[id].Oid), new Integer32(tab[id].Value));
                                snmpEngine.SetSnmp(ipAddress, vb3);
                            }

                            id++;
                            Vb vb4 = new Vb(new Oid(tab[id].Oid), new OctetString(tab[id].Value));
                            snmpEngine.SetSnmp(ipAddress, vb4);
                            id++;
                        }
                    }
                    else
                    {
                        if (snmpSsidUpdateRequest.CanModifySecurityKey)
                        {
                            // Steps past the four slots of an unmatched entry, or past the single
                            // slot when there is no security data.
                            id += 4;
                        }
                        else
                        {
                            id++;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex.Message);
        }

        return result;
    }

    /// <summary>
    /// Writes NewChannel only when the device's current channel text equals OldChannel.ToString().
    /// Returns 1 when the write is accepted, and 0 on a mismatch, a failed SET or an exception.
    /// </summary>
    public override int SetChannel(ILogger logger, SnmpEngine snmpEngine, SnmpChannelUpdateRequest snmpChannelUpdateRequest)
    {
        string ipAddress = snmpChannelUpdateRequest.ProductIPAddress;
        int result = 0;
        try
        {
            TableSnmp[] tab = null;
            int tot = 1;
            // A one-slot table indexed from 0, unlike the one-based table in SetSsid.
            tab = new TableSnmp[tot - 1 + 1];
            tab[0].Oid = "1.3.6.1.4.1.28097.1.1.1.3";
            snmpEngine.GetSnmp(ipAddress, "1.3.6.1.4.1.28097.1.1.1.3");
            tab[0].Value = snmpEngine.Result[0].Value.ToString();
            if (tot > 0)
            {
                for (int i = 1; i <= tot; i++)
                {
                    if (tab[i - 1].Value == snmpChannelUpdateRequest.OldChannel.ToString())
                    {
                        Vb vb1 = new Vb(new Oid(tab[i - 1].Oid), new Integer32(snmpChannelUpdateRequest.NewChannel));
                        if (!snmpEngine.SetSnmp(ipAddress, vb1))
                        {
                            break;
                        }

                        result++;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex.Message);
        }

        return result;
    }

    /// <summary>
    /// Decodes the certificate bytes as ASCII and writes them as a single OctetString;
    /// Encoding.ASCII turns any non-ASCII byte into '?'.
    /// </summary>
    public override bool SetCertificate(ILogger logger, SnmpEngine snmpEngine,
        SnmpHttpsCertificateUpdateRequest snmpHttpsCertificateUpdateRequest, byte[] certificationArray)
    {
        string ipAddress;
        Vb vb;
        bool result = false;
        ipAddress = snmpHttpsCertificateUpdateRequest.ProductIPAddress;
        vb = new Vb(new Oid(".1.3.6.1.4.1.28097.10.1.5.0"),
            new OctetString(System.Text.Encoding.ASCII.GetString(certificationArray)));
        if (snmpEngine.SetSnmp(ipAddress, vb))
        {
            result = true;
        }
        else
        {
            // A failed SET logs the engine's Error description and returns false.
            logger.LogError(snmpEngine.Error.Description);
        }

        return result;
    }

    /// <summary>
    /// Maps true to 2 and false to 1 on the HTTP enable OID; SetHttpsServeur uses the same
    /// encoding.
    /// </summary>
    public override bool SetHttpServeur(ILogger logger, SnmpEngine snmpEngine, string productIPAddress, bool state)
    {
        string ipAddress;
        Vb vb;
        bool result = false;
        ipAddress = productIPAddress;
        if (state)
        {
            vb = new Vb(new Oid(".1.3.6.1.4.1.28097.10.1.1.0"), new Integer32(2));
        }
        else
        {
            vb = new Vb(new Oid(".1.3.6.1.4.1.28097.10.1.1.0"), new Integer32(1));
        }

        if (snmpEngine.SetSnmp(ipAddress, vb))
        {
            result = true;
        }
        else
        {
            logger.LogError(snmpEngine.Error.Description);
        }

        return result;
    }

    /// <summary>
    /// Maps true to 2 and false to 1 on the HTTPS enable OID; failures are logged as in
    /// SetHttpServeur.
    /// </summary>
    public override bool SetHttpsServeur(ILogger logger, SnmpEngine snmpEngine, string productIPAddress, bool state)
    {
        string ipAddress;
        Vb vb;
        bool result = false;
        ipAddress = productIPAddress;
        if (state)
        {
            vb = new Vb(new Oid(".1.3.6.1.4.1.28097.10.1.3.0"), new Integer32(2));
        }
        else
        {
            vb = new Vb(new Oid(".1.3.6.1.4.1.28097.10.1.3.0"), new Integer32(1));
        }

        if (snmpEngine.SetSnmp(ipAddress, vb))
        {
            result = true;
        }
        else
        {
            logger.LogError(snmpEngine.Error.Description);
        }

        return result;
    }

    /// <summary>
    /// Writes the port as an Integer32 without a range check; true means the SET was accepted.
    /// </summary>
    public override bool SetHttpsPort(ILogger logger, SnmpEngine snmpEngine, string productIPAddress, int portHttps)
    {
        string ipAddress;
        Vb vb;
        bool result = false;
        ipAddress = productIPAddress;

        vb = new Vb(new Oid(".1.3.6.1.4.1.28097.10.1.4.0"), new Integer32(portHttps));

        if (snmpEngine.SetSnmp(ipAddress, vb))
        {
            result = true;
        }
        else
        {
            logger.LogError(snmpEngine.Error.Description);
        }

        return result;
    }

    // This method is not implemented for GProducts
    public override SnmpTelemetrySettingUpdateResponse SetTelemetrySetting(ILogger logger, SnmpEngine snmpEngine, SnmpTelemetrySettingUpdateRequest snmpTelemetrySettingUpdateRequest)
    {
        SnmpTelemetrySettingUpdateResponse response = new SnmpTelemetrySettingUpdateResponse();
        response.ProductId = snmpTelemetrySettingUpdateRequest.ProductId;
        response.IsTelemetrySettingUpdated = false;
        response.ErrorMessge = "Cannot update the telemetry setting via SNMP for this range of products.";
        return response;
    }

    public override LedTrackingUpdateResponse SetLedTrackingStatus(ILogger logger, SnmpEngine snmpEngine, LedTrackingUpdateRequest ledTrackingRequest)
    {
        // Sends nothing to the device; IsSent stays false.
        LedTrackingUpdateResponse response = new LedTrackingUpdateResponse();
        response.ProductId = ledTrackingRequest.ProductId;
        // No way to update the LED status via SNMP for this range of products.
        response.IsSent = false;
        response.ErrorMessge = "Cannot update the LED status via SNMP for this range of products.";
        return response;
    }

    /// <summary>
    /// Does not contact the device: IsDownloaded is false and ErrorMessge explains the refusal.
    /// </summary>
    public override SnmpProductConfigurationFileDownloadResponse DownloadConfigurationFile(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
    {
        SnmpProductConfigurationFileDownloadResponse snmpProductConfigurationFileDownloadResponse = new SnmpProductConfigurationFileDownloadResponse();
        snmpProductConfigurationFileDownloadResponse.ProductId = snmpRequest.ProductId;
        snmpProductConfigurationFileDownloadResponse.IsDownloaded = false;
        snmpProductConfigurationFileDownloadResponse.ErrorMessge = "Cannot download configuration file for this range of products.";
        return snmpProductConfigurationFileDownloadResponse;
    }

    /// <summary>
    /// Does not contact the device: IsUploaded is false, and ProductId and ReferenceConfigurationId
    /// are echoed back for the caller.
    /// </summary>
    public override SnmpProductConfigurationFileUploadResponse UploadConfigurationFile(ILogger logger, SnmpEngine snmpEngine ,SnmpProductConfigurationFileUploadRequest snmpProductConfigurationFileUploadRequest)
    {
        SnmpProductConfigurationFileUploadResponse snmpProductConfigurationFileUploadResponse = new SnmpProductConfigurationFileUploadResponse();
        snmpProductConfigurationFileUploadResponse.ProductId = snmpProductConfigurationFileUploadRequest.ProductId;
        snmpProductConfigurationFileUploadResponse.ReferenceConfigurationId = snmpProductConfigurationFileUploadRequest.ReferenceConfigurationId;
        snmpProductConfigurationFileUploadResponse.IsUploaded = false;
        snmpProductConfigurationFileUploadResponse.ErrorMessge = "Cannot download configuration file for this range of products.";
        return snmpProductConfigurationFileUploadResponse;
    }
}

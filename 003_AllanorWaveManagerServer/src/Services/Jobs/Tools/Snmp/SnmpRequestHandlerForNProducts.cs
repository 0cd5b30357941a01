/*
 * Turns SNMP reads and writes on one product family into the response objects of
 * SnmpRequestHandler. Read methods fetch scalars with GetSnmp or GetMultipleSnmp, or walk whole
 * tables with GetAllQuickTable, then copy cells by column number into state objects. Several of
 * them look up the standard interface table (1.3.6.1.2.1.2.2.1) by interface index to add MAC
 * address, status, rate and MTU. Write methods build varbinds, call SetSnmp and return a flag or a
 * count of writes that succeeded. The engine is shared state: a single GET leaves its value in
 * Result, which must be read before the next call, and two methods double its Timeout. Most fetch
 * methods catch exceptions, log them and return an empty or not-received result instead of
 * throwing.
 */
using Allanor.WaveManager.Server.Jobs.Tools;
using Allanor.WaveManager.Server.Services.Jobs.Tools.LedTracking;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp
{
    /// <summary>
    /// The class declares no fields, so all state that passes between calls lives in the SnmpEngine
    /// passed in (its Result, Timeout and Error) and in the request objects. Each override can
    /// therefore be called on its own, but callers that reuse one engine see the changes a method
    /// makes to it.
    /// </summary>
    public class SnmpRequestHandlerForNProducts : SnmpRequestHandler
    {
        /// <summary>
        /// Reads the product's identity, firmware, configuration hash and serial number in one
        /// multi-OID GET and maps the answers by position. Any exception, including a short or odd
        /// result collection, is logged and returned as IsResponseReceived false.
        /// </summary>
        public override SnmpProductDataFetchingResponse GetProductData(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
        {
            // Identity fields are copied before any network traffic, so even a failed response
            // still names the product and address it belongs to. IsResponseReceived starts false,
            // and only the success path below sets it true.
            SnmpProductDataFetchingResponse snmpProductFetchingResponse = new SnmpProductDataFetchingResponse();
            snmpProductFetchingResponse.ProductId = snmpRequest.ProductId;
            snmpProductFetchingResponse.ProductIPAddress = snmpRequest.ProductIPAddress;
            snmpProductFetchingResponse.IsResponseReceived = false;

            try
            {
                // The order of these five OIDs fixes the positions read back below: entry 0
                // becomes UniqueId, 1 Description, 2 the device-type string, 3 the configuration
                // hash and 4 the serial number. Reordering or inserting an OID means updating
                // every vbCollectionResult index in this method.
                List<string> oidTable = new List<string>();
                oidTable.Add("1.3.6.1.4.1.28097.2.1.0");
                oidTable.Add("1.3.6.1.2.1.1.6.0");
                oidTable.Add("1.3.6.1.2.1.1.1.0");
                oidTable.Add("1.3.6.1.4.1.28097.1.2.7.0");
                oidTable.Add("1.3.6.1.4.1.28097.12.0");

                // A null collection is the only failure signal checked here. A non-null collection
                // is read at positions 0 to 4, so it has to hold all five entries; an index error
                // lands in the catch below.
                SnmpSharpNet.VbCollection vbCollectionResult = snmpEngine.GetMultipleSnmp(snmpRequest.ProductIPAddress, oidTable.ToArray());
                if (vbCollectionResult is not null)
                {
                    // Dashes and spaces are stripped so the identifier becomes one unbroken token.
                    // For example "0A-1B 2C" becomes "0A1B2C". GetRemoteProductData later requires
                    // this value to be non-empty and uses it as ProductId.
                    snmpProductFetchingResponse.UniqueId = vbCollectionResult[0].Value.ToString().Replace("-", "").Replace(" ", "");
                    snmpProductFetchingResponse.Description = vbCollectionResult[1].Value.ToString();

                    // An empty device-type string skips parsing entirely, and the four firmware
                    // fields keep their defaults.
                    if (vbCollectionResult[2].Value.ToString() != "")
                    {
                        DeviceTypeNameParser deviceTypeNameParser = new DeviceTypeNameParser();
                        deviceTypeNameParser.SplitInfo(vbCollectionResult[2].Value.ToString());
                        // The firmware fields are copied only when the parser produced a non-blank
                        // Model. They are therefore set together or not at all, never partly
                        // filled from a string the parser could not split.
                        if (!string.IsNullOrEmpty(deviceTypeNameParser.Model.Trim()))
                        {
                            snmpProductFetchingResponse.FirmwareId = deviceTypeNameParser.FirmwareId;
                            snmpProductFetchingResponse.FirmwareName = deviceTypeNameParser.Model;
                            snmpProductFetchingResponse.FirmwareVersion = deviceTypeNameParser.FirmwareVersion;
                            snmpProductFetchingResponse.FirmwareExtension = deviceTypeNameParser.Extension;
                        }
                    }

                    // A configuration hash is kept only when its trimmed text is exactly 32
                    // characters long. Anything else, such as a 31-character value or an error
                    // text, is stored as an empty string, so callers can test for "" instead of
                    // checking the length again.
                    if (vbCollectionResult[3].Value.ToString().Trim().Length == 32)
                        snmpProductFetchingResponse.ConfigurationHash = vbCollectionResult[3].Value.ToString().Trim();
                    else
                        snmpProductFetchingResponse.ConfigurationHash = "";

                    // The literal text "NotFound" leaves SerialNumber at its default. Any other
                    // value, after trimming, is stored as the serial number.
                    if (vbCollectionResult[4].Value.ToString().Trim() != "NotFound")
                        snmpProductFetchingResponse.SerialNumber = vbCollectionResult[4].Value.ToString().Trim();

                    snmpProductFetchingResponse.IsResponseReceived = true;
                }
                else
                {
                    snmpProductFetchingResponse.IsResponseReceived = false;
                    return snmpProductFetchingResponse;
                }
            }
            catch (Exception e)
            {
                // Failures are logged and reported through the flag, never rethrown, so callers
                // must check IsResponseReceived and not rely on exceptions.
                logger.LogError("Error during SnmpRequestHandlerForNProducts.GetProduct, error " + e.Message);
                snmpProductFetchingResponse.IsResponseReceived = false;
                return snmpProductFetchingResponse;
            }

            return snmpProductFetchingResponse;
        }

        /// <summary>
        /// Builds the network identity of a product. It first reuses GetProductData for identity
        /// and firmware, then issues single GETs for product code, IP mask, gateway, DHCP flag and
        /// MAC address, each of which is read from snmpEngine.Result right after its own call.
        /// </summary>
        public override SnmpRemoteProductDataFetchingResponse GetRemoteProductData(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
        {
            // IP and interface addresses come from the request, not from the device, so they are
            // present even when every SNMP call fails.
            SnmpRemoteProductDataFetchingResponse snmpRemoteProductFetchingResponse = new SnmpRemoteProductDataFetchingResponse();
            snmpRemoteProductFetchingResponse.ProductIPAddress = snmpRequest.ProductIPAddress;
            snmpRemoteProductFetchingResponse.ProductInterfaceIPAddress = snmpRequest.ProductInterfaceIPAddress;
            snmpRemoteProductFetchingResponse.IsResponseReceived = false;

            try
            {
                // GetProductData catches its own errors, so its outcome is judged below through
                // IsResponseReceived and UniqueId rather than through exceptions. This costs one
                // extra multi-OID round trip before the remaining GETs.
                var snmpProductData = this.GetProductData(logger, snmpEngine, snmpRequest);
                // This GET also leaves its value in snmpEngine.Result, which ProductCode reads
                // below. No other GetSnmp may run between the two, or Result would hold the wrong
                // value.
                bool isValid = snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.3.0");

                // All three conditions must hold: identity data arrived, the stripped UniqueId is
                // not empty, and the extra GET succeeded. Otherwise the method returns at once
                // with only the request's addresses filled in.
                if (snmpProductData.IsResponseReceived && !string.IsNullOrEmpty(snmpProductData.UniqueId) && isValid)
                {
                    snmpRemoteProductFetchingResponse.SetProductData(snmpProductData);
                    // ProductId is replaced by the device's dash- and space-stripped identifier,
                    // not the one in the request.
                    snmpRemoteProductFetchingResponse.ProductId = snmpProductData.UniqueId;
                    // Convert.ToInt32 throws FormatException on non-numeric text. The outer catch
                    // then marks the whole response as not received, even though the identity data
                    // was already copied.
                    snmpRemoteProductFetchingResponse.ProductCode = Convert.ToInt32(snmpEngine.Result[0].Value.ToString());

                    // Each following GET is checked before Result is read. When a GET returns
                    // false, its field keeps its default and the method moves on to the next
                    // value.
                    if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.8.1.1.1.5.3.108.97.110"))
                        snmpRemoteProductFetchingResponse.ProductIPMask = snmpEngine.Result[0].Value.ToString();

                    try
                    {
                        if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.8.1.1.1.9.3.108.97.110"))
                            snmpRemoteProductFetchingResponse.ProductIPGateway = snmpEngine.Result[0].Value.ToString();
                    }
                    catch (Exception)
                    {
                        snmpRemoteProductFetchingResponse.ProductIPGateway = "0.0.0.0";
                    }

                    if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.8.1.1.1.3.3.108.97.110"))
                    {
                        // DHCP counts as enabled only when the integer equals
                        // SnmpRequestHandler.EnabledStatusValue; any other number means disabled.
                        // If the GET fails, ProductIsDhcpEnabled keeps its default.
                        if (Convert.ToInt32(snmpEngine.Result[0].Value.ToString()) == SnmpRequestHandler.EnabledStatusValue)
                        {
                            snmpRemoteProductFetchingResponse.ProductIsDhcpEnabled = true;
                        }
                        else
                        {
                            snmpRemoteProductFetchingResponse.ProductIsDhcpEnabled = false;
                        }
                    }

                    // Get MacAddress
                    if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.2.1.0"))
                        snmpRemoteProductFetchingResponse.MACAddress = snmpEngine.Result[0].Value.ToString().Replace(" ", ":").Replace("-", ":");
                }
                else
                {
                    // Reached when the identity check failed. The response is returned with only
                    // the addresses copied from the request.
                    snmpRemoteProductFetchingResponse.IsResponseReceived = false;
                    return snmpRemoteProductFetchingResponse;
                }
            }
            catch (Exception e)
            {
                logger.LogError("Error during SnmpRequestHandlerForNProducts.GetRemoteProductData, error " + e.Message);
                snmpRemoteProductFetchingResponse.IsResponseReceived = false;
                return snmpRemoteProductFetchingResponse;
            }

            return snmpRemoteProductFetchingResponse;
        }

        /// <summary>
        /// Lists the product's networks from a 10-column table. For each row it walks the standard
        /// interface table to add MAC address and status. A failed read at any step clears
        /// everything collected so far.
        /// </summary>
        public override SnmpNetworkFetchingResponse GetNetworks(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
        {
            SnmpNetworkFetchingResponse snmpNetworkFetchingResponse = new SnmpNetworkFetchingResponse();
            snmpNetworkFetchingResponse.ProductId = snmpRequest.ProductId;
            snmpNetworkFetchingResponse.IsResponseReceived = false;

            try
            {
                // network_number and networkstable are filled by reference by GetAllQuickTable.
                // Cells are addressed [column, row], and the loops here start both at 1.
                int network_number = 0;
                string[] member;

                string[,] networkstable = null;

                // Columns used: 1 index, 2 name, 3 label, 4 interface index, 5 mode, 6 IP address,
                // 7 IP mask, 9 member names and 10 member indexes.
                if (snmpEngine.GetAllQuickTable(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.7.1.1", ref networkstable, ref network_number, 10, "1", true))
                {
                    // When the table read succeeds but has zero rows, no network is added and
                    // IsResponseReceived stays false. Callers cannot tell "no networks" apart from
                    // a failed read by the flag alone.
                    if ((long)network_number > 0L)
                    {

                        for (int index = 1; index <= network_number; ++index)
                        {
                            SnmpNetworkState networkState = new SnmpNetworkState();
                            // Convert.ToInt32 on a non-numeric index, interface index or mode
                            // throws. The catch below then clears every network already collected.
                            networkState.Index = Convert.ToInt32(networkstable[1, index]);
                            networkState.Name = networkstable[2, index];
                            networkState.Label = networkstable[3, index];
                            networkState.InterfaceIndex = new int?(Convert.ToInt32(networkstable[4, index]));
                            networkState.Mode = new ENetworkMode?((ENetworkMode)Convert.ToInt32(networkstable[5, index]));
                            // The text "Null" and any text containing "SNMP" both mark a missing
                            // value. In that case IPAddress is left unset instead of holding the
                            // marker text.
                            if (networkstable[6, index] != "Null" & !(networkstable[6, index].Contains("SNMP")))
                                networkState.IPAddress = networkstable[6, index];
                            if (networkstable[7, index] != "Null" & !(networkstable[7, index].Contains("SNMP")))
                                networkState.IPMask = networkstable[7, index];
                            // Member names are split on single spaces with empty entries kept, so
                            // two spaces in a row produce an empty name in the array.
                            networkState.MemberElementNames = networkstable[9, index].Split(Convert.ToChar(" "), StringSplitOptions.None);
                            // Member indexes are parsed one token at a time. For example "3 5"
                            // gives [3, 5]. An empty token, such as an empty cell (split gives
                            // [""]) or a double space in "3  5", sets the whole array to null
                            // instead of leaving a partly filled array.
                            member = networkstable[10, index].Split(Convert.ToChar(" "), StringSplitOptions.None);
                            if (((IEnumerable<string>)member).Count() - 1 >= 0)
                            {
                                networkState.MemberElementIndexs = new int[((IEnumerable<string>)member).Count()];
                                for (int MemberIndex = 0; MemberIndex <= ((IEnumerable<string>)member).Count() - 1; ++MemberIndex)
                                {
                                    if (member[MemberIndex].Length > 0)
                                        networkState.MemberElementIndexs[MemberIndex] = Convert.ToInt32(member[MemberIndex]);
                                    else
                                    {
                                        // The break stops at the first empty token, so no later
                                        // token is parsed once the array has been dropped.
                                        networkState.MemberElementIndexs = (int[])null;
                                        break;
                                    }
                                }
                            }
                            else
                                networkState.MemberElementIndexs = (int[])null;
                            // The interface table is read again for every network row, so N
                            // networks cost N walks of that table. Column 1 is matched against
                            // InterfaceIndex; in the standard interface table, column 6 holds the
                            // physical address and column 8 the operational status.
                            int intfNumber = 0;
                            string[,] intftable = (string[,])null;
                            if (snmpEngine.GetAllQuickTable(snmpRequest.ProductIPAddress, "1.3.6.1.2.1.2.2.1", ref intftable, ref intfNumber, 8, "1", true))
                            {
                                if ((long)intfNumber > 0L)
                                {
                                    for (int nIntf = 1; nIntf <= intfNumber; ++nIntf)
                                    {
                                        // InterfaceIndex is an int?, so a null index never equals
                                        // a row value, and such a network keeps no MAC address or
                                        // status.
                                        if (networkState.InterfaceIndex == Convert.ToInt32(intftable[1, nIntf]))
                                        {
                                            // The physical address arrives with spaces between
                                            // bytes. They are turned into colons, so "00 11 22"
                                            // becomes "00:11:22".
                                            networkState.MACAddress = intftable[6, nIntf].Replace(" ", ":");
                                            networkState.Status = (ENetworkStatus)Convert.ToInt32(intftable[8, nIntf]);
                                            break;
                                        }
                                    }
                                }
                                // The flag is set only when a network is actually added. This is
                                // what keeps it false for a table with zero rows.
                                snmpNetworkFetchingResponse.IsResponseReceived = true;
                                snmpNetworkFetchingResponse.SnmpNetworkStates.Add(networkState);
                            }
                            else
                            {
                                // A single failed interface-table read discards every network
                                // gathered in earlier iterations, so callers get either a complete
                                // list or none.
                                snmpNetworkFetchingResponse.IsResponseReceived = false;
                                snmpNetworkFetchingResponse.SnmpNetworkStates.Clear();
                                return snmpNetworkFetchingResponse;
                            }
                        }
                    }
                }
                else
                {
                    snmpNetworkFetchingResponse.IsResponseReceived = false;
                    snmpNetworkFetchingResponse.SnmpNetworkStates.Clear();
                    return snmpNetworkFetchingResponse;
                }
            }
            catch (Exception e)
            {
                logger.LogError("Error during SnmpRequestHandlerForNProducts.GetNetworks, error " + e.Message);
                snmpNetworkFetchingResponse.IsResponseReceived = false;
                snmpNetworkFetchingResponse.SnmpNetworkStates.Clear();
                return snmpNetworkFetchingResponse;
            }

            return snmpNetworkFetchingResponse;
        }

        /// <summary>
        /// Collects Ethernet and wireless elements from two product tables into one list. It then
        /// adds MAC address, status, rate and MTU to the wireless ones from the standard interface
        /// table. Each of the three reads must succeed, or the list is cleared.
        /// </summary>
        public override SnmpElementFetchingResponse GetElements(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
        {
            SnmpElementFetchingResponse snmpElementFetchingResponse = new SnmpElementFetchingResponse();
            snmpElementFetchingResponse.ProductId = snmpRequest.ProductId;
            snmpElementFetchingResponse.IsResponseReceived = false;

            try
            {
                // index runs across both tables, so wireless elements continue numbering after the
                // Ethernet ones. For example, with 2 Ethernet rows and 3 wireless rows, the
                // Ethernet elements get 1 and 2 and the wireless elements get 3, 4 and 5.
                int index = 0;
                int nbelt;
                int j;
                int enet = 0;
                string[,] enetTable = null;

                // The Ethernet table is read with 8 columns. Only column 2 (label), 3 (status), 4
                // (name) and 8 (MAC) are mapped; the switch ignores every other column number.
                if (snmpEngine.GetAllQuickTable(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.7.3.1", ref enetTable, ref enet, 8, "1", true))
                {
                    for (nbelt = 1; nbelt <= enet; nbelt++)
                    {
                        SnmpElementState sme = new SnmpElementState();

                        index++;
                        for (j = 1; j <= 8; j++)
                        {
                            switch (j)
                            {
                                case 2:
                                    sme.Label = enetTable[j, nbelt];
                                    break;
                                case 3:
                                    // The table's value "2" maps to Status 1, and every other
                                    // value, including "Null", maps to 0.
                                    if (enetTable[j, nbelt] == "2")
                                        sme.Status = 1;
                                    else
                                        sme.Status = 0;
                                    break;
                                case 4:
                                    sme.Name = enetTable[j, nbelt];
                                    break;
                                case 8:
                                    // "Null" means no MAC address, stored as an empty string. Any
                                    // other value has its spaces turned into colons.
                                    if (enetTable[j, nbelt] != "Null")
                                        sme.MACAddress = enetTable[j, nbelt].Replace(" ", ":");
                                    else
                                        sme.MACAddress = "";
                                    break;
                            }
                        }
                        sme.Type = EElementType.Ethernet;
                        sme.Index = index;
                        snmpElementFetchingResponse.IsResponseReceived = true;
                        snmpElementFetchingResponse.SnmpElementStates.Add(sme);
                    }
                }
                else
                {
                    // A failed Ethernet read returns at once with an empty list, so the wireless
                    // table is never queried.
                    snmpElementFetchingResponse.IsResponseReceived = false;
                    snmpElementFetchingResponse.SnmpElementStates.Clear();
                    return snmpElementFetchingResponse;
                }

                // Resetting the count and table before the next call gives GetAllQuickTable clean
                // by-reference targets, so rows from the Ethernet read cannot carry over.
                enet = 0;
                enetTable = null;

                // The wireless table is read with 4 columns: 2 name, 3 label and 4 interface
                // index. The interface index is later matched against column 1 of the interface
                // table.
                if (snmpEngine.GetAllQuickTable(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.7.10.1", ref enetTable, ref enet, 4, "1", true))
                {
                    for (nbelt = 1; nbelt <= enet; nbelt++)
                    {
                        SnmpElementState sme = new SnmpElementState();

                        index++;
                        for (j = 1; j <= 4; j++)
                        {
                            switch (j)
                            {
                                case 2:
                                    sme.Name = enetTable[j, nbelt];
                                    break;
                                case 3:
                                    sme.Label = enetTable[j, nbelt];
                                    break;
                                case 4:
                                    // A non-numeric interface index throws here. The catch below
                                    // then clears both the Ethernet and the wireless elements.
                                    sme.InterfaceIndex = new int?(Convert.ToInt32(enetTable[j, nbelt]));
                                    break;
                            }
                        }
                        sme.Index = index;
                        sme.Type = EElementType.Wireless;
                        snmpElementFetchingResponse.IsResponseReceived = true;
                        snmpElementFetchingResponse.SnmpElementStates.Add(sme);
                    }
                }
                else
                {
                    // A failed wireless read discards the Ethernet elements collected above as
                    // well, so callers never receive only half of the list.
                    snmpElementFetchingResponse.IsResponseReceived = false;
                    snmpElementFetchingResponse.SnmpElementStates.Clear();
                    return snmpElementFetchingResponse;
                }

                enet = 0;
                enetTable = (string[,])null;

                // Doubles the Timeout of the engine passed in before the interface-table walk.
                // Nothing here restores it, so the doubled value stays on the engine after return,
                // and each call doubles it again.
                snmpEngine.Timeout *= 2;

                if (snmpEngine.GetAllQuickTable(snmpRequest.ProductIPAddress, "1.3.6.1.2.1.2.2.1", ref enetTable, ref enet, 8, "1", true))
                {
                    // Only wireless elements are enriched. Ethernet elements keep exactly what
                    // their own table gave them.
                    foreach (SnmpElementState nState in snmpElementFetchingResponse.SnmpElementStates)
                    {
                        if (nState.Type == EElementType.Wireless)
                        {
                            int intfIndex = -1;
                            // Linear search for the interface row whose column 1 equals the
                            // element's InterfaceIndex. intfIndex stays -1 when there is no match,
                            // and the element then keeps only its wireless-table values.
                            for (j = 1; j <= enet; j++)
                            {
                                if (nState.InterfaceIndex == Convert.ToInt32(enetTable[1, j]))
                                {
                                    intfIndex = j;
                                    break;
                                }
                            }

                            switch (nState.Type)
                            {
                                case EElementType.Wireless:
                                    if (intfIndex != -1)
                                    {
                                        // Here Status takes the interface table's column 8 value
                                        // as is. Ethernet elements hold the 0/1 mapping from their
                                        // own table instead.
                                        nState.MACAddress = enetTable[6, intfIndex].Replace(" ", ":");
                                        nState.Status = Convert.ToInt32(enetTable[8, intfIndex]);
                                        // The rate from column 5 is parsed as Int64 before it
                                        // becomes a decimal, so speeds above Int32's range still
                                        // fit. MTU comes from column 4.
                                        nState.Rate = new decimal?((decimal)Convert.ToInt64(enetTable[5, intfIndex]));
                                        nState.Mtu = new int?(Convert.ToInt32(enetTable[4, intfIndex]));
                                    }
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // When the interface-table read fails, every element is dropped, even though
                    // both product tables were read successfully.
                    snmpElementFetchingResponse.IsResponseReceived = false;
                    snmpElementFetchingResponse.SnmpElementStates.Clear();
                    return snmpElementFetchingResponse;
                }
            }
            catch (Exception e)
            {
                logger.LogError("Error during SnmpRequestHandlerForNProducts.GetElements, error " + e.Message);
                snmpElementFetchingResponse.IsResponseReceived = false;
                snmpElementFetchingResponse.SnmpElementStates.Clear();
                return snmpElementFetchingResponse;
            }

            return snmpElementFetchingResponse;
        }

        /// <summary>
        /// Reads cellular WAN elements from a 20-column table. For each element it finds the
        /// interface index by name in the network table, then takes link data from the standard
        /// interface table. Any failed read clears the whole list.
        /// </summary>
        public override SnmpCellularElementFetchingResponse GetCellularElements(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
        {
            SnmpCellularElementFetchingResponse snmpCellularElementFetchingResponse = new SnmpCellularElementFetchingResponse();
            snmpCellularElementFetchingResponse.ProductId = snmpRequest.ProductId;
            snmpCellularElementFetchingResponse.IsResponseReceived = false;

            try
            {
                int index = 0;
                int elt_number = 0;

                string[,] eltTable = null;

                // Like GetElements, this doubles the shared engine's Timeout and does not restore
                // it; it happens before the first table read.
                snmpEngine.Timeout *= 2;

                // Columns 2 to 20 map to label, name, status, IMEI, model, name again, selected
                // SIM and radio details; column 1 is not mapped.
                if (snmpEngine.GetAllQuickTable(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.7.12.1", ref eltTable, ref elt_number, 20, "1", true))
                {
                    for (int nbelt = 1; nbelt <= elt_number; nbelt++)
                    {
                        SnmpCellularElementState snmpCellularElementState = new SnmpCellularElementState();

                        // Ajout d'un WAN 
                        index++;
                        for (int j = 1; j <= 20; j++)
                        {
                            // Any cell containing "SNMP" is rewritten to "-" inside the table
                            // itself before mapping, so string fields show "-" instead of the
                            // marker text.
                            if (eltTable[j, nbelt].Contains("SNMP"))
                                eltTable[j, nbelt] = "-";

                            switch (j)
                            {
                                case 2:
                                    snmpCellularElementState.Label = eltTable[j, nbelt];
                                    break;
                                // Columns are visited in ascending order, so the name from column
                                // 7 overwrites the one from column 3, and column 7's value is the
                                // Name used for the network-table lookup below.
                                case 3:
                                    snmpCellularElementState.Name = eltTable[j, nbelt];
                                    break;
                                case 4:
                                    // As with Ethernet elements, only "2" gives Status 1 and any
                                    // other text gives 0. A successful interface lookup below
                                    // replaces this value.
                                    if (eltTable[j, nbelt] == "2")
                                        snmpCellularElementState.Status = 1;
                                    else
                                        snmpCellularElementState.Status = 0;
                                    break;
                                case 5:
                                    snmpCellularElementState.Imei = eltTable[j, nbelt];
                                    break;
                                case 6:
                                    snmpCellularElementState.Model = eltTable[j, nbelt];
                                    break;
                                case 7:
                                    snmpCellularElementState.Name = eltTable[j, nbelt];
                                    break;
                                case 8:
                                    // The selected SIM is parsed as an integer. A non-numeric
                                    // value throws, and the catch below clears every cellular
                                    // element.
                                    snmpCellularElementState.SimSelected = new int?(Convert.ToInt32(eltTable[j, nbelt]));
                                    break;
                                case 9:
                                    snmpCellularElementState.SimState = eltTable[j, nbelt];
                                    break;
                                case 10:
                                    snmpCellularElementState.SimImsi = eltTable[j, nbelt];
                                    break;
                                case 11:
                                    snmpCellularElementState.AttachMode = eltTable[j, nbelt];
                                    break;
                                case 12:
                                    snmpCellularElementState.Operator = eltTable[j, nbelt];
                                    break;
                                case 13:
                                    snmpCellularElementState.Mcc = eltTable[j, nbelt];
                                    break;
                                case 14:
                                    snmpCellularElementState.Mnc = eltTable[j, nbelt];
                                    break;
                                case 15:
                                    snmpCellularElementState.BaseLac = eltTable[j, nbelt];
                                    break;
                                case 16:
                                    snmpCellularElementState.BaseCid = eltTable[j, nbelt];
                                    break;
                                case 17:
                                    snmpCellularElementState.RegistrationClass = eltTable[j, nbelt];
                                    break;
                                case 18:
                                    snmpCellularElementState.AccessTech = eltTable[j, nbelt];
                                    break;
                                case 19:
                                    snmpCellularElementState.BandName = eltTable[j, nbelt];
                                    break;
                                case 20:
                                    snmpCellularElementState.Arfcn = eltTable[j, nbelt];
                                    break;
                            }
                        }

                        int nameIndex = 0;
                        int elt1Number = 0;
                        string[,] elt1Table = null;

                        // The network table is read once per cellular element. The row whose name
                        // (column 2) equals this element's Name gives its interface index from
                        // column 4, the same column GetNetworks reads as InterfaceIndex.
                        if (snmpEngine.GetAllQuickTable(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.7.1.1", ref elt1Table, ref elt1Number, 10, "1", true))
                        {
                            for (int nbelt1 = 1; nbelt1 <= elt1Number; nbelt1++)
                            {
                                for (int j = 1; j <= 10; j++)
                                {
                                    // Only column 2 matters in this inner loop. The first match
                                    // wins: once nameIndex is non-zero, the check at j = 1 breaks
                                    // the inner loop for each later row before column 2 is
                                    // reached.
                                    if (j == 2)
                                    {
                                        if (snmpCellularElementState.Name == elt1Table[j, nbelt1])
                                            nameIndex = Convert.ToInt32(elt1Table[4, nbelt1]);
                                    }
                                    // A match whose column 4 is 0 leaves nameIndex at 0. That
                                    // counts as no match, so scanning goes on with the next row.
                                    if (nameIndex != 0)
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // A failed network-table read drops every cellular element, including
                            // those already added in earlier iterations.
                            snmpCellularElementFetchingResponse.IsResponseReceived = false;
                            snmpCellularElementFetchingResponse.SnmpCellularElementStates.Clear();
                            return snmpCellularElementFetchingResponse;
                        }

                        // With no matching network, the element is still added, but without
                        // interface index, MAC address, rate or MTU.
                        if (nameIndex != 0)
                        {
                            elt1Number = 0;
                            elt1Table = null;

                            // The interface table is walked once per matched element. The row
                            // whose column 1 equals nameIndex gives the MAC (column 6), status
                            // (column 8), rate (column 5) and MTU (column 4).
                            if (snmpEngine.GetAllQuickTable(snmpRequest.ProductIPAddress, "1.3.6.1.2.1.2.2.1", ref elt1Table, ref elt1Number, 8, "1", true))
                            {
                                int intfIndex = -1;
                                for (int nbelt1 = 1; nbelt1 <= elt1Number; nbelt1++)
                                {
                                    if (nameIndex == Convert.ToInt32(elt1Table[1, nbelt1]))
                                    {
                                        intfIndex = nbelt1;
                                        break;
                                    }
                                }
                                if (intfIndex != -1)
                                {
                                    snmpCellularElementState.InterfaceIndex = new int?(nameIndex);
                                    snmpCellularElementState.MACAddress = elt1Table[6, intfIndex].Replace(" ", ":");
                                    // Status is overwritten with the interface table's raw column
                                    // 8 value, replacing the 0/1 taken from the cellular table's
                                    // column 4.
                                    snmpCellularElementState.Status = new int?(Convert.ToInt32(elt1Table[8, intfIndex]));
                                    snmpCellularElementState.Rate = new decimal?((decimal)Convert.ToInt64(elt1Table[5, intfIndex]));
                                    snmpCellularElementState.Mtu = new int?(Convert.ToInt32(elt1Table[4, intfIndex]));
                                }
                            }
                            else
                            {
                                snmpCellularElementFetchingResponse.IsResponseReceived = false;
                                snmpCellularElementFetchingResponse.SnmpCellularElementStates.Clear();
                                return snmpCellularElementFetchingResponse;
                            }
                        }

                        // Index counts from 1 in table order. Type is fixed as Wan whatever the
                        // table says.
                        snmpCellularElementState.Type = EElementType.Wan;
                        snmpCellularElementState.Index = index;
                        snmpCellularElementFetchingResponse.IsResponseReceived = true;
                        snmpCellularElementFetchingResponse.SnmpCellularElementStates.Add(snmpCellularElementState);
                    }
                }
                else
                {
                    snmpCellularElementFetchingResponse.IsResponseReceived = false;
                    snmpCellularElementFetchingResponse.SnmpCellularElementStates.Clear();
                    return snmpCellularElementFetchingResponse;
                }

            }
            catch (Exception e)
            {
                logger.LogError("Error during SnmpRequestHandlerForNProducts.GetCellularElements, error " + e.Message);
                snmpCellularElementFetchingResponse.IsResponseReceived = false;
                snmpCellularElementFetchingResponse.SnmpCellularElementStates.Clear();
                return snmpCellularElementFetchingResponse;
            }

            return snmpCellularElementFetchingResponse;
        }

        /// <summary>
        /// Produces exactly one GPS element. Its position fields are filled only when one
        /// colon-separated status string parses into nine fields, and the response is marked
        /// received unless an exception occurs.
        /// </summary>
        public override SnmpGpsElementFetchingResponse GetGpsElements(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
        {
            SnmpGpsElementFetchingResponse snmpGpsElementFetchingResponse = new SnmpGpsElementFetchingResponse();
            snmpGpsElementFetchingResponse.ProductId = snmpRequest.ProductId;
            snmpGpsElementFetchingResponse.IsResponseReceived = false;

            try
            {
                int index = 0;
                string gps_string = "";

                // If the GET fails, or its value contains "SNMP", gps_string stays empty. The
                // element is still produced, with only its fixed fields set.
                if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.9.8.1.10.0"))
                {
                    gps_string = snmpEngine.Result[0].Value.ToString();
                    if (gps_string.Contains("SNMP"))
                        gps_string = "";
                }
                SnmpGpsElementState gpsEltState = new SnmpGpsElementState();
                index++;
                // Name, Label, Index 1 and Type are fixed values, so a product always reports a
                // single GPS element called "Gps".
                gpsEltState.Name = "Gps";
                gpsEltState.Label = "";
                gpsEltState.Index = index;
                gpsEltState.Type = EElementType.Gps;
                // Splitting an empty string yields one empty field. That fails the nine-field
                // check below, so no numbers are parsed.
                string[] gps = gps_string.Split(Convert.ToChar(":"), StringSplitOptions.None);
                // Exactly nine fields are needed. Field 0 is parsed as the status, field 1 as the
                // dimension, and fields 4 to 8 as latitude, longitude, altitude, speed and course.
                // Invariant culture fixes the decimal separator to ".", so "45.5" parses the same
                // on any server locale.
                if (gps.Length == 9)
                {
                    gpsEltState.Status = Int32.Parse(gps[0], System.Globalization.CultureInfo.InvariantCulture);
                    gpsEltState.Dimension = Double.Parse(gps[1], System.Globalization.CultureInfo.InvariantCulture);
                    // The reception time is the server's UTC clock when parsing starts, not a time
                    // from the device. It is set only when the string was parsed.
                    gpsEltState.ReceptionDateTime_Utc = DateTime.UtcNow;
                    gpsEltState.Latitude = Double.Parse(gps[4], System.Globalization.CultureInfo.InvariantCulture);
                    gpsEltState.Longitude = Double.Parse(gps[5], System.Globalization.CultureInfo.InvariantCulture);
                    gpsEltState.Altitude = Double.Parse(gps[6], System.Globalization.CultureInfo.InvariantCulture);
                    gpsEltState.Speed = Double.Parse(gps[7], System.Globalization.CultureInfo.InvariantCulture);
                    gpsEltState.CourseDirection = Double.Parse(gps[8], System.Globalization.CultureInfo.InvariantCulture);
                }
                // The flag is true even when the GET failed or the string was not parsed. A caller
                // can only tell the difference by looking at the element's position fields.
                snmpGpsElementFetchingResponse.IsResponseReceived = true;
                snmpGpsElementFetchingResponse.SnmpGpsElementStates.Add(gpsEltState);
            }
            catch (Exception e)
            {
                // A parse failure, such as non-numeric text in a used field, clears the single
                // element and marks the response as not received.
                logger.LogError("Error during SnmpRequestHandlerForNProducts.GetGpsElements, error " + e.Message);
                snmpGpsElementFetchingResponse.IsResponseReceived = false;
                snmpGpsElementFetchingResponse.SnmpGpsElementStates.Clear();
                return snmpGpsElementFetchingResponse;
            }
            return snmpGpsElementFetchingResponse;
        }

        /// <summary>
        /// Lists wireless functions from a 21-column table, one SnmpFunctionState per row. It maps
        /// role, band, channel, security, BSSID, interface index, association count and signal
        /// strength.
        /// </summary>
        public override SnmpFunctionFetchingResponse GetFunctions(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
        {
            SnmpFunctionFetchingResponse snmpFunctionFetchingResponse = new SnmpFunctionFetchingResponse();
            snmpFunctionFetchingResponse.ProductId = snmpRequest.ProductId;
            snmpFunctionFetchingResponse.IsResponseReceived = false;

            try
            {
                int index;
                int j;
                int num1 = 0;
                string[,] functionsTable = null;

                // Unlike GetNetworks, the flag is set as soon as the table read succeeds. A
                // product with zero functions therefore returns IsResponseReceived true with an
                // empty list.
                if (snmpEngine.GetAllQuickTable(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.7.2.1", ref functionsTable, ref num1, 21, "1", true))
                {
                    snmpFunctionFetchingResponse.IsResponseReceived = true;

                    for (int i = 1; i <= num1; i++)
                    {
                        SnmpFunctionState functionState = new SnmpFunctionState();

                        // Columns used: 1 index, 2 SSID, 3 role, 4 band, 5 channel, 7 enable, 8
                        // physical element, 9 security, 11 associations, 13 BSSID, 14 connection
                        // flag, 16 dBm, 20 name and 21 interface index.
                        functionState.EltPhy = Convert.ToInt32(functionsTable[8, i]);
                        functionState.Index = Convert.ToInt32(functionsTable[1, i]);
                        functionState.Ssid = functionsTable[2, i];
                        functionState.Role = (ETypeRole)Convert.ToInt32(functionsTable[3, i]);

                        // An isolating access point is folded into Access_Point with IsIsolatingAP
                        // set to true. Any other role keeps its value, and IsIsolatingAP keeps its
                        // default.
                        switch (functionState.Role)
                        {
                            case ETypeRole.Access_Point:
                                functionState.IsIsolatingAP = false;
                                break;

                            case ETypeRole.Isolating_Access_Point:
                                functionState.Role = ETypeRole.Access_Point;
                                functionState.IsIsolatingAP = true;
                                break;
                        }

                        // Band is set only when column 4 is above 0, and Channel only when column
                        // 5 is above 0. A zero leaves Band at its default and Channel null.
                        index = Convert.ToInt32(functionsTable[4, i]);
                        if (index > 0)
                        {
                            functionState.Band = (EWifiBandType)Convert.ToInt32(functionsTable[4, i]);
                        }

                        j = Convert.ToInt32(functionsTable[5, i]);
                        if (j > 0)
                        {
                            functionState.Channel = new int?(Convert.ToInt32(functionsTable[5, i]));
                        }

                        functionState.Enable = Convert.ToInt32(functionsTable[7, i]);
                        functionState.Security = (EFunctionSecurity)Convert.ToInt32(functionsTable[9, i]);

                        // BSSID bytes separated by spaces or dashes are both normalised to colons,
                        // so "00-11 22" becomes "00:11:22".
                        string bssid = functionsTable[13, i].ToString().Replace(" ", ":");
                        functionState.BSsid = bssid.Replace("-", ":");

                        functionState.Name = functionsTable[20, i];
                        // "Null" in column 21 leaves InterfaceIndex null. Any other value must be
                        // numeric, or the catch clears all functions.
                        if (functionsTable[21, i] != "Null")
                        {
                            functionState.InterfaceIndex = new int?(Convert.ToInt32(functionsTable[21, i]));
                        }

                        functionState.AssociationsNumber = Convert.ToInt32(functionsTable[11, i]);
                        // A non-zero column 14 means the signal in column 16 is used, and
                        // Dbm2percent turns it into a percentage for the request's ProductRange. A
                        // zero gives the fixed values -100 dBm and 0 percent.
                        if (Convert.ToInt32(functionsTable[14, i]) != 0)
                        {
                            functionState.Signal_dBm = Convert.ToInt32(functionsTable[16, i]);
                            functionState.SignalPrct = ConvertExtensions.Dbm2percent(functionState.Signal_dBm, snmpRequest.ProductRange);
                        }
                        else
                        {
                            functionState.Signal_dBm = -100;
                            functionState.SignalPrct = 0;
                        }

                        // Both timestamps get the same server-side instant, because the device
                        // reports no production time in this table.
                        functionState.ReceptionDateTime_Utc = DateTime.UtcNow;
                        functionState.ProductionDateTime_Utc = functionState.ReceptionDateTime_Utc;

                        snmpFunctionFetchingResponse.SnmpFunctionStates.Add(functionState);
                    }
                }
                else
                {
                    snmpFunctionFetchingResponse.IsResponseReceived = false;
                    snmpFunctionFetchingResponse.SnmpFunctionStates.Clear();
                    return snmpFunctionFetchingResponse;
                }
            }
            catch (Exception e)
            {
                logger.LogError("Error during SnmpRequestHandlerForNProducts.GetFunctions, error " + e.Message);
                snmpFunctionFetchingResponse.IsResponseReceived = false;
                snmpFunctionFetchingResponse.SnmpFunctionStates.Clear();
                return snmpFunctionFetchingResponse;
            }

            return snmpFunctionFetchingResponse;
        }

        /// <summary>
        /// Refreshes one function's live values with a single multi-OID GET. Which values are read
        /// depends on the function's role, and the role and index come from the request rather than
        /// from the device.
        /// </summary>
        public override SnmpFunctionStateFetchingResponse GetFunctionState(ILogger logger, SnmpEngine snmpEngine, SnmpFunctionStateFetchingRequest snmpFunctionStateFetchingRequest)
        {
            SnmpFunctionStateFetchingResponse snmpFunctionStateFetchingResponse = new SnmpFunctionStateFetchingResponse();
            snmpFunctionStateFetchingResponse.ProductId = snmpFunctionStateFetchingRequest.ProductId;
            snmpFunctionStateFetchingResponse.FunctionId = snmpFunctionStateFetchingRequest.FunctionId;

            try
            {
                // The OIDs come from GetFunctionRecordOidTable, and the answers are read back by
                // position in that same order. The role cases there and in the switch below must
                // list the same roles and the same number of OIDs, in the same order.
                List<string> oidTable = GetFunctionRecordOidTable(snmpFunctionStateFetchingRequest);

                SnmpSharpNet.VbCollection vbCollectionResult = snmpEngine.GetMultipleSnmp(snmpFunctionStateFetchingRequest.ProductIPAddress, oidTable.ToArray());
                if (vbCollectionResult is not null)
                {
                    SnmpFunctionState snmpFunctionState = new SnmpFunctionState();
                    snmpFunctionState.Index = snmpFunctionStateFetchingRequest.FunctionIndex;
                    snmpFunctionState.Role = snmpFunctionStateFetchingRequest.FunctionRole;

                    // tmpIndex walks the result positions. It advances after every slot, including
                    // skipped ones, so later slots stay aligned.
                    int tmpIndex = 0;

                    switch (snmpFunctionState.Role)
                    {
                        case ETypeRole.Access_Point:
                        case ETypeRole.Mesh:
                        case ETypeRole.Isolating_Access_Point:
                            // A value containing "SNMP" is skipped and its field keeps its
                            // default, but tmpIndex still advances. Access-point, mesh and
                            // isolating roles read channel, associations and BSSID, in that order.
                            if (!vbCollectionResult[tmpIndex].Value.ToString().Contains("SNMP")) snmpFunctionState.Channel = new int?(Convert.ToInt32(vbCollectionResult[tmpIndex].Value.ToString()));
                            tmpIndex++;
                            if (!vbCollectionResult[tmpIndex].Value.ToString().Contains("SNMP")) snmpFunctionState.AssociationsNumber = Convert.ToInt32(vbCollectionResult[tmpIndex].Value.ToString());
                            tmpIndex++;
                            if (!vbCollectionResult[tmpIndex].Value.ToString().Contains("SNMP")) snmpFunctionState.BSsid = vbCollectionResult[tmpIndex].Value.ToString().Replace(" ", ":");
                            tmpIndex++;
                            break;

                        case ETypeRole.Station:
                        case ETypeRole.Sentinel:
                        case ETypeRole.Virtual_STA:
                            // Station-like roles read seven slots in order: SSID, channel,
                            // security, signal percentage, BSSID, connection state and signal dBm.
                            if (!vbCollectionResult[tmpIndex].Value.ToString().Contains("SNMP")) snmpFunctionState.Ssid = vbCollectionResult[tmpIndex].Value.ToString();
                            tmpIndex++;
                            if (!vbCollectionResult[tmpIndex].Value.ToString().Contains("SNMP")) snmpFunctionState.Channel = new int?(Convert.ToInt32(vbCollectionResult[tmpIndex].Value.ToString()));
                            tmpIndex++;
                            if (!vbCollectionResult[tmpIndex].Value.ToString().Contains("SNMP")) snmpFunctionState.Security = (EFunctionSecurity)Convert.ToInt32(vbCollectionResult[tmpIndex].Value.ToString());
                            tmpIndex++;
                            // SignalPrct is taken directly from the device's value here; it is not
                            // derived with Dbm2percent as in GetFunctions.
                            if (!vbCollectionResult[tmpIndex].Value.ToString().Contains("SNMP")) snmpFunctionState.SignalPrct = Convert.ToInt32(vbCollectionResult[tmpIndex].Value.ToString());
                            tmpIndex++;
                            if (!vbCollectionResult[tmpIndex].Value.ToString().Contains("SNMP")) snmpFunctionState.BSsid = vbCollectionResult[tmpIndex].Value.ToString().Replace(" ", ":");
                            tmpIndex++;
                            // IsConnected is true only when the state value equals 9. Any other
                            // number, or a skipped slot, leaves it false.
                            if (!vbCollectionResult[tmpIndex].Value.ToString().Contains("SNMP")) snmpFunctionState.IsConnected = (Convert.ToInt32(vbCollectionResult[tmpIndex].Value.ToString()) == 9);
                            tmpIndex++;
                            // Signal_dBm depends on IsConnected from the previous slot, so the
                            // connection-state OID must stay before the dBm OID. When the function
                            // is not connected, the value is forced to -100 whatever the device
                            // reports.
                            if (!vbCollectionResult[tmpIndex].Value.ToString().Contains("SNMP"))
                            {
                                if (snmpFunctionState.IsConnected)
                                    snmpFunctionState.Signal_dBm = Convert.ToInt32(vbCollectionResult[tmpIndex].Value.ToString());
                                else
                                    snmpFunctionState.Signal_dBm = -100;
                            }
                            tmpIndex++;
                            break;
                    }

                    // For a role that matches no case, no slot is read, but a state with only
                    // Index, Role and timestamps is still returned as received.
                    snmpFunctionState.ReceptionDateTime_Utc = DateTime.UtcNow;
                    snmpFunctionState.ProductionDateTime_Utc = snmpFunctionState.ReceptionDateTime_Utc;
                    snmpFunctionStateFetchingResponse.SnmpFunctionState = snmpFunctionState;
                    snmpFunctionStateFetchingResponse.IsResponseReceived = true;
                }
                else
                {
                    // A null collection returns without a SnmpFunctionState, so callers must check
                    // IsResponseReceived before using that property.
                    snmpFunctionStateFetchingResponse.IsResponseReceived = false;
                }
            }
            catch (Exception e)
            {
                logger.LogError("Error during SnmpRequestHandlerForNProducts.UpdateAdvancedFunctionData, error " + e.Message);
                snmpFunctionStateFetchingResponse.IsResponseReceived = false;
                return snmpFunctionStateFetchingResponse;
            }
            return snmpFunctionStateFetchingResponse;
        }

        /// <summary>
        /// Builds the per-role OID list that GetFunctionState reads back by position. Each OID is a
        /// column prefix of the function table walked by GetFunctions, followed by the function's
        /// row index. For example, FunctionIndex 3 gives "1.3.6.1.4.1.28097.7.2.1.5.3" for the
        /// channel column. A role not listed here yields an empty list.
        /// </summary>
        public override List<string> GetFunctionRecordOidTable(SnmpFunctionStateFetchingRequest snmpFunctionStateFetchingRequest)
        {
            List<string> oidTable = new List<string>();
            switch (snmpFunctionStateFetchingRequest.FunctionRole)
            {
                case ETypeRole.Access_Point:
                case ETypeRole.Mesh:
                case ETypeRole.Isolating_Access_Point:
                    // Access-point-like roles use columns 5, 11 and 13, which GetFunctions reads
                    // as Channel, AssociationsNumber and BSsid.
                    oidTable.Add("1.3.6.1.4.1.28097.7.2.1.5." + snmpFunctionStateFetchingRequest.FunctionIndex);
                    oidTable.Add("1.3.6.1.4.1.28097.7.2.1.11." + snmpFunctionStateFetchingRequest.FunctionIndex);
                    oidTable.Add("1.3.6.1.4.1.28097.7.2.1.13." + snmpFunctionStateFetchingRequest.FunctionIndex);
                    break;

                case ETypeRole.Station:
                case ETypeRole.Sentinel:
                case ETypeRole.Virtual_STA:
                    // Station-like roles use columns 2, 5, 9, 12, 13, 14 and 16, in the order
                    // GetFunctionState expects. Column 14 must come before 16 because the dBm
                    // reading depends on the connection state.
                    oidTable.Add("1.3.6.1.4.1.28097.7.2.1.2." + snmpFunctionStateFetchingRequest.FunctionIndex);
                    oidTable.Add("1.3.6.1.4.1.28097.7.2.1.5." + snmpFunctionStateFetchingRequest.FunctionIndex);
                    oidTable.Add("1.3.6.1.4.1.28097.7.2.1.9." + snmpFunctionStateFetchingRequest.FunctionIndex);
                    oidTable.Add("1.3.6.1.4.1.28097.7.2.1.12." + snmpFunctionStateFetchingRequest.FunctionIndex);
                    oidTable.Add("1.3.6.1.4.1.28097.7.2.1.13." + snmpFunctionStateFetchingRequest.FunctionIndex);
                    oidTable.Add("1.3.6.1.4.1.28097.7.2.1.14." + snmpFunctionStateFetchingRequest.FunctionIndex);
                    oidTable.Add("1.3.6.1.4.1.28097.7.2.1.16." + snmpFunctionStateFetchingRequest.FunctionIndex);
                    break;
            }
            return oidTable;
        }

        /// <summary>
        /// Lists the stations currently associated with one function by walking an 8-column
        /// association table and keeping only the rows whose BSSID equals the request's BSsid. Any
        /// failure yields an empty list and no error flag.
        /// </summary>
        public override List<SnmpFunctionState> GetFunctionCurrentAssociations(ILogger logger, SnmpEngine snmpEngine, SnmpFunctionCurrentLinkFetchingRequest snmpFunctionCurrentLinkFetchingRequest)
        {
            List<SnmpFunctionState> functionStates = new List<SnmpFunctionState>();

            try
            {
                string[,] visitTable = null;
                int i = 0;
                int index;
                // number starts at the request's expected association count and is passed by
                // reference. The value left in it after the call bounds the loop.
                int number = snmpFunctionCurrentLinkFetchingRequest.ProductAssociationsNumber;

                // When the read fails or reports zero rows, the method returns an empty list,
                // which callers cannot tell apart from a function with no stations.
                if (snmpEngine.GetAllQuickTable(snmpFunctionCurrentLinkFetchingRequest.ProductIPAddress, "1.3.6.1.4.1.28097.7.9.1", ref visitTable, ref number, 8, null, false)
                    && number > 0)
                {
                    for (index = 1; index <= number; ++index)
                    {
                        // Dashes and spaces are normalised before the comparison, so the request's BSsid
                        // must use colons.
                        if (snmpFunctionCurrentLinkFetchingRequest.BSsid == visitTable[4, index].Replace(" ", ":").Replace("-", ":"))
                        {
                            // i counts only the matching rows, so Index numbers the returned
                            // associations from 1. If rows 2 and 5 match, they get Index 1 and 2.
                            ++i;
                            SnmpFunctionState functionState = new SnmpFunctionState();

                            functionState.IsConnected = true;
                            functionState.Index = i;
                            functionState.BSsid = visitTable[4, index].Replace(" ", ":").Replace("-", ":").Replace(" " , ":");
                            // Column 2 is the station MAC, 3 the SSID, 5 the name and 6 the signal
                            // in dBm. The dBm value is converted to a percentage with the
                            // request's ProductRange.
                            functionState.MACAddress = visitTable[2, index].Replace(" ", ":").Replace("-", ":");
                            functionState.Ssid = visitTable[3, index];
                            functionState.Name = visitTable[5, index];
                            functionState.Signal_dBm = Convert.ToInt32(visitTable[6, index]);
                            functionState.SignalPrct = ConvertExtensions.Dbm2percent(functionState.Signal_dBm, snmpFunctionCurrentLinkFetchingRequest.ProductRange);
                            functionState.ReceptionDateTime_Utc = DateTime.UtcNow;
                            functionState.ProductionDateTime_Utc = functionState.ReceptionDateTime_Utc;
                            functionStates.Add(functionState);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception, for instance a non-numeric dBm value, clears every association
                // already matched.
                logger.LogError("Error during SnmpRequestHandlerForNProducts.GetFunctionCurrentAssociation, error " + e.Message);
                functionStates.Clear();
            }

            return functionStates;
        }

        /// <summary>
        /// Lists the current mesh links from a 14-column table, one SnmpMeshLinkData per row, with
        /// no filtering by function. Any failure returns an empty list.
        /// </summary>
        public override List<SnmpMeshLinkData> GetFunctionCurrentMeshLinks(ILogger logger, SnmpEngine snmpEngine, SnmpFunctionCurrentLinkFetchingRequest snmpFunctionCurrentLinkFetchingRequest)
        {
            List<SnmpMeshLinkData> meshLinks = new List<SnmpMeshLinkData>();

            try
            {
                string[,] meshTable = null;
                int i = 0;
                int index;
                // As with associations, the count passed in is the request's
                // ProductAssociationsNumber, and the value GetAllQuickTable leaves in number
                // bounds the loop.
                int number = snmpFunctionCurrentLinkFetchingRequest.ProductAssociationsNumber;

                if (snmpEngine.GetAllQuickTable(snmpFunctionCurrentLinkFetchingRequest.ProductIPAddress, "1.3.6.1.4.1.28097.7.11.1", ref meshTable, ref number, 14, "1", false)
                    && number > 0)
                {
                    for (index = 1; index <= number; ++index)
                    {
                        ++i;
                        // Each row maps straight to one link. MAC address and next hop get colons
                        // in place of spaces, IsDnsValid is true only when column 10 is 1, and
                        // Status is worked out by NetworkTools.GetMeshStatus from the whole table
                        // and the row number.
                        SnmpMeshLinkData snmpMeshLinkData = new SnmpMeshLinkData
                        {
                            Index = Convert.ToInt32(meshTable[1, index]),
                            MACAddress = meshTable[2, index].Replace(" ", ":"),
                            NextHop = meshTable[3, index].Replace(" ", ":"),
                            PhysicalName = meshTable[4, index],
                            Metric = Convert.ToInt32(meshTable[5, index]),
                            DiscoveryTimeOut = Convert.ToInt32(meshTable[6, index]),
                            DiscoveryRetries = Convert.ToInt32(meshTable[7, index]),
                            Status = NetworkTools.GetMeshStatus(meshTable, index),
                            IsDnsValid = (Convert.ToInt32(meshTable[10, index]) == 1),
                            MeshId = meshTable[13, index],
                            WlanIndex = Convert.ToInt32(meshTable[14, index]),
                        };
                        meshLinks.Add(snmpMeshLinkData);
                    }
                }
            }
            catch (Exception e)
            {
                // Any parse error in a row clears all links already built, so callers receive
                // either the full list or nothing.
                logger.LogError("Error during SnmpRequestHandlerForNProducts.GetFunctionCurrentMeshLins, error " + e.Message);
                meshLinks.Clear();
            }

            return meshLinks;
        }

        /// <summary>
        /// Returns true only when the GET succeeds and its integer equals
        /// HasPendingForApplyConfigurationStatusValue. A failed GET returns false. There is no try
        /// block, so non-numeric text makes Convert.ToInt32 throw to the caller.
        /// </summary>
        public override bool DoesProductHaveConfigurationAwaitingApplication(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
        {
            bool hasPendingModification = false;

            if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.1.2.6.0"))
            {
                hasPendingModification = Convert.ToInt32(snmpEngine.Result[0].Value.ToString()) == SnmpRequestHandler.HasPendingForApplyConfigurationStatusValue;
            }

            return hasPendingModification;
        }

        /// <summary>
        /// Reads all nine telemetry settings in one multi-OID GET and maps them by position.
        /// SetTelemetrySetting writes the same scalars, plus two more that take the collection
        /// interval.
        /// </summary>
        public override SnmpTelemetrySettingStateFetchingResponse GetTelemetrySetting(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
        {
            SnmpTelemetrySettingStateFetchingResponse snmpTelemetrySettingStateFetchingResponse = new SnmpTelemetrySettingStateFetchingResponse();
            snmpTelemetrySettingStateFetchingResponse.ProductId = snmpRequest.ProductId;
            snmpTelemetrySettingStateFetchingResponse.IsResponseReceived = false;

            try
            {
                // The list order fixes result positions 0 to 8: collection enabled, collection
                // interval, wireless scan, wireless data, GPS data, transfer enabled, server port,
                // transfer interval and maximum buffer size.
                List<string> oidTable = new List<string>();
                oidTable.Add("1.3.6.1.4.1.28097.10.9.1.0");
                oidTable.Add("1.3.6.1.4.1.28097.10.9.2.0");
                oidTable.Add("1.3.6.1.4.1.28097.10.9.4.1.0");
                oidTable.Add("1.3.6.1.4.1.28097.10.9.5.1.0");
                oidTable.Add("1.3.6.1.4.1.28097.10.9.3.1.0");
                oidTable.Add("1.3.6.1.4.1.28097.10.9.6.1.0");
                oidTable.Add("1.3.6.1.4.1.28097.10.9.6.2.0");
                oidTable.Add("1.3.6.1.4.1.28097.10.9.6.3.0");
                oidTable.Add("1.3.6.1.4.1.28097.10.9.6.4.0");

                SnmpSharpNet.VbCollection result = snmpEngine.GetMultipleSnmp(snmpRequest.ProductIPAddress, oidTable.ToArray());

                if (result is not null)
                {
                    // Each on/off setting is true only when its integer equals EnabledStatusValue;
                    // every other value, including DisabledStatusValue, gives false. Non-numeric
                    // text throws, and the catch marks the response as not received.
                    snmpTelemetrySettingStateFetchingResponse.IsTelemetryCollectionEnabled = Convert.ToInt32(result[0].Value.ToString()) == SnmpRequestHandler.EnabledStatusValue ? true : false;
                    snmpTelemetrySettingStateFetchingResponse.TelemetryCollectionInterval_S = Convert.ToInt32(result[1].Value.ToString());
                    snmpTelemetrySettingStateFetchingResponse.IsTelemetryWirelessScanlEnabled = Convert.ToInt32(result[2].Value.ToString()) == SnmpRequestHandler.EnabledStatusValue ? true : false;
                    snmpTelemetrySettingStateFetchingResponse.IsTelemetryWirelessDataCollectionEnabled = Convert.ToInt32(result[3].Value.ToString()) == SnmpRequestHandler.EnabledStatusValue ? true : false;
                    snmpTelemetrySettingStateFetchingResponse.IsTelemetryGpsDataCollectionEnabled = Convert.ToInt32(result[4].Value.ToString()) == SnmpRequestHandler.EnabledStatusValue ? true : false;
                    snmpTelemetrySettingStateFetchingResponse.IsTelemetryTransferEnabled = Convert.ToInt32(result[5].Value.ToString()) == SnmpRequestHandler.EnabledStatusValue ? true : false;
                    snmpTelemetrySettingStateFetchingResponse.TelemetryServerPort = Convert.ToInt32(result[6].Value.ToString());
                    snmpTelemetrySettingStateFetchingResponse.TelemetryTransferInterval_S = Convert.ToInt32(result[7].Value.ToString());
                    snmpTelemetrySettingStateFetchingResponse.TelemetryMaxBufferSize = Convert.ToInt32(result[8].Value.ToString());

                    snmpTelemetrySettingStateFetchingResponse.IsResponseReceived = true;
                }
                else
                {
                    snmpTelemetrySettingStateFetchingResponse.IsResponseReceived = false;
                    return snmpTelemetrySettingStateFetchingResponse;
                }
            }
            catch (Exception e)
            {
                // Fields mapped before the exception keep their values, but IsResponseReceived
                // false tells callers to ignore them.
                logger.LogError("Error during SnmpRequestHandlerForNProducts.GetTelemetrySetting, error " + e.Message);
                snmpTelemetrySettingStateFetchingResponse.IsResponseReceived = false;
                return snmpTelemetrySettingStateFetchingResponse;
            }

            return snmpTelemetrySettingStateFetchingResponse;
        }

        /// <summary>
        /// Starts a scan by writing Integer32 1 to one scalar. A true result only means the SET was
        /// accepted; completion is not awaited here.
        /// </summary>
        public override bool StartWifiScan(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
        {
            bool isScanStarting = false;
            SnmpSharpNet.Vb enableVb = new SnmpSharpNet.Vb(new SnmpSharpNet.Oid("1.3.6.1.4.1.28097.7.5.0"), new SnmpSharpNet.Integer32(1));

            // Enable scan
            if (snmpEngine.SetSnmp(snmpRequest.ProductIPAddress, enableVb))
            {
                isScanStarting = true;
            }

            return isScanStarting;
        }

        /// <summary>
        /// Reports the scan as available only when the GET succeeds and its text is exactly
        /// "available", with case and spacing as given. No exception handling is done here.
        /// </summary>
        public override bool IstWifiScanAvailable(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
        {
            bool isAvailable = false;
            if (snmpEngine.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.7.6.0")
                && snmpEngine.Result[0].Value.ToString() == "available")
            {
                isAvailable = true;
            }
            return isAvailable;
        }


        /// <summary>
        /// Reads the scan results table. It first probes whether the firmware exposes a ninth
        /// column, then maps each row into SnmpWifiScanData.
        /// </summary>
        public override List<SnmpWifiScanData> GetWifiScanData(ILogger logger, SnmpEngine snmp, SnmpRequest snmpRequest)
        {
            int nbelt = 0;

            int number_col;

            // Test the number of colomn suivant the firmware verion. 
            try
            {
                // The GET's return value is ignored, and Result[0] is read directly. Exactly the
                // text "SNMP No-Such-Object" selects 8 columns, any other text selects 9, and an
                // exception, such as an empty Result, falls back to 8.
                snmp.GetSnmp(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.7.4.1.9");
                if (snmp.Result[0].Value.ToString() != "SNMP No-Such-Object")
                {
                    number_col = 9;
                }
                else
                {
                    number_col = 8;
                }
            }
            catch (Exception)
            {
                number_col = 8;
            }

            // The list is created outside the try, so rows added before an exception are still
            // returned.
            List<SnmpWifiScanData> snmpWifiScanDatas = new List<SnmpWifiScanData>();

            try
            {
                string[,] scanTable = null;

                // Table recovery station snmp
                if (snmp.GetAllQuickTable(snmpRequest.ProductIPAddress, "1.3.6.1.4.1.28097.7.4.1", ref scanTable, ref nbelt, number_col, "1", true))
                {
                    // Columns: 1 index, 2 SSID, 3 signal, 4 frequency, 5 mode, 6 security, 7
                    // BSSID, 8 physical label and 9 HT width when present.
                    for (int i = 1; i <= nbelt; i++)
                    {
                        SnmpWifiScanData snmpWifiScanData = new SnmpWifiScanData();
                        for (int j = 1; j <= number_col; j++)
                        {
                            switch (j)
                            {
                                case 1:
                                    snmpWifiScanData.Index = Convert.ToInt32(scanTable[j, i]);
                                    break;
                                case 2:
                                    snmpWifiScanData.Ssid = scanTable[j, i];
                                    break;
                                case 3:
                                    snmpWifiScanData.Signal = Convert.ToInt32(scanTable[j, i]);
                                    break;
                                case 4:
                                    // Channel is derived from the frequency by
                                    // NetworkTools.CalculateChannelByFreq, not read from the
                                    // device.
                                    snmpWifiScanData.Frequency = Convert.ToInt32(scanTable[j, i]);
                                    snmpWifiScanData.Channel = NetworkTools.CalculateChannelByFreq(snmpWifiScanData.Frequency);
                                    break;
                                case 5:
                                    snmpWifiScanData.Mode = scanTable[j, i];
                                    break;
                                case 6:
                                    snmpWifiScanData.Security = scanTable[j, i];
                                    break;
                                case 7:
                                    snmpWifiScanData.BSsid = scanTable[j, i];
                                    break;
                                case 8:
                                    snmpWifiScanData.PhysicalLabel = scanTable[j, i];
                                    break;
                                case 9:
                                    // HT width is parsed only when the probe above chose 9
                                    // columns; otherwise it keeps its default.
                                    snmpWifiScanData.HtWidth = Convert.ToInt32(scanTable[j, i]);
                                    break;
                            }
                        }
                        snmpWifiScanDatas.Add(snmpWifiScanData);
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike the other fetch methods, the list is not cleared on error, so callers may
                // receive a partial scan. A failed table read returns an empty list without
                // logging.
                logger.LogError("Error during SnmpRequestHandlerForNProducts.GetDataWifiScan, error " + e.Message);
            }

            return snmpWifiScanDatas;
        }

        /// <summary>
        /// Renames every SSID equal to OldSsid across three configuration tables and can also set
        /// the security mode and key. A first pass collects OIDs into slots, and a second pass
        /// writes the matching ones. The return value counts only the SSID writes that succeeded.
        /// </summary>
        public override int SetSsid(ILogger logger, SnmpEngine snmpEngine, SnmpSsidUpdateRequest snmpSsidUpdateRequest)
        {
            int errSetReque = 0;
            int oidSecuNbr = 0, oidApNbr = 0, oidStaNbr = 0;
            int oidColumnNbr;
            int i, j, k;
            string ipAddress;
            string oldSsid;
            string newSsid;
            int secuMode;
            string secuKey;
            bool updateSecuOrKey;
            // getOidTable is reused by reference for all three table reads. Each call replaces it
            // with that table's rows of OID/value pairs, addressed [column, row] from 1.
            TableSnmp[,] getOidTable = (TableSnmp[,])null;
            TableSnmp[] setOid = (TableSnmp[])null;

            ipAddress = snmpSsidUpdateRequest.ProductIPAddress;
            oldSsid = snmpSsidUpdateRequest.OldSsid;
            newSsid = snmpSsidUpdateRequest.NewSsid;
            secuMode = snmpSsidUpdateRequest.SecurityKeyMode;
            secuKey = snmpSsidUpdateRequest.SecurityKey;
            updateSecuOrKey = snmpSsidUpdateRequest.CanModifySecurityKey;

            try
            {
                int ssidNbr = 0;
                int nNbreOidSet = 0;

                // setOid starts with one slot, and slot 0 is never used. Every entry goes in at
                // nNbreOidSet after the array grows by one, so the first real entry is slot 1.
                setOid = new TableSnmp[nNbreOidSet + 1];
                nNbreOidSet = 0;
                oidColumnNbr = 18;
                // The first table is read with 18 columns. Column 4 supplies the current SSID and
                // its OID. With updateSecuOrKey set, columns 8 and 15 get the requested mode and
                // column 17 the requested key, so each row takes 4 slots, or 1 without the flag.
                if (snmpEngine.GetAllOidTable(ipAddress, "1.3.6.1.4.1.28097.8.3.4.1", ref getOidTable, ref oidSecuNbr, oidColumnNbr, "1") && oidSecuNbr > 0)
                {
                    for (j = 1; j <= oidSecuNbr; j++)
                    {
                        // ssidNbr counts rows across all three tables; the write pass below visits
                        // exactly that many rows.
                        ssidNbr++;
                        nNbreOidSet++;

                        Array.Resize<TableSnmp>(ref setOid, nNbreOidSet + 1);
                        setOid[nNbreOidSet].Oid = getOidTable[4, j].Oid;
                        setOid[nNbreOidSet].Value = getOidTable[4, j].Value;
                        if (updateSecuOrKey)
                        {
                            nNbreOidSet++;
                            Array.Resize<TableSnmp>(ref setOid, nNbreOidSet + 1);
                            setOid[nNbreOidSet].Oid = getOidTable[8, j].Oid;
                            // The value stored is the requested SecurityKeyMode as text, not the
                            // device's current mode. The write pass later sends it back as an
                            // Integer32.
                            setOid[nNbreOidSet].Value = secuMode.ToString();

                            nNbreOidSet++;
                            Array.Resize<TableSnmp>(ref setOid, nNbreOidSet + 1);
                            setOid[nNbreOidSet].Oid = getOidTable[15, j].Oid;
                            setOid[nNbreOidSet].Value = secuMode.ToString();

                            nNbreOidSet++;
                            Array.Resize<TableSnmp>(ref setOid, nNbreOidSet + 1);
                            setOid[nNbreOidSet].Oid = getOidTable[17, j].Oid;
                            setOid[nNbreOidSet].Value = secuKey;
                        }
                    }
                }

                oidColumnNbr = 22;
                // The second table is read with 22 columns. Column 4 again holds the SSID; columns
                // 13 and 19 take the mode and column 22 the key, so every row uses the same 4-slot
                // layout as the first table.
                if (snmpEngine.GetAllOidTable(ipAddress, "1.3.6.1.4.1.28097.8.3.3.1", ref getOidTable, ref oidApNbr, oidColumnNbr, "1") && oidApNbr > 0)
                {
                    for (j = 1; j <= oidApNbr; j++)
                    {
                        ssidNbr++;
                        nNbreOidSet++;

                        Array.Resize<TableSnmp>(ref setOid, nNbreOidSet + 1);
                        setOid[nNbreOidSet].Oid = getOidTable[4, j].Oid;
                        setOid[nNbreOidSet].Value = getOidTable[4, j].Value;
                        if (updateSecuOrKey)
                        {
                            nNbreOidSet++;
                            Array.Resize<TableSnmp>(ref setOid, nNbreOidSet + 1);
                            setOid[nNbreOidSet].Oid = getOidTable[13, j].Oid;
                            setOid[nNbreOidSet].Value = secuMode.ToString();

                            nNbreOidSet++;
                            Array.Resize<TableSnmp>(ref setOid, nNbreOidSet + 1);
                            setOid[nNbreOidSet].Oid = getOidTable[19, j].Oid;
                            setOid[nNbreOidSet].Value = secuMode.ToString();

                            nNbreOidSet++;
                            Array.Resize<TableSnmp>(ref setOid, nNbreOidSet + 1);
                            setOid[nNbreOidSet].Oid = getOidTable[22, j].Oid;
                            setOid[nNbreOidSet].Value = secuKey;
                        }
                    }
                }

                oidColumnNbr = 15;
                // The third table is read with 15 columns. Column 4 holds the SSID, column 5 the
                // mode and column 6 the key; there is no second mode column.
                if (snmpEngine.GetAllOidTable(ipAddress, "1.3.6.1.4.1.28097.8.3.5.1", ref getOidTable, ref oidStaNbr, oidColumnNbr, "1") && oidStaNbr > 0)
                {
                    for (j = 1; j <= oidStaNbr; j++)
                    {
                        ssidNbr++;
                        nNbreOidSet++;

                        Array.Resize<TableSnmp>(ref setOid, nNbreOidSet + 1);
                        setOid[nNbreOidSet].Oid = getOidTable[4, j].Oid;
                        setOid[nNbreOidSet].Value = getOidTable[4, j].Value;
                        if (updateSecuOrKey)
                        {
                            nNbreOidSet++;
                            Array.Resize<TableSnmp>(ref setOid, nNbreOidSet + 1);
                            setOid[nNbreOidSet].Oid = getOidTable[5, j].Oid;
                            setOid[nNbreOidSet].Value = secuMode.ToString();

                            // Incrementing twice leaves an empty slot (null Oid) in the third
                            // position. Rows from this table therefore also take 4 slots, and the
                            // write pass skips that slot through its null check.
                            nNbreOidSet++;
                            nNbreOidSet++;
                            Array.Resize<TableSnmp>(ref setOid, nNbreOidSet + 1);
                            setOid[nNbreOidSet].Oid = getOidTable[6, j].Oid;
                            setOid[nNbreOidSet].Value = secuKey;
                        }
                    }
                }
                // Worked layout with updateSecuOrKey true, one row from the first table and one
                // from the third: slots 1 to 4 hold SSID, mode, mode and key; slots 5 to 8 hold
                // SSID, mode, empty and key; ssidNbr is 2.
                if (ssidNbr > 0)
                {
                    // k always points at the SSID slot of row i on entry to each iteration. This
                    // holds only if the 4-slot or 1-slot layout built above matches the steps
                    // taken below.
                    k = 1;
                    for (i = 1; i <= ssidNbr; i++)
                    {
                        // The comparison is exact and case-sensitive. Every row across the three
                        // tables whose SSID equals oldSsid is renamed, not just the first.
                        if (setOid[k].Value == oldSsid)
                        {
                            SnmpSharpNet.Vb vbSetStr = new SnmpSharpNet.Vb(new SnmpSharpNet.Oid(setOid[k].Oid), (SnmpSharpNet.AsnType)new SnmpSharpNet.OctetString(newSsid));

                            // Only a successful SSID write increments the counter. The security
                            // writes below are neither checked nor counted.
                            if (snmpEngine.SetSnmp(ipAddress, vbSetStr))
                                errSetReque++;

                            // k now moves through this row's remaining slots in the same order
                            // they were filled: mode, second mode or empty, then key.
                            k++;
                            if (updateSecuOrKey)
                            {
                                // Set Security Mode
                                SnmpSharpNet.Vb vbSetInt1 = new SnmpSharpNet.Vb(new SnmpSharpNet.Oid(setOid[k].Oid), (SnmpSharpNet.AsnType)new SnmpSharpNet.Integer32(setOid[k].Value));
                                snmpEngine.SetSnmp(ipAddress, vbSetInt1);
                                secuMode = Convert.ToInt32(setOid[k].Value);

                                k++;

                                // Set Eap
                                if (setOid[k].Oid != null)
                                {
                                    SnmpSharpNet.Vb vbSetInt2 = new SnmpSharpNet.Vb(new SnmpSharpNet.Oid(setOid[k].Oid), (SnmpSharpNet.AsnType)new SnmpSharpNet.Integer32(setOid[k].Value));
                                    snmpEngine.SetSnmp(ipAddress, vbSetInt2);
                                }

                                k++;

                                // Set Security Key
                                SnmpSharpNet.Vb vbSetAscii = new SnmpSharpNet.Vb(new SnmpSharpNet.Oid(setOid[k].Oid), (SnmpSharpNet.AsnType)new SnmpSharpNet.OctetString(setOid[k].Value));
                                snmpEngine.SetSnmp(ipAddress, vbSetAscii);

                                k++;
                            }
                        }
                        else
                        {
                            // A row that does not match is skipped by jumping straight to the next
                            // row's SSID slot: 4 slots with security updates, 1 without.
                            if (updateSecuOrKey)
                                k = k + 4;
                            else
                                k++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged, and the count of SSID writes made before the exception is
                // still returned.
                logger.LogError(e.Message);
            }

            return errSetReque;
        }

        /// <summary>
        /// Changes every configuration entry set to OldChannel over to NewChannel. It stops at the
        /// first failed write and returns the number of writes that succeeded.
        /// </summary>
        public override int SetChannel(ILogger logger, SnmpEngine snmpEngine, SnmpChannelUpdateRequest snmpChannelUpdateRequest)
        {
            int errSetReque = 0;
            int oidConfigNbr = 0;
            int oidConfigSize;
            string ipAddress;
            int i;
            int j;
            TableSnmp[,] getOidTable = (TableSnmp[,])null;
            TableSnmp[] setOid = (TableSnmp[])null;

            ipAddress = snmpChannelUpdateRequest.ProductIPAddress;

            try
            {
                oidConfigSize = 8;
                // The table is read with 8 columns and filter "2"; column 7 holds the channel
                // value and its OID. Nothing is copied when the read fails or has no rows.
                if (snmpEngine.GetAllOidTable(ipAddress, "1.3.6.1.4.1.28097.8.2.1.1", ref getOidTable, ref oidConfigNbr, oidConfigSize, "2") && oidConfigNbr > 0)
                {
                    // The size works out to oidConfigNbr, and entries are stored from index 0,
                    // unlike SetSsid, so row j lands at j - 1.
                    setOid = new TableSnmp[oidConfigNbr - 1 + 1];
                    for (j = 1; j <= oidConfigNbr; j++)
                    {
                        setOid[j - 1].Oid = getOidTable[7, j].Oid;
                        setOid[j - 1].Value = getOidTable[7, j].Value;
                    }
                }

                if (oidConfigNbr > 0)
                {
                    i = 1;
                    while (true)
                    {
                        if (i <= oidConfigNbr)
                        {
                            // The channel is compared as decimal text, so OldChannel 36 matches
                            // only a stored value of exactly "36".
                            if (setOid[i - 1].Value == snmpChannelUpdateRequest.OldChannel.ToString())
                            {
                                SnmpSharpNet.Vb vbSet = new SnmpSharpNet.Vb(new SnmpSharpNet.Oid(setOid[i - 1].Oid), (SnmpSharpNet.AsnType)new SnmpSharpNet.Integer32(snmpChannelUpdateRequest.NewChannel));

                                // The first refused write ends the loop, so later matching rows
                                // keep the old channel. For rows holding [36, 40, 36] with
                                // OldChannel 36, both writes succeeding gives 2; if the first
                                // write fails, the result is 0.
                                if (!snmpEngine.SetSnmp(ipAddress, vbSet))
                                    break;
                                errSetReque++;
                            }
                            ++i;
                        }
                        else
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex.Message);
            }

            return errSetReque;
        }


        /// <summary>
        /// Sends the certificate bytes as one OctetString scalar. The bytes pass through
        /// Encoding.ASCII, which replaces any byte above 0x7F with '?', so only 7-bit content
        /// reaches the device unchanged.
        /// </summary>
        public override bool SetCertificate(ILogger logger, SnmpEngine snmpEngine, SnmpHttpsCertificateUpdateRequest snmpHttpsCertificateUpdateRequest, byte[] certificationArray)
        {
            string ipAddress;
            bool errSetReque = false;

            ipAddress = snmpHttpsCertificateUpdateRequest.ProductIPAddress;

            SnmpSharpNet.Vb vbSet = new SnmpSharpNet.Vb(new SnmpSharpNet.Oid(".1.3.6.1.4.1.28097.10.1.5.0"), new SnmpSharpNet.OctetString(System.Text.Encoding.ASCII.GetString(certificationArray)));

            // Despite its name, errSetReque is true on success. On failure the engine's Error
            // description is logged and false is returned.
            if (snmpEngine.SetSnmp(ipAddress, vbSet))
            {
                errSetReque = true;
            }
            else
            {
                logger.LogError(snmpEngine.Error.Description);
            }

            return errSetReque;
        }

        /// <summary>
        /// Enables or disables the HTTP server through one integer scalar: true writes 2 and false
        /// writes 1. Returns true when the SET succeeds and logs the engine's error otherwise.
        /// </summary>
        public override bool SetHttpServeur(ILogger logger, SnmpEngine snmpEngine, string productIPAddress, bool state)
        {
            string ipAddress;
            bool errSetReque = false;

            ipAddress = productIPAddress;
            SnmpSharpNet.Vb vbSet;
            if (state == true)
            {
                vbSet = new SnmpSharpNet.Vb(new SnmpSharpNet.Oid(".1.3.6.1.4.1.28097.10.1.1.0"), new SnmpSharpNet.Integer32(2));
            }
            else {
                vbSet = new SnmpSharpNet.Vb(new SnmpSharpNet.Oid(".1.3.6.1.4.1.28097.10.1.1.0"), new SnmpSharpNet.Integer32(1));
            }


            if (snmpEngine.SetSnmp(ipAddress, vbSet))
            {
                errSetReque = true;
            }
            else
            {
                logger.LogError(snmpEngine.Error.Description);
            }

            return errSetReque;
        }

        /// <summary>
        /// Same pattern as SetHttpServeur on a separate scalar: true writes 2 and false writes 1,
        /// and it returns whether the SET succeeded.
        /// </summary>
        public override bool SetHttpsServeur(ILogger logger, SnmpEngine snmpEngine, string productIPAddress, bool state)
        {
            string ipAddress;
            bool errSetReque = false;

            ipAddress = productIPAddress;
            SnmpSharpNet.Vb vbSet;
            if (state == true)
            {
                vbSet = new SnmpSharpNet.Vb(new SnmpSharpNet.Oid(".1.3.6.1.4.1.28097.10.1.3.0"), new SnmpSharpNet.Integer32(2));
            }
            else
            {
                vbSet = new SnmpSharpNet.Vb(new SnmpSharpNet.Oid(".1.3.6.1.4.1.28097.10.1.3.0"), new SnmpSharpNet.Integer32(1));
            }

            if (snmpEngine.SetSnmp(ipAddress, vbSet))
            {
                errSetReque = true;
            }
            else
            {
                logger.LogError(snmpEngine.Error.Description);
            }

            return errSetReque;
        }

        /// <summary>
        /// Writes the HTTPS port as an Integer32 exactly as given; no range check is done here.
        /// Returns whether the SET succeeded and logs the engine's error on failure.
        /// </summary>
        public override bool SetHttpsPort(ILogger logger, SnmpEngine snmpEngine, string productIPAddress, int portHttps)
        {
            string ipAddress;
            bool errSetReque = false;

            ipAddress = productIPAddress;
            SnmpSharpNet.Vb vbSet = new SnmpSharpNet.Vb(new SnmpSharpNet.Oid(".1.3.6.1.4.1.28097.10.1.4.0"), new SnmpSharpNet.Integer32(portHttps));

            if (snmpEngine.SetSnmp(ipAddress, vbSet))
            {
                errSetReque = true;
            }
            else
            {
                logger.LogError(snmpEngine.Error.Description);
            }

            return errSetReque;
        }


        /// <summary>
        /// Writes all telemetry settings as a chain of single SETs. The collection interval goes to
        /// three scalars, and each on/off flag is written as EnabledStatusValue or
        /// DisabledStatusValue.
        /// </summary>
        public override SnmpTelemetrySettingUpdateResponse SetTelemetrySetting(ILogger logger, SnmpEngine snmpEngine, SnmpTelemetrySettingUpdateRequest snmpTelemetrySettingUpdateRequest)
        {
            SnmpTelemetrySettingUpdateResponse snmpTelemetrySettingUpdateResponse = new SnmpTelemetrySettingUpdateResponse();
            snmpTelemetrySettingUpdateResponse.ProductId = snmpTelemetrySettingUpdateRequest.ProductId;


            try
            {
                // The && chain stops at the first refused write, and writes before it stay applied
                // on the device. A failure can therefore leave the settings partly updated, with
                // the engine's Error description reported in ErrorMessge.
                if (snmpEngine.SetSnmp(snmpTelemetrySettingUpdateRequest.ProductIPAddress, new SnmpSharpNet.Vb(new SnmpSharpNet.Oid("1.3.6.1.4.1.28097.10.9.1.0"), new SnmpSharpNet.Integer32(snmpTelemetrySettingUpdateRequest.IsTelemetryCollectionEnabled == true ? SnmpRequestHandler.EnabledStatusValue : SnmpRequestHandler.DisabledStatusValue)))
                    && snmpEngine.SetSnmp(snmpTelemetrySettingUpdateRequest.ProductIPAddress, new SnmpSharpNet.Vb(new SnmpSharpNet.Oid("1.3.6.1.4.1.28097.10.9.2.0"), new SnmpSharpNet.Integer32(snmpTelemetrySettingUpdateRequest.TelemetryCollectionInterval_S)))
                    && snmpEngine.SetSnmp(snmpTelemetrySettingUpdateRequest.ProductIPAddress, new SnmpSharpNet.Vb(new SnmpSharpNet.Oid("1.3.6.1.4.1.28097.10.9.4.1.0"), new SnmpSharpNet.Integer32(snmpTelemetrySettingUpdateRequest.IsTelemetryWirelessScanlEnabled == true ? SnmpRequestHandler.EnabledStatusValue : SnmpRequestHandler.DisabledStatusValue)))
                    && snmpEngine.SetSnmp(snmpTelemetrySettingUpdateRequest.ProductIPAddress, new SnmpSharpNet.Vb(new SnmpSharpNet.Oid("1.3.6.1.4.1.28097.10.9.5.1.0"), new SnmpSharpNet.Integer32(snmpTelemetrySettingUpdateRequest.IsTelemetryWirelessDataCollectionEnabled == true ? SnmpRequestHandler.EnabledStatusValue : SnmpRequestHandler.DisabledStatusValue)))
                    && snmpEngine.SetSnmp(snmpTelemetrySettingUpdateRequest.ProductIPAddress, new SnmpSharpNet.Vb(new SnmpSharpNet.Oid("1.3.6.1.4.1.28097.10.9.3.1.0"), new SnmpSharpNet.Integer32(snmpTelemetrySettingUpdateRequest.IsTelemetryGpsDataCollectionEnabled == true ? SnmpRequestHandler.EnabledStatusValue : SnmpRequestHandler.DisabledStatusValue))) 
                    && snmpEngine.SetSnmp(snmpTelemetrySettingUpdateRequest.ProductIPAddress, new SnmpSharpNet.Vb(new SnmpSharpNet.Oid("1.3.6.1.4.1.28097.10.9.3.5.0"), new SnmpSharpNet.Integer32(snmpTelemetrySettingUpdateRequest.TelemetryCollectionInterval_S)))
                    && snmpEngine.SetSnmp(snmpTelemetrySettingUpdateRequest.ProductIPAddress, new SnmpSharpNet.Vb(new SnmpSharpNet.Oid("1.3.6.1.4.1.28097.10.9.3.4.0"), new SnmpSharpNet.Integer32(snmpTelemetrySettingUpdateRequest.TelemetryCollectionInterval_S)))
                    && snmpEngine.SetSnmp(snmpTelemetrySettingUpdateRequest.ProductIPAddress, new SnmpSharpNet.Vb(new SnmpSharpNet.Oid("1.3.6.1.4.1.28097.10.9.6.1.0"), new SnmpSharpNet.Integer32(snmpTelemetrySettingUpdateRequest.IsTelemetryTransferEnabled == true ? SnmpRequestHandler.EnabledStatusValue : SnmpRequestHandler.DisabledStatusValue)))
                    && snmpEngine.SetSnmp(snmpTelemetrySettingUpdateRequest.ProductIPAddress, new SnmpSharpNet.Vb(new SnmpSharpNet.Oid("1.3.6.1.4.1.28097.10.9.6.2.0"), new SnmpSharpNet.Integer32(snmpTelemetrySettingUpdateRequest.TelemetryServerPort)))
                    && snmpEngine.SetSnmp(snmpTelemetrySettingUpdateRequest.ProductIPAddress, new SnmpSharpNet.Vb(new SnmpSharpNet.Oid("1.3.6.1.4.1.28097.10.9.6.3.0"), new SnmpSharpNet.Integer32(snmpTelemetrySettingUpdateRequest.TelemetryTransferInterval_S)))
                    && snmpEngine.SetSnmp(snmpTelemetrySettingUpdateRequest.ProductIPAddress, new SnmpSharpNet.Vb(new SnmpSharpNet.Oid("1.3.6.1.4.1.28097.10.9.6.4.0"), new SnmpSharpNet.Integer32(snmpTelemetrySettingUpdateRequest.TelemetryMaxBufferSize))))
                {
                    snmpTelemetrySettingUpdateResponse.IsTelemetrySettingUpdated = true;
                }
                else
                {
                    // Only this path and the catch fill ErrorMessge. A successful update leaves it
                    // at its default.
                    snmpTelemetrySettingUpdateResponse.IsTelemetrySettingUpdated = false;
                    snmpTelemetrySettingUpdateResponse.ErrorMessge = snmpEngine.Error.Description;
                }
            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, goes to the log, while the
                // response carries only its message.
                logger.LogError(e.ToString());
                snmpTelemetrySettingUpdateResponse.IsTelemetrySettingUpdated = false;
                snmpTelemetrySettingUpdateResponse.ErrorMessge = e.Message;
            }

            return snmpTelemetrySettingUpdateResponse;
        }


        /// <summary>
        /// Writes the LED tracking duration as an Integer32 to one scalar. IsSent mirrors the SET
        /// result; ErrorMessge is filled only when an exception occurs, not when the SET returns
        /// false.
        /// </summary>
        public override LedTrackingUpdateResponse SetLedTrackingStatus(ILogger logger, SnmpEngine snmpEngine, LedTrackingUpdateRequest ledTrackingRequest)
        {
            LedTrackingUpdateResponse ledTrackingResponse = new LedTrackingUpdateResponse();
            ledTrackingResponse.ProductId = ledTrackingRequest.ProductId;


            try
            {
                // The varbind is built from the OID alone, and its value is assigned afterwards as
                // an Integer32 from the request's Duration.
                SnmpSharpNet.Vb VBLedtrackingDurationOid = new SnmpSharpNet.Vb("1.3.6.1.4.1.28097.1.2.9.0");
                VBLedtrackingDurationOid.Value = new SnmpSharpNet.Integer32(ledTrackingRequest.Duration);

                ledTrackingResponse.IsSent = snmpEngine.SetSnmp(ledTrackingRequest.ProductIPAddress, VBLedtrackingDurationOid);
            }
            catch (Exception e)
            {
                logger.LogError(e.ToString());
                ledTrackingResponse.IsSent = false;
                ledTrackingResponse.ErrorMessge = e.Message;
            }

            return ledTrackingResponse;
        }

        /// <summary>
        /// Downloads the configuration file through the engine. On success it returns the bytes and
        /// the engine's hash identifier; on failure it returns the engine's error description.
        /// </summary>
        public override SnmpProductConfigurationFileDownloadResponse DownloadConfigurationFile(ILogger logger, SnmpEngine snmpEngine, SnmpRequest snmpRequest)
        {
            SnmpProductConfigurationFileDownloadResponse snmpProductConfigurationFileDownloadResponse = new SnmpProductConfigurationFileDownloadResponse();
            snmpProductConfigurationFileDownloadResponse.ProductId = snmpRequest.ProductId;

            byte[] data = null;
            string hashId = "";

            try
            {
                // data and hashId are filled by reference. They are copied into the response only
                // when Download returns true, so a failed call never exposes partial data.
                if (snmpEngine.Download(snmpRequest.ProductIPAddress, ref data, ref hashId))
                {
                    snmpProductConfigurationFileDownloadResponse.ConfigurationFileData = data;
                    snmpProductConfigurationFileDownloadResponse.ConfigurationFileHashCode = hashId;
                    snmpProductConfigurationFileDownloadResponse.IsDownloaded = true;
                }
                else
                {
                    snmpProductConfigurationFileDownloadResponse.IsDownloaded = false;
                    snmpProductConfigurationFileDownloadResponse.ErrorMessge = snmpEngine.Error.Description;
                }
            }
            catch (Exception e)
            {
                logger.LogError(e.ToString());
                snmpProductConfigurationFileDownloadResponse.IsDownloaded = false;
                snmpProductConfigurationFileDownloadResponse.ErrorMessge = e.Message;
            }

            return snmpProductConfigurationFileDownloadResponse;
        }


        /// <summary>
        /// Uploads configuration data with its explicit size through the engine. The request's
        /// ReferenceConfigurationId is echoed in the response so callers can match results to
        /// requests.
        /// </summary>
        public override SnmpProductConfigurationFileUploadResponse UploadConfigurationFile(ILogger logger, SnmpEngine snmpEngine, SnmpProductConfigurationFileUploadRequest snmpProductConfigurationFileUploadRequest)
        {
            SnmpProductConfigurationFileUploadResponse snmpProductConfigurationFileUploadResponse = new SnmpProductConfigurationFileUploadResponse();
            snmpProductConfigurationFileUploadResponse.ProductId = snmpProductConfigurationFileUploadRequest.ProductId;
            snmpProductConfigurationFileUploadResponse.ReferenceConfigurationId = snmpProductConfigurationFileUploadRequest.ReferenceConfigurationId;

            try
            {
                // The size is passed separately from the data, so the engine receives both as
                // given and no size check is done here. On failure the engine's error description
                // becomes ErrorMessge.
                if (snmpEngine.Upload(snmpProductConfigurationFileUploadRequest.ProductIPAddress, snmpProductConfigurationFileUploadRequest.ConfigurationFileData, snmpProductConfigurationFileUploadRequest.ConfigurationFileSize))
                {
                    snmpProductConfigurationFileUploadResponse.IsUploaded = true;
                }
                else
                {
                    snmpProductConfigurationFileUploadResponse.IsUploaded = false;
                    snmpProductConfigurationFileUploadResponse.ErrorMessge = snmpEngine.Error.Description;
                }
            }
            catch (Exception e)
            {
                logger.LogError(e.ToString());
                snmpProductConfigurationFileUploadResponse.IsUploaded = false;
                snmpProductConfigurationFileUploadResponse.ErrorMessge = e.Message;
            }

            return snmpProductConfigurationFileUploadResponse;
        }
    }

}

/*
 * Builds the request that tells a device to download a reference configuration template and apply
 * its customizations. GetUpdateRequestAsync first asks the client manager for a presigned download
 * URL for the template's object key. The timeout comes from the current command setting. The
 * origin is built from the product's file transfer address when one exists. It then merges
 * customizations: each section starts from the template's customizable values and uses the
 * update's value for any field where that value is not null. Wireless elements, wireless
 * interfaces and network interfaces are matched by name. A failed URL request or an exception
 * thrown inside the try block becomes a result with IsGenerated false and an error message.
 */
using Allanor.WaveManager.Communication.Data.FileSharing;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.MqttData.Updates;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestDataGenerators;
using Microsoft.Extensions.DependencyInjection;


namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestGenerators
{
    /// <summary>
    /// One instance serves one update together with the reference template it points at; the fields
    /// are set once in the constructor and read by every builder below.
    /// </summary>
    public class ConfigurationTemplateUpdateRequestGenerator : IUpdateRequestGenerator
    {
        private readonly ConfigurationTemplateUpdate _configurationTemplateUpdate;
        private readonly ReferenceConfigurationTemplate _referenceConfigurationTemplate;
        private readonly IClientManagerInterface _clientManagerInterface;
        private readonly SettingBL _settingBL;
        /// <summary>
        /// Kept as the root provider so GetLocalRequestOrigin can open a short-lived scope to
        /// resolve ProductBL for each lookup.
        /// </summary>
        private readonly IServiceProvider _rootServiceProvider;

        public Update Update => _configurationTemplateUpdate;
        public string Name => "Configuration template update";


        public ConfigurationTemplateUpdateRequestGenerator(
            ConfigurationTemplateUpdate configurationTemplateUpdate,
            ReferenceConfigurationTemplate configurationTemplate,
            IClientManagerInterface clientManagerInterface,
            SettingBL settingBL,
            IServiceProvider serviceProvider)
        {
            _configurationTemplateUpdate = configurationTemplateUpdate;
            _referenceConfigurationTemplate = configurationTemplate;
            _clientManagerInterface = clientManagerInterface;
            _settingBL = settingBL;
            _rootServiceProvider = serviceProvider;
        }

        public async Task<UpdateRequestGenerationResult> GetUpdateRequestAsync()
        {
            // The result is pre-filled as generated with the update's id and type, so the catch
            // block only has to flip IsGenerated and set the message; Data is attached only after
            // the URL is obtained.
            UpdateRequestGenerationResult result = new()
            {
                IsGenerated = true,
                UpdateRequest = new UpdateRequest
                {
                    Id = _configurationTemplateUpdate.Id,
                    Type = _configurationTemplateUpdate.UpdateType,
                }
            };

            try
            {
                var setting = _settingBL.GetCurrentSetting<CommandSetting>();
                // Null when the product has no file transfer address, in which case no origin is
                // passed with the URL request.
                string? localRequestOrigin = GetLocalRequestOrigin();
                var presignedUrlGenerationResponse = await _clientManagerInterface.GetPresignedUrlAsync(
                    _referenceConfigurationTemplate.ObjectKey,
                    EFileSharingOperation.Download,
                    "application/octet-stream",
                    setting.PresignedUrlTimeout_S,
                    localRequestOrigin
                );

                if (!presignedUrlGenerationResponse.IsGenerated)
                {
                    // This path returns a new result with no UpdateRequest at all, whereas the
                    // catch path keeps the pre-filled request and only marks it as not generated.
                    return new UpdateRequestGenerationResult
                    {
                        IsGenerated = false,
                        ErrorMessage = "Failed to generate presigned URL: " + presignedUrlGenerationResponse.ErrorMessage,
                    };
                }

                var customizations = BuildCustomizations();
                // The null-forgiving operator holds because UpdateRequest was assigned in the
                // initializer at the top of the method and nothing clears it.
                result.UpdateRequest!.Data = new ConfigurationTemplateUpdateRequestData
                {
                    BaseConfigurationURL = presignedUrlGenerationResponse.PresignedURL,
                    ConfigurationTemplateHash = _referenceConfigurationTemplate.Hash,
                    Customizations = customizations.ToArray()
                };
            }
            catch
            (Exception ex)
            {
                result.IsGenerated = false;
                result.ErrorMessage = "Error while generating update request: " + ex.Message;
            }

            return result;
        }

        private List<CustomizationUpdateRequest> BuildCustomizations()
        {
            List<CustomizationUpdateRequest> customizations = new List<CustomizationUpdateRequest>();
            // Without customizable data the list stays empty, so the request carries an empty
            // Customizations array rather than null.
            if (_referenceConfigurationTemplate.CustomizableData is null)
            {
                return customizations;
            }

            // The calls run in a fixed order, so the sections appear in the array as system,
            // wireless elements, wireless interfaces, then network interfaces; each step adds
            // nothing when its template part is null.
            AddSystemCustomization(customizations);
            AddWirelessElementsCustomizations(customizations);
            AddWirelessInterfacesCustomizations(customizations);
            AddNetworkInterfacesCustomizations(customizations);
            return customizations;
        }

        private void AddSystemCustomization(List<CustomizationUpdateRequest> customizations)
        {
            var customizableSystem = _referenceConfigurationTemplate.CustomizableData?.CustomizableSystemData;
            if (customizableSystem is null)
            {
                return;
            }
            
            
            // Fields fall back one by one: a customization that sets only Hostname sends that
            // hostname together with the template's Description, NTP server names and port.
            var systemCustomization = _configurationTemplateUpdate.Data.CustomizationData?.SystemCustomization;
            customizations.Add(
                new CustomizationUpdateRequest()
                {
                    Type = EUpdateType.SystemUpdate,
                    Data = new SystemUpdateRequestData()
                    {
                        Hostname = systemCustomization?.Hostname ?? customizableSystem.Hostname,
                        Description = systemCustomization?.Description ?? customizableSystem.Description,
                        NTPServerNames = systemCustomization?.NTPServerNames ?? customizableSystem.NTPServerNames,
                        NTPServerPort = systemCustomization?.NTPServerPort ?? customizableSystem.NTPServerPort
                    }
                });
        }

        private void AddWirelessElementsCustomizations(List<CustomizationUpdateRequest> customizations)
        {
            var customizableWirelessElements = _referenceConfigurationTemplate.CustomizableData?.CustomizableWirelessElements;
            if (customizableWirelessElements is null)
            {
                return;
            }
            
            
            // Only entries present in the template produce request items; a customization whose
            // name matches no template entry is ignored.
            WirelessElementUpdateRequestData[] wirelessReq = customizableWirelessElements.Select(
                we =>
                {
                    WirelessElementUpdateData? weCustomization = null;
                    // When the dictionary is missing, the ?. skips the call and weCustomization
                    // stays null; when the name is absent, TryGetValue writes null. In both cases
                    // every field falls back to the template.
                    _configurationTemplateUpdate.Data.CustomizationData?.WirelessElementCustomizations?.TryGetValue(we.Name, out weCustomization);
                    return new WirelessElementUpdateRequestData
                    {
                        Name = we.Name,
                        State = weCustomization?.State ?? we.State,
                        Label = weCustomization?.Label ?? we.Label,
                        WiFiMode = weCustomization?.WiFiMode ?? we.WiFiMode,
                        Band = weCustomization?.Band ?? we.Band,
                        ChannelWidth = weCustomization?.ChannelWidth ?? we.ChannelWidth,
                        PrimaryChannel = weCustomization?.PrimaryChannel ?? we.PrimaryChannel,
                        PrimaryWideSegment = weCustomization?.PrimaryWideSegment ?? we.PrimaryWideSegment,
                        SecondaryWideSegment = weCustomization?.SecondaryWideSegment ?? we.SecondaryWideSegment,
                        MaximalTransmitPower_dBm = weCustomization?.MaximalTransmitPower_dBm ?? we.MaximalTransmitPower_dBm,
                    };
                }).ToArray();
            
            // An empty template list adds no wireless element section, whereas the interface
            // sections below are added even when their arrays are empty.
            if (wirelessReq.Length == 0)
            {
                return;
            }
            customizations.Add(
                new CustomizationUpdateRequest()
                {
                    Type = EUpdateType.WirelessElementUpdate,
                    Data = wirelessReq
                }
            );
        }

        private void AddWirelessInterfacesCustomizations(List<CustomizationUpdateRequest> customizations)
        {
            var customizableWirelessInterfaces = _referenceConfigurationTemplate.CustomizableData?.CustomizableWirelessInterfaces;
            if (customizableWirelessInterfaces is null)
            {
                return;
            }

            WirelessInterfaceUpdateRequestData[] wirelessReq = customizableWirelessInterfaces.Select(
                wi =>
                {
                    WirelessInterfaceUpdateData? wiCustomization = null;
                    // Same lookup as for wireless elements: with no entry for this interface name,
                    // every field, security key included, comes from the template.
                    _configurationTemplateUpdate.Data.CustomizationData?.WirelessInterfaceCustomizations?.TryGetValue(wi.Name, out wiCustomization);
                    return new WirelessInterfaceUpdateRequestData
                    {
                        Name = wi.Name,
                        Role = wiCustomization?.Role ?? wi.Role,
                        Ssid = wiCustomization?.Ssid ?? wi.Ssid,
                        SecurityMode = wiCustomization?.SecurityMode ?? wi.SecurityMode,
                        SecurityKey = wiCustomization?.SecurityKey ?? wi.SecurityKey,
                    };
                }).ToArray();

            customizations.Add(
                new CustomizationUpdateRequest()
                {
                    Type = EUpdateType.WirelessInterfaceUpdate,
                    Data = wirelessReq
                }
            );
        }

        private void AddNetworkInterfacesCustomizations(List<CustomizationUpdateRequest> customizations)
        {
            var customizableNetworkInterfaces = _referenceConfigurationTemplate.CustomizableData?.CustomizableNetworkInterfaces;
            if (customizableNetworkInterfaces is null)
            {
                return;
            }
            NetworkInterfaceUpdateRequestData[] networkReq = customizableNetworkInterfaces.Select(
                ni =>
                {
                    NetworkInterfaceUpdateData? niCustomization = null;
                    // With no customization for this interface name, niCustomization stays null
                    // and each field below takes the template value.
                    _configurationTemplateUpdate.Data.CustomizationData?.NetworkInterfaceCustomizations?.TryGetValue(ni.Name, out niCustomization);

                    return new NetworkInterfaceUpdateRequestData
                    {
                        Name = ni.Name,
                        Label = niCustomization?.Label ?? ni.Label,
                        State = niCustomization?.State ?? ni.State,
                        IPv4Mode = niCustomization?.IPv4Mode ?? ni.IPv4Mode,
                        IPv4Addresses = niCustomization?.IPv4Addresses?.Select(ip => new MqttData.ConfigurationDatas.IPv4AddressItem()
                        {
                            IPv4Address = ip.IPv4Address,
                            IPv4Mask = ip.IPv4Mask
                        }).ToList() ?? ni.IPv4Addresses?.Select(ip => new MqttData.ConfigurationDatas.IPv4AddressItem()
                        {
                            IPv4Address = ip.IPv4Address,
                            IPv4Mask = ip.IPv4Mask
                        }).ToList(),
                        IPv4Gateway = niCustomization?.IPv4Gateway ?? ni.IPv4Gateway,
                        IPv4DnsAddresses = niCustomization?.IPv4DnsAddresses ?? ni.IPv4DnsAddresses,
                        IPv6Mode = niCustomization?.IPv6Mode ?? ni.IPv6Mode,
                        IPv6Addresses = niCustomization?.IPv6Addresses?.Select(ip => new MqttData.ConfigurationDatas.IPv6AddressItem()
                        {
                            IPv6Address = ip.IPv6Address,
                            IPv6PrefixLength = ip.IPv6PrefixLength
                        }).ToList() ?? ni.IPv6Addresses?.Select(ip => new MqttData.ConfigurationDatas.IPv6AddressItem()
                        {
                            IPv6Address = ip.IPv6Address,
                            IPv6PrefixLength = ip.IPv6PrefixLength
                        }).ToList(),
                        IPv6Gateway = niCustomization?.IPv6Gateway ?? ni.IPv6Gateway,
                        AssociatedInterfaceNames = niCustomization?.AssociatedInterfaceNames ?? ni.AssociatedInterfaceNames
                    };
                }).ToArray();

            // Added regardless of how many interfaces the template lists, so an empty template
            // list yields a section with an empty array.
            customizations.Add(
               new CustomizationUpdateRequest()
               {
                   Type = EUpdateType.NetworkInterfaceUpdate,
                   Data = networkReq
               }
           );
        }

        /// <summary>
        /// Resolves ProductBL from a new scope that is disposed when the method returns, then looks
        /// up the product by the update's ProductId.
        /// </summary>
        private string? GetLocalRequestOrigin()
        {
            using var scope = _rootServiceProvider.CreateScope();
            var productBL = scope.ServiceProvider.GetRequiredService<ProductBL>();
            var product = productBL.GetProduct(_configurationTemplateUpdate.ProductId);
            return string.IsNullOrEmpty(product?.FileTransferIPAddress) ? null : $"http://{product.FileTransferIPAddress}:{product.FileTransferPort}";
        }
    }
}

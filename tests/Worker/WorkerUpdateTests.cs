/*
 * Tests that build one kind of update for the licensed product, store it through a shared helper
 * and then check the settings of host's first device and, for some, what the worker's API reports.
 * Each test first associates the product and pings it. For filtered updates it also reads the
 * filtered endpoint until a non-empty array comes back, so the filters have collected items to
 * select. The helper fills in type, product id, user name and both timestamps before storing.
 * Every test asserts that the returned update ended Done before it checks the changed field.
 */
using System.Text.Json;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using Xunit;

namespace Allanor.WaveManager.Tests.Worker;

/// <summary>
/// The updates of the product view's Configuration menu, stored as the server stores them, sent by the worker's update
/// service and applied by the stand-in to the licensed product. Filtered updates select the product's items the worker
/// collected, with the filters the client sends.
/// </summary>
public partial class WorkerDeviceTests
{
    /// <summary>
    /// Evaluated on each access, so an assertion reads host.Devices[0] as it is after the update,
    /// not a copy taken earlier.
    /// </summary>
    private DeviceStandIn.DeviceSettings LicensedDevice => host.Devices[0].Settings;

    /// <summary>
    /// The caller gives only the update body and its type; the product id is always
    /// LICENSED_PRODUCT_ID and the user name is "test".
    /// </summary>
    private Task<Update> StoreLicensedUpdateAndWaitAsync<T>(T update, EUpdateType type) where T : Update
    {
        (update.UpdateType, update.ProductId, update.UserName) = (type, LICENSED_PRODUCT_ID, "test");
        // Predicted and next-attempt times are both the current UTC time, so even an update marked
        // postponed already has its time come, which the delayed test relies on.
        update.PredictedDateTime_Utc = update.NextAttemptExecutionDateTime_Utc = DateTime.UtcNow;
        // Done is the status to wait for; the tests assert the returned Status again, so a wait
        // that ends otherwise fails on that assertion.
        return StoreUpdateAndWaitAsync(update, EUpdateStatus.Done);
    }

    /// <summary>The licensed product answers, and the worker has collected the items a filtered update selects.</summary>
    private async Task AssociateAndCollectAsync(string uri = null)
    {
        await AssociateAndPingUntilReachableAsync();
        // With no uri only association and ping happen; otherwise the POST, whose body carries the
        // product id, is repeated until it returns at least one item.
        if (uri != null)
            await ReadUntilAsync(HttpMethod.Post, uri, items => items.GetArrayLength() > 0, new { ProductId = LICENSED_PRODUCT_ID });
    }

    [Fact]
    public async Task NetworkInterfaceUpdate_IsAppliedAndShown()
    {
        // Network interfaces must be collected first, or the Label filter "LAN" has nothing to
        // match.
        await AssociateAndCollectAsync("api/networkInterface/filtered");

        Update stored = await StoreLicensedUpdateAndWaitAsync(new NetworkInterfaceUpdate
        {
            Filters = [new() { Key = EUpdateNetworkInterfaceFilterKey.Label, Value = "LAN", ConditionalOperator = EUpdateFilterConditionalOperator.Or }],
            FilterLogicalOperator = EUpdateFilterLogicalOperator.And, Data = new NetworkInterfaceUpdateData { Label = "LAN office", IPv4Gateway = "127.0.0.254" }
        }, EUpdateType.NetworkInterfaceUpdate);
        // Polls until the first collected interface carries the new label, so the last assertion
        // checks the worker's own view as well as the device's.
        JsonElement networks = await ReadUntilAsync(HttpMethod.Post, "api/networkInterface/filtered", n => n[0].GetProperty("label").GetString() == "LAN office", new { ProductId = LICENSED_PRODUCT_ID });

        Assert.Equal(EUpdateStatus.Done, stored.Status);
        Assert.Equal("127.0.0.254", LicensedDevice.IPGateway);
        Assert.Equal("LAN office", networks[0].GetProperty("label").GetString());
    }

    [Fact]
    public async Task WirelessElementUpdate_IsAppliedToTheFilteredRadio()
    {
        await AssociateAndCollectAsync("api/element/wireless/filtered");

        Update stored = await StoreLicensedUpdateAndWaitAsync(new WirelessElementUpdate
        {
            Filters = [new() { Key = EUpdateWirelessElementFilterKey.PrimaryChannel, Value = "36", ConditionalOperator = EUpdateFilterConditionalOperator.EqualsIgnoreCase }],
            FilterLogicalOperator = EUpdateFilterLogicalOperator.And, Data = new WirelessElementUpdateData { PrimaryChannel = 40, MaximalTransmitPower_dBm = 17 }
        }, EUpdateType.WirelessElementUpdate);

        Assert.Equal(EUpdateStatus.Done, stored.Status);
        // The expected [40, 44] means one radio moved to channel 40 while the other reports 44, so
        // channel 40 did not reach every radio.
        Assert.Equal([40, 44], LicensedDevice.WirelessElements.Select(r => r.Channel));
        // Only the first radio's transmit power is checked.
        Assert.Equal(17, LicensedDevice.WirelessElements[0].MaximalTransmitPower_dBm);
    }

    [Fact]
    public async Task WirelessInterfaceUpdate_IsAppliedToTheFilteredSsid()
    {
        await AssociateAndCollectAsync("api/wirelessInterface/filtered");

        Update stored = await StoreLicensedUpdateAndWaitAsync(new WirelessInterfaceUpdate
        {
            Filters = [new() { Key = EUpdateWirelessInterfaceFilterKey.Ssid, Value = "LAB", ConditionalOperator = EUpdateFilterConditionalOperator.EqualsIgnoreCase }],
            FilterLogicalOperator = EUpdateFilterLogicalOperator.And, Data = new WirelessInterfaceUpdateData { Ssid = "lab-office", SecurityKey = "office-key" }
        }, EUpdateType.WirelessInterfaceUpdate);

        Assert.Equal(EUpdateStatus.Done, stored.Status);
        // The first interface of the first radio is the one the Ssid filter "LAB" is expected to
        // select.
        Assert.Equal("lab-office", LicensedDevice.WirelessElements[0].Interfaces[0].Ssid);
        Assert.Equal("office-key", LicensedDevice.WirelessElements[0].Interfaces[0].SecurityKey);
    }

    /// <summary>The server marks an update made in Delayed Mode postponed; it is sent once its time has come.</summary>
    [Fact]
    public async Task DelayedUpdate_IsSentOnceItsTimeHasCome()
    {
        await AssociateAndCollectAsync();

        // No filters are needed for a system update, so the product is only associated, not
        // collected.
        Update stored = await StoreLicensedUpdateAndWaitAsync(new SystemUpdate { IsPostponed = true, Data = new SystemUpdateData { Hostname = "ap-delayed" } }, EUpdateType.SystemUpdate);

        Assert.Equal(EUpdateStatus.Done, stored.Status);
        Assert.Equal("ap-delayed", LicensedDevice.Hostname);
    }

    [Fact]
    public async Task WebServerUpdate_IsApplied()
    {
        await AssociateAndCollectAsync();

        Update stored = await StoreLicensedUpdateAndWaitAsync(new WebServerUpdate { Data = new WebServerUpdateData { WebServerMode = EWebServerMode.MixedHttpHttps, HttpsPort = 8443 } }, EUpdateType.WebServerUpdate);

        Assert.Equal(EUpdateStatus.Done, stored.Status);
        // Comparing a tuple checks the mode and the HTTPS port in a single assertion.
        Assert.Equal((EWebServerMode.MixedHttpHttps, 8443), (LicensedDevice.WebServerMode, LicensedDevice.HttpsPort));
    }

    [Fact]
    public async Task ConfigurationTemplateUpdate_AppliesTheTemplateWithItsCustomization()
    {
        await AssociateAndCollectAsync();
        // The upload returns the new reference configuration's id as a string in "data".
        JsonElement upload = await PostAsync("api/ActionService/UploadReferenceConfiguration", new { Type = EReferenceConfigurationType.ConfigurationTemplate, ProductId = LICENSED_PRODUCT_ID });
        // int.Parse throws if "data" is not a number, failing the test before any update is
        // stored.
        ReferenceConfiguration template = new OperationalRepository(Context).GetById<ReferenceConfiguration>(int.Parse(upload.GetProperty("data").GetString()));

        Update stored = await StoreLicensedUpdateAndWaitAsync(new ConfigurationTemplateUpdate
        {
            Data = new ConfigurationTemplateUpdateData { ReferenceConfigurationId = template.Id, CustomizationData = new() { SystemCustomization = new SystemUpdateData { Hostname = "ap-template" } } }
        }, EUpdateType.ConfigurationTemplateUpdate);

        Assert.Equal(EUpdateStatus.Done, stored.Status);
        Assert.Equal("ap-template", LicensedDevice.Hostname);
        // The template's hash must be recorded on the device, not only its customized hostname.
        Assert.Equal(template.Hash, LicensedDevice.ConfigurationTemplateHash);
    }

    [Fact]
    public async Task ResetToFactoryUpdate_BringsBackTheStartingSettings()
    {
        await AssociateAndCollectAsync();
        // The hostname is changed on the device itself, so the reset has a value it must clear.
        LicensedDevice.Hostname = "ap-drifted";

        Update stored = await StoreLicensedUpdateAndWaitAsync(new ResetToFactoryUpdate { Data = new ResetToFactoryUpdateData() }, EUpdateType.ResetToFactoryUpdate);

        Assert.Equal(EUpdateStatus.Done, stored.Status);
        Assert.Null(LicensedDevice.Hostname);
        // The reset must keep the device's ClientId while it clears the hostname.
        Assert.NotNull(LicensedDevice.ClientId);
    }
}

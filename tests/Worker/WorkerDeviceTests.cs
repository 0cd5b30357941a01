/*
 * Drives the worker host of WorkerHostFixture through its HTTP API and checks three kinds of
 * results: the JSON responses, the DeviceStandIn devices' settings, and database rows read through
 * repositories. The worker acts asynchronously, so most tests poll. StoreUpdateAndWaitAsync
 * inserts an Update and rereads it until its status matches, and ReadUntilAsync queries the server
 * fixture until a predicate holds. All tests share one host through the collection, so another
 * test may already have associated or licensed the licensed product. The helpers and assertions
 * accept that.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Tests.Server;
using Xunit;

namespace Allanor.WaveManager.Tests.Worker;

/// <summary>
/// Device jobs of the worker against the access points of the device stand-in. No licence can be had
/// here, so the jobs a licence gates end in the worker's refusal.
/// </summary>
[Collection(nameof(WorkerHostCollection))]
public partial class WorkerDeviceTests(WorkerHostFixture host)
{
    /// <summary>
    /// Any status other than success fails the test at EnsureSuccessStatusCode; the body is
    /// returned as a JsonElement, and properties are read by their camelCase names.
    /// </summary>
    private async Task<JsonElement> PostAsync(string uri, object body)
    {
        var response = await host.Http.PostAsJsonAsync(uri, body);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// Discovery mode 0 is the local discovery; the range tests use mode 1 with a start and an end
    /// address.
    /// </summary>
    private async Task<JsonElement> DiscoverAsync() => await PostAsync("api/DiscoveryService/GetDiscoveredProducts", new { DiscoveryMode = 0 });

    [Fact]
    public async Task LocalDiscovery_FindsTheStandInProducts()
    {
        var ids = (await DiscoverAsync()).EnumerateArray().Select(p => p.GetProperty("id").GetString()).ToList();
        Assert.Contains("001a2b3c4d01", ids);
        Assert.Contains("001a2b3c4d02", ids);
    }

    [Fact]
    public async Task RangeDiscovery_FindsTheStandInProductBySnmp()
    {
        string address = WorkerHostFixture.NetworkAddress;
        // The start and end addresses are the same, so the range holds one address and exactly one
        // product must answer.
        JsonElement products = await PostAsync("api/DiscoveryService/GetDiscoveredProducts", new { DiscoveryMode = 1, StartIPAddress = address, EndIPAddress = address });

        Assert.Equal("SN-0003", Assert.Single(products.EnumerateArray()).GetProperty("serialNumber").GetString());
    }

    [Fact]
    public async Task DiscoveredProducts_LocalAndByRange_AreOk_WhichTheClientAssociates()
    {
        string address = WorkerHostFixture.NetworkAddress;
        JsonElement byRange = await PostAsync("api/DiscoveryService/GetDiscoveredProducts", new { DiscoveryMode = 1, StartIPAddress = address, EndIPAddress = address });
        // Local and range results are joined and deserialized with the web defaults (camelCase,
        // case-insensitive names); all five products must come back with status Ok.
        var products = (await DiscoverAsync()).EnumerateArray().Concat(byRange.EnumerateArray()).Select(p => p.Deserialize<DiscoveredProductDTO>(JsonSerializerOptions.Web)).ToList();

        Assert.Equal(5, products.Count);
        Assert.All(products, p => Assert.Equal(EDiscoveredProductStatus.Ok, p.Status));
    }

    [Fact]
    public async Task AssociatedProduct_WithoutLicence_IsNotValidated_ButRemoved()
    {
        string address = WorkerHostFixture.NetworkAddress;
        JsonElement products = await PostAsync("api/DiscoveryService/GetDiscoveredProducts", new { DiscoveryMode = 1, StartIPAddress = address, EndIPAddress = address });
        // Every product from the range scan is associated before "001a2b3c4d03" is validated.
        // Validation fails for lack of a licence, while removal from the cache still reports
        // isUpdated.
        await PostAsync("api/CollectService/AssociateDiscoveredProducts", new { DiscoveredProducts = products });

        JsonElement validation = await PostAsync("api/CollectService/ValidateMultipleCacheProducts", new { ItemIds = new[] { "001a2b3c4d03" } });
        JsonElement removal = await PostAsync("api/CollectService/RemoveMultipleCacheProducts", new { ItemIds = new[] { "001a2b3c4d03" } });

        Assert.Equal("Product not licensed", validation.GetProperty("responses")[0].GetProperty("errorMessage").GetString());
        Assert.True(removal.GetProperty("responses")[0].GetProperty("isUpdated").GetBoolean());
    }

    [Fact]
    public async Task Association_ConnectsTheProductToTheBroker()
    {
        // AssociateAsync posts a single product, so its one response is at index 0.
        JsonElement response = (await AssociateAsync(LICENSED_PRODUCT_ID)).GetProperty("responses")[0];

        // The other tests of the class may have associated it first.
        Assert.True(response.GetProperty("associationStatus").GetInt32() == 1 || response.GetProperty("errorMessage").GetString() == "The product is already associated");
        Assert.NotNull(host.Devices[0].Settings.ClientId);
    }

    [Fact]
    public async Task Status_OfALicensedProduct_LandsInTheDatabases()
    {
        await AssociateAndLicenseAsync();

        bool isConnectionLogged = false, isNetworkInterfaceStored = false;
        // At most 60 attempts 500 ms apart, about 30 s. The delay runs after each attempt, and the
        // loop stops at the next check once both flags are true.
        for (int attempt = 0; attempt < 60 && !(isConnectionLogged && isNetworkInterfaceStored); attempt++, await Task.Delay(500))
        {
            // Context builds a new ApplicationContext on every access, so each attempt reads
            // through a fresh repository and context.
            isConnectionLogged = new BigDataRepository(Context).Any<Wmlog>(log => log.ProductId == LICENSED_PRODUCT_ID && log.Item == ELogItem.Connected);
            isNetworkInterfaceStored = new OperationalRepository(Context).Any<NetworkInterface>(ni => ni.ProductId == LICENSED_PRODUCT_ID);
        }
        Assert.True(isConnectionLogged);
        Assert.True(isNetworkInterfaceStored);
    }

    [Fact]
    public async Task Action_ForALicensedProduct_GetsTheStandInAnswer()
    {
        // Pings until the licensed product answers, then checks the last result's state 1 and its
        // data text.
        JsonElement result = await AssociateAndPingUntilReachableAsync();

        Assert.Equal(1, result.GetProperty("state").GetInt32());
        Assert.StartsWith("Success", result.GetProperty("data").GetString());
    }

    [Fact]
    public async Task OtherActions_ForALicensedProduct_GetTheStandInAnswers()
    {
        await AssociateAndPingUntilReachableAsync();

        // All these actions target the one licensed product. Expected values such as the "lab"
        // SSID are the answers the DeviceStandIn device gives.
        JsonElement scan = await PostAsync("api/ActionService/GetCurrentWiFiScanData", new { ProductId = LICENSED_PRODUCT_ID, WirelessInterfaceName = "wlan0" });
        // The multi-item endpoints return an array with one result per item id; only the first
        // result is kept.
        JsonElement led = (await PostAsync("api/ActionService/UpdateMultipleLedTrackingStatuses", new { ItemIds = new[] { LICENSED_PRODUCT_ID }, IsActive = true, Duration_M = 1 }))[0];
        JsonElement traceroute = await PostAsync("api/ActionService/RunTracerouteTest", new { ProductId = LICENSED_PRODUCT_ID, Host = "127.0.0.1" });
        JsonElement dns = await PostAsync("api/ActionService/RunDnsTest", new { ProductId = LICENSED_PRODUCT_ID, Host = "localhost" });
        // The one licensed product is both server and client of the bandwidth test.
        JsonElement bandwidth = await PostAsync("api/ActionService/RunBandwidthTest", new
        {
            ClientProductId = LICENSED_PRODUCT_ID, ServerProductId = LICENSED_PRODUCT_ID, ServerIPAddress = "127.0.0.1", Protocol = EBandwidthTestProtocol.TCP, Rate_MBS = 10, Duration_S = 1, Display_S = 1
        });
        JsonElement reboot = (await PostAsync("api/ActionService/RebootMultipleProducts", new { ItemIds = new[] { LICENSED_PRODUCT_ID } }))[0];

        Assert.Equal("lab", scan.GetProperty("data")[0].GetProperty("ssid").GetString());
        Assert.Equal(1, led.GetProperty("state").GetInt32());
        Assert.Contains("127.0.0.1 Success", traceroute.GetProperty("data").GetString());
        Assert.Contains("127.0.0.1", dns.GetProperty("data").GetString());
        Assert.Contains("Mbit/s", bandwidth.GetProperty("data").GetString());
        Assert.Equal(1, reboot.GetProperty("state").GetInt32());
    }

    [Fact]
    public async Task ReferenceConfiguration_Uploaded_IsRestoredByAConfigurationFileUpdate()
    {
        await AssociateAndPingUntilReachableAsync();
        DeviceStandIn.DeviceSettings device = host.Devices[0].Settings;
        // Captures the current hostname, or Name when no hostname is set, so the restored value
        // can be compared after the drift.
        string hostname = device.Hostname ?? device.Name;

        JsonElement upload = await PostAsync("api/ActionService/UploadReferenceConfiguration", new { Type = EReferenceConfigurationType.ConfigurationFile, ProductId = LICENSED_PRODUCT_ID });
        // The upload's data is the new reference configuration's id as text; the row read here
        // supplies the ObjectKey that the update needs.
        ReferenceConfiguration reference = new OperationalRepository(Context).GetById<ReferenceConfiguration>(int.Parse(upload.GetProperty("data").GetString()));
        // Changing the device's hostname directly makes its configuration differ from the uploaded
        // reference.
        device.Hostname = "ap-drifted";
        Update stored = await StoreUpdateAndWaitAsync(new ConfigurationFileUpdate
        {
            UpdateType = EUpdateType.ConfigurationFileUpdate, ProductId = LICENSED_PRODUCT_ID, UserName = "test", PredictedDateTime_Utc = DateTime.UtcNow,
            NextAttemptExecutionDateTime_Utc = DateTime.UtcNow, Data = new ConfigurationFileUpdateData { ReferenceConfigurationId = reference.Id, ObjectKey = reference.ObjectKey }
        }, EUpdateStatus.Done);

        Assert.Equal(EUpdateStatus.Done, stored.Status);
        Assert.Equal(hostname, device.Hostname);
    }

    [Fact]
    public async Task Action_ForAProductWithoutLicence_IsRefused()
    {
        await AssociateAsync(UNLICENSED_PRODUCT_ID);

        // The unlicensed product is associated but never licensed, so the ping comes back with
        // state 0 and a "not reachable" message.
        JsonElement result = await PostAsync("api/ActionService/RunPingTest", new { SourceProductId = UNLICENSED_PRODUCT_ID, TargetIPAddress = "127.0.0.1" });

        Assert.Equal(0, result.GetProperty("state").GetInt32());
        Assert.Contains("not reachable", result.GetProperty("errorMessage").GetString());
    }

    [Fact]
    public async Task Update_ForALicensedProduct_IsDoneByTheStandIn()
    {
        await AssociateAndLicenseAsync();

        // Stores a SystemUpdate with the new hostname and waits until the worker marks it Done.
        Update stored = await StoreSystemUpdateAndWaitAsync(LICENSED_PRODUCT_ID, "ap-renamed", EUpdateStatus.Done);

        Assert.Equal(EUpdateStatus.Done, stored.Status);
        Assert.Equal("ap-renamed", host.Devices[0].Settings.Hostname);
    }

    [Fact]
    public async Task Alarm_OnAConfigurationChange_StoresANotification()
    {
        await AssociateAndLicenseAsync();

        Assert.Equal(EUpdateStatus.Done, (await StoreSystemUpdateAndWaitAsync(LICENSED_PRODUCT_ID, "ap-alarm", EUpdateStatus.Done)).Status);

        // The changed configuration is read from the product, then the alarm service raises due notifications every 5 s.
        bool isNotified = false;
        // Up to 120 attempts 500 ms apart, about 60 s, leave time for the configuration read and
        // several 5 s alarm passes.
        for (int attempt = 0; attempt < 120 && !isNotified; attempt++, await Task.Delay(500))
            isNotified = new OperationalRepository(Context).Any<Notification>(n => n.ProductId == LICENSED_PRODUCT_ID && n.AlarmType == EAlarmType.ConfigurationChange);
        Assert.True(isNotified);

        // The first occurrence is also sent by e-mail to the recipient of the notification setting.
        string mail = null;
        // Messages returns a copy, so it is taken again on every attempt.
        for (int attempt = 0; attempt < 20 && mail == null; attempt++, await Task.Delay(500))
            mail = host.Smtp.Messages.FirstOrDefault(m => m.Contains("To: admin@localhost"));
        Assert.Contains("This is to notify you that", mail);
    }

    [Fact]
    public async Task Update_ForAProductWithoutLicence_IsRefused()
    {
        await AssociateAsync(UNLICENSED_PRODUCT_ID);

        // The update is expected to reach InError, with the StatusDetails text checked below.
        Update stored = await StoreSystemUpdateAndWaitAsync(UNLICENSED_PRODUCT_ID, "ap-4", EUpdateStatus.InError);

        Assert.Equal(EUpdateStatus.InError, stored.Status);
        Assert.Equal("Product non licensed", stored.StatusDetails);
    }

    /// <summary>
    /// The licensed product is the one AssociateAndLicenseAsync licenses, and host.Devices[0] is
    /// the device checked for it; the unlicensed product is only ever associated.
    /// </summary>
    private const string LICENSED_PRODUCT_ID = "001a2b3c4d01", UNLICENSED_PRODUCT_ID = "001a2b3c4d04";

    private static ApplicationContext Context
    {
        get
        {
            // Sets the command timeout variable to 60 only when the environment does not already
            // give one; the setting is process-wide, so every later context sees it as well.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WMAAS_DATABASE_COMMAND_TIMEOUT")))
                Environment.SetEnvironmentVariable("WMAAS_DATABASE_COMMAND_TIMEOUT", "60");
            // AssociatedClientId ties the context to the worker's client.
            return new ApplicationContext { AssociatedClientId = WorkerProcess.CLIENT_ID };
        }
    }

    private async Task<JsonElement> AssociateAsync(string productId)
    {
        // First throws if local discovery does not list productId, which fails the calling test.
        JsonElement product = (await DiscoverAsync()).EnumerateArray().First(p => p.GetProperty("id").GetString() == productId);
        return await PostAsync("api/CollectService/AssociateDiscoveredProducts", new { DiscoveredProducts = new[] { product } });
    }

    /// <summary>
    /// Takes the one product licence seat a client has without a signed licence (ActivatedLicense.GetDefaultNumber);
    /// a second request finds the licence already active.
    /// </summary>
    private async Task AssociateAndLicenseAsync()
    {
        await AssociateAsync(LICENSED_PRODUCT_ID);
        // Requests an Advanced licence for 12 months for the licensed product only.
        await PostAsync("api/LicenseService/ActivateMultipleProductLicenses", new { Requests = new[] { new { ProductId = LICENSED_PRODUCT_ID, LicenseLevel = ELicenseLevel.Advanced, DurationMonths = 12, UserName = "test" } } });
    }

    /// <summary>
    /// The product counts as reachable from its first status after the licence (or after a restart).
    /// </summary>
    private async Task<JsonElement> AssociateAndPingUntilReachableAsync()
    {
        await AssociateAndLicenseAsync();
        JsonElement result = default;
        // Up to 30 pings one second apart. If the product never answers, the last failed result is
        // returned and the caller's assertions fail.
        for (int attempt = 0; attempt < 30; attempt++, await Task.Delay(1000))
        {
            result = await PostAsync("api/ActionService/RunPingTest", new { SourceProductId = LICENSED_PRODUCT_ID, TargetIPAddress = "127.0.0.1" });
            if (result.GetProperty("state").GetInt32() == 1)
                break;
        }
        return result;
    }

    /// <summary>
    /// Only Hostname is set in the update data; both dates are now, so the update is due on the
    /// service's next pass.
    /// </summary>
    private Task<Update> StoreSystemUpdateAndWaitAsync(string productId, string hostname, EUpdateStatus expectedStatus) => StoreUpdateAndWaitAsync(new SystemUpdate
    {
        UpdateType = EUpdateType.SystemUpdate, ProductId = productId, UserName = "test", PredictedDateTime_Utc = DateTime.UtcNow,
        NextAttemptExecutionDateTime_Utc = DateTime.UtcNow, Data = new SystemUpdateData { Hostname = hostname }
    }, expectedStatus);

    /// <summary>
    /// The update service takes stored updates on its next pass (every 10 s).
    /// </summary>
    private async Task<Update> StoreUpdateAndWaitAsync<T>(T update, EUpdateStatus expectedStatus) where T : Update
    {
        // The Id that update carries after Insert identifies the row to poll.
        new OperationalRepository(Context).Insert(update);
        Update stored = null;
        // stored is null at first, so the loop always reads at least once. It makes up to 90
        // attempts 500 ms apart, about 45 s or several 10 s passes; on timeout it returns the last
        // read, and callers assert its status.
        for (int attempt = 0; attempt < 90 && stored?.Status != expectedStatus; attempt++, await Task.Delay(500))
            stored = new OperationalRepository(Context).GetById<T>(update.Id);
        return stored;
    }

    [Fact]
    public async Task Retention_DeletesOldRecordsOfAProductWithoutLicence()
    {
        // Passes once no Wmlog row with host.OldWmlogId is left, polling for about 30 s.
        var repository = new BigDataRepository(Context);
        bool isStored = true;
        for (int attempt = 0; attempt < 60 && isStored; attempt++, await Task.Delay(500))
            isStored = repository.Any<Wmlog>(log => log.Id == host.OldWmlogId);
        Assert.False(isStored);
    }

    [Fact]
    public async Task Archiving_ArchivesRecordsOlderThanTheCurrentHour()
    {
        var repository = new BigDataRepository(Context);
        bool isArchived = false;
        // Waits until a Wmlogs archive exists for "001a2b3c4d05"; by then the row with
        // host.RecentWmlogId must also be gone from Wmlog.
        for (int attempt = 0; attempt < 60 && !isArchived; attempt++, await Task.Delay(500))
            isArchived = repository.Any<BigDataArchive>(a => a.ProductId == "001a2b3c4d05" && a.DataType == EBigDataType.Wmlogs);
        Assert.True(isArchived);
        Assert.False(repository.Any<Wmlog>(log => log.Id == host.RecentWmlogId));
    }

    [Fact]
    public async Task IPAddressUpdate_ReachesTheStandIn()
    {
        // Targets the second device by its id, code and MAC over the loopback interface;
        // host.Devices[1] must then hold the new address.
        JsonElement result = await PostAsync("api/UpdateService/IPAddress", new
        {
            RequestItems = new[] { new { Id = "001a2b3c4d02", Code = 12, IPAddress = "127.0.0.4", ListeningInterfaceIPAddress = "127.0.0.1", ListeningInterfaceName = "lo", MACAddress = "00:1A:2B:3C:4D:02" } },
            GateWay = "127.0.0.1", IsDhcpEnabled = false, Mask = "255.0.0.0"
        });

        Assert.True(result.GetProperty("createOperationResponses")[0].GetProperty("isCreated").GetBoolean());
        Assert.Equal("127.0.0.4", host.Devices[1].Settings.IPAddress);
    }

    // Data families of the licensed product, from the stand-in through the worker's collect path into the databases, read from
    // the server's endpoint that the screen reads.

    [Fact]
    public async Task WirelessStatus_OfAClientRadio_IsChartedAsRssi()
    {
        await AssociateAndLicenseAsync();
        // HasPoints waits for any series with data; the first point of the first series must be
        // -61.
        JsonElement series = await ReadUntilAsync(HttpMethod.Post, "api/WirelessInterfaceRecord/rssi/filtered/multiple", HasPoints, RecordRequest(EProductItemType.WirelessInterface, await WirelessInterfaceIdAsync("sta0")));

        Assert.Equal(-61, series[0].GetProperty("datas")[0].GetProperty("value").GetInt32());
    }

    [Fact]
    public async Task AssociationStatus_ListsTheClientWithItsVendor()
    {
        await AssociateAndLicenseAsync();
        JsonElement clients = await ReadUntilAsync(HttpMethod.Get, "api/wirelessInterface/AssociatedClient", c => c.GetArrayLength() > 0);

        Assert.Equal("Apple, Inc.", clients.EnumerateArray().Single(c => c.GetProperty("macAddress").GetString() == "00:03:93:11:22:33").GetProperty("vendor").GetString());
    }

    [Fact]
    public async Task MeshLinkStatus_ShowsOnTheMeshPage()
    {
        await AssociateAndLicenseAsync();
        JsonElement links = await ReadUntilAsync(HttpMethod.Get, $"api/wirelessInterface/{await WirelessInterfaceIdAsync("mesh0")}/MeshLink", l => l.GetArrayLength() > 0);

        Assert.Equal("00:1A:2B:3C:4D:21", links[0].GetProperty("destinationMacAddress").GetString());
    }

    [Fact]
    public async Task CellularStatus_IsChartedAsRssi()
    {
        await AssociateAndLicenseAsync();
        // The cellular elements are listed first, because the record request needs an element id.
        JsonElement elements = await ReadUntilAsync(HttpMethod.Post, "api/element/cellular/filtered", e => e.GetArrayLength() > 0, new { ProductId = LICENSED_PRODUCT_ID });
        JsonElement series = await ReadUntilAsync(HttpMethod.Post, "api/CellularElementRecord/Rssi/filtered/multiple", HasPoints, RecordRequest(EProductItemType.CellularElement, elements[0].GetProperty("id").GetInt32()));

        Assert.Equal(-71, series[0].GetProperty("datas")[0].GetProperty("value").GetInt32());
    }

    [Fact]
    public async Task GnssStatus_PositionsTheProduct()
    {
        await AssociateAndLicenseAsync();
        // Waits until gnssStatus is a JSON object rather than null before the latitude is read.
        JsonElement product = await ReadUntilAsync(HttpMethod.Get, $"api/product/{LICENSED_PRODUCT_ID}", p => p.GetProperty("currentStatus").GetProperty("gnssStatus").ValueKind == JsonValueKind.Object);

        Assert.Equal(48.8566, product.GetProperty("currentStatus").GetProperty("gnssStatus").GetProperty("latitude").GetDouble());
    }

    [Fact]
    public async Task RoamingStatus_WhileCollectionIsOn_IsRecorded()
    {
        await AssociateAndLicenseAsync();
        int stationId = await WirelessInterfaceIdAsync("sta0");
        // Roaming records are only stored while collection is on, so a
        // HighVolumeDataCollectionUpdate enabling RoamingData must reach Done first.
        Assert.Equal(EUpdateStatus.Done, (await StoreCollectionUpdateAndWaitAsync(EHighVolumeDataType.RoamingData)).Status);

        JsonElement records = await ReadUntilAsync(HttpMethod.Post, "api/WirelessInterfaceRecord/roaming/filtered/indexed", r => r.GetProperty("data").GetArrayLength() > 0,
            new { ProductItemId = stationId, FromDateTime_Utc = DateTime.UtcNow.AddHours(-1), ToDateTime_Utc = DateTime.UtcNow.AddHours(1), StartIndex = 0, Count = 100 });

        Assert.Equal("00:1A:2B:3C:4D:20", records.GetProperty("data")[0].GetProperty("topAccessPoints")[0].GetProperty("bSsid").GetString());
        // The collection lasts its duration (1 h): the worker's periodic check stops it at that end time.
        Assert.True(new OperationalRepository(Context).GetById<Product>(LICENSED_PRODUCT_ID).RoamingCollectionEndDateTime_Utc > DateTime.UtcNow.AddMinutes(50));
    }

    [Fact]
    public async Task SyslogStatus_WhileCollectionIsOn_IsListed()
    {
        await AssociateAndLicenseAsync();
        // Syslogs, like roaming data, are only collected after this collection update has reached
        // Done.
        Assert.Equal(EUpdateStatus.Done, (await StoreCollectionUpdateAndWaitAsync(EHighVolumeDataType.Syslogs)).Status);

        JsonElement logs = await ReadUntilAsync(HttpMethod.Post, "api/Syslog/filtered", l => l.GetArrayLength() > 0,
            new { ProductId = LICENSED_PRODUCT_ID, FromDateTime_Utc = DateTime.UtcNow.AddHours(-1), ToDateTime_Utc = DateTime.UtcNow.AddHours(1) });

        Assert.Equal("wlan0: authentication failed", logs[0].GetProperty("textLog").GetString());
    }

    [Fact]
    public async Task BandwidthStatus_OfABandwidthTest_IsCharted()
    {
        // The test's actions reach the product once it answers again after its association.
        await AssociateAndPingUntilReachableAsync();
        // The id of the access point interface "wlan0" selects the series that the bandwidth
        // records are charted under.
        int accessPointId = await WirelessInterfaceIdAsync("wlan0");
        await PostAsync("api/ActionService/RunBandwidthTest", new
        {
            ClientProductId = LICENSED_PRODUCT_ID, ServerProductId = LICENSED_PRODUCT_ID, ServerIPAddress = "127.0.0.1", Protocol = EBandwidthTestProtocol.TCP, Rate_MBS = 10, Duration_S = 2, Display_S = 1
        });

        // Waits for any positive TXSpeed point; the highest point must then exceed 100_000.
        JsonElement series = await ReadUntilAsync(HttpMethod.Post, "api/BandwidthRecord/TXSpeed/filtered/multiple", s => s[0].GetProperty("datas").EnumerateArray().Any(d => d.GetProperty("value").GetInt64() > 0),
            RecordRequest(EProductItemType.WirelessInterface, accessPointId));

        Assert.True(series[0].GetProperty("datas").EnumerateArray().Max(d => d.GetProperty("value").GetInt64()) > 100_000);
    }

    /// <summary>
    /// Asks for one item's records from an hour before now to an hour after, so fresh records
    /// always fall inside the window.
    /// </summary>
    private static object RecordRequest(EProductItemType type, int id) => new
    {
        FilteredProductItemRecordRequests = new[] { new { ProductItemType = type, ProductItemId = id, FromDateTime_Utc = DateTime.UtcNow.AddHours(-1), ToDateTime_Utc = DateTime.UtcNow.AddHours(1) } }
    };

    private static bool HasPoints(JsonElement series) => series.EnumerateArray().Any(s => s.GetProperty("datas").GetArrayLength() > 0);

    /// <summary>
    /// Polls until an interface with this name is listed for the licensed product, then returns
    /// that interface's id.
    /// </summary>
    private async Task<int> WirelessInterfaceIdAsync(string name) => (await ReadUntilAsync(HttpMethod.Post, "api/wirelessInterface/filtered",
        w => w.EnumerateArray().Any(i => i.GetProperty("name").GetString() == name), new { ProductId = LICENSED_PRODUCT_ID })).EnumerateArray().First(i => i.GetProperty("name").GetString() == name).GetProperty("id").GetInt32();

    /// <summary>
    /// Asks the server (as its administrator, registered on the first call) until the data collected from the licensed
    /// product shows: its configuration is requested every 10 s, its statuses come every 10 s and are saved every 10 s.
    /// </summary>
    private async Task<JsonElement> ReadUntilAsync(HttpMethod method, string uri, Func<JsonElement, bool> isShown, object body = null)
    {
        ServerHostFixture server = host.Server;
        // Registers the administrator organization only while the server reports Uninitiated, so
        // only the first call in a run registers; the response to registration is not checked.
        if ((await server.Client.GetFromJsonAsync<JsonElement>("api/user/status")).GetProperty("userStatus").GetInt32() == (int)EUserStatus.Uninitiated)
            await server.Client.PostAsJsonAsync("api/user/register/organization", new
            {
                UserName = ServerHostFixture.ADMIN, FirstName = "First", LastName = "Last", CompanyName = "Org", Role = "Administrator", Password = ServerHostFixture.PASSWORD, ConfirmPassword = ServerHostFixture.PASSWORD
            });
        // Logs in on every call and sends each polling request with that access token.
        string token = (await server.LoginAsync(ServerHostFixture.ADMIN, ServerHostFixture.PASSWORD)).AccessToken;
        JsonElement result = default;
        // Up to 90 attempts one second apart; if the predicate never holds, the last result is
        // returned and the caller's assertion decides.
        for (int attempt = 0; attempt < 90; attempt++, await Task.Delay(1000))
        {
            HttpResponseMessage response = await server.Client.SendAsync(server.Authorized(method, uri, token, body));
            response.EnsureSuccessStatusCode();
            result = await response.Content.ReadFromJsonAsync<JsonElement>();
            if (isShown(result))
                break;
        }
        return result;
    }

    /// <summary>
    /// Enables collection of the given data type for 1 h and waits until the update is Done.
    /// </summary>
    private Task<Update> StoreCollectionUpdateAndWaitAsync(EHighVolumeDataType dataType) => StoreUpdateAndWaitAsync(new HighVolumeDataCollectionUpdate
    {
        UpdateType = EUpdateType.HighVolumeDataCollectionUpdate, ProductId = LICENSED_PRODUCT_ID, UserName = "test", PredictedDateTime_Utc = DateTime.UtcNow,
        NextAttemptExecutionDateTime_Utc = DateTime.UtcNow, Data = new HighVolumeDataCollectionUpdateData { DataType = dataType, State = EState.Enabled, Duration_H = 1 }
    }, EUpdateStatus.Done);
}

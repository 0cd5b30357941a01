/*
 * Drives the running server through its HTTP API, SignalR hub and static files using the shared
 * ServerHostFixture. Most tests first get an administrator token through AdminTokenAsync, which
 * lets tests run in any order against one server. Several tests insert products, elements,
 * firmwares or records directly through OperationalRepository or BigDataRepository and then check
 * what the API returns. The JSON import tests call DatabaseManager or a WmDbContext without the
 * server.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Xml.Linq;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Data.Services.DatabaseManagerServices;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Export;
using Allanor.WaveManager.Shared.DTO.Firmwares;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.DTO.Users;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Tests.Data;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Allanor.WaveManager.Tests.Server;

/// <summary>
/// Requests through the running server program; shares the database collection because the
/// fixture recreates the user databases.
/// </summary>
[Collection(nameof(DatabaseCollection))]
public class ServerTests : IClassFixture<ServerHostFixture>
{
    /// <summary>
    /// One fixture instance, and so one server and one set of databases, serves every test of the
    /// class; users and settings created by one test stay visible to the others.
    /// </summary>
    private readonly ServerHostFixture _host;

    public ServerTests(ServerHostFixture host)
    {
        _host = host;
    }

    private async Task<string> AdminTokenAsync()
    {
        // The first administrator is registered once; later calls only log in.
        UserStatusResponseDTO status = (await _host.Client.GetFromJsonAsync<UserStatusResponseDTO>("api/user/status"))!;
        if (status.UserStatus != EUserStatus.Initiated)
            await RegisterAsync("api/user/register/organization", ServerHostFixture.ADMIN, EUserRole.Administrator, null);
        // The login result is not checked here; a failed login only shows up as a null token when
        // a later request is refused.
        return (await _host.LoginAsync(ServerHostFixture.ADMIN, ServerHostFixture.PASSWORD)).AccessToken;
    }

    private async Task<CreateOperationResponseDTO> RegisterAsync(string url, string userName, EUserRole role, string? adminToken)
    {
        UserRegisterRequestDTO request = new UserRegisterRequestDTO
        {
            UserName = userName, FirstName = "First", LastName = "Last", CompanyName = "Org",
            Role = role.GetDescription(), Password = ServerHostFixture.PASSWORD, ConfirmPassword = ServerHostFixture.PASSWORD
        };
        // Without an admin token the request is sent anonymously, as the organization registration
        // expects; with one it is a bearer request, as registering associated users needs.
        HttpResponseMessage response = adminToken == null
            ? await _host.Client.PostAsJsonAsync(url, request)
            : await _host.Client.SendAsync(_host.Authorized(HttpMethod.Post, url, adminToken, request));
        // The body is read as the result whatever the status code.
        return (await response.Content.ReadFromJsonAsync<CreateOperationResponseDTO>())!;
    }

    [Fact]
    public async Task FirstAdministratorLogsInRefreshesAndLogsOut()
    {
        UserStatusResponseDTO before = (await _host.Client.GetFromJsonAsync<UserStatusResponseDTO>("api/user/status"))!;
        // The test accepts either state. If another test already registered the administrator it
        // skips registration; otherwise the status must be Uninitiated and registration must
        // succeed.
        if (before.UserStatus != EUserStatus.Initiated)
        {
            Assert.Equal(EUserStatus.Uninitiated, before.UserStatus);
            Assert.True((await RegisterAsync("api/user/register/organization", ServerHostFixture.ADMIN, EUserRole.Administrator, null)).IsCreated);
        }
        Assert.Equal(EUserStatus.Initiated, (await _host.Client.GetFromJsonAsync<UserStatusResponseDTO>("api/user/status"))!.UserStatus);

        UserLoginResponseDTO login = await _host.LoginAsync(ServerHostFixture.ADMIN, ServerHostFixture.PASSWORD);
        Assert.True(login.IsLoginSucceed, login.ErrorMessage);

        // Only the refresh token from the login is sent, and the reply must carry a new access
        // token.
        HttpResponseMessage refreshed = await _host.Client.PostAsJsonAsync("api/user/refreshToken", new UserRefreshTokenRequestDTO { RefreshToken = login.RefreshToken });
        UserRefreshTokenResponseDTO refresh = (await refreshed.Content.ReadFromJsonAsync<UserRefreshTokenResponseDTO>())!;
        Assert.True(refresh.IsRefreshed, refresh.ErrorMessage);
        Assert.False(string.IsNullOrEmpty(refresh.AccessToken));

        // The logout is authorized with the refreshed access token but names the refresh token
        // from the original login, which the final request then tries again.
        HttpResponseMessage logout = await _host.Client.SendAsync(_host.Authorized(HttpMethod.Post, "api/user/logout", refresh.AccessToken,
            new UserLogoutRequestDTO { UserName = ServerHostFixture.ADMIN, RefreshToken = login.RefreshToken }));
        Assert.True((await logout.Content.ReadFromJsonAsync<UserLogoutResponseDTO>())!.IsLogoutSucceed);

        // The refresh token of the closed session is no longer known.
        HttpResponseMessage afterLogout = await _host.Client.PostAsJsonAsync("api/user/refreshToken", new UserRefreshTokenRequestDTO { RefreshToken = login.RefreshToken });
        Assert.False((await afterLogout.Content.ReadFromJsonAsync<UserRefreshTokenResponseDTO>())!.IsRefreshed);
    }

    [Fact]
    public async Task WrongPasswordIsRefusedUntilTheAccountSettingLocksTheUserOut()
    {
        string adminToken = await AdminTokenAsync();
        Assert.True((await RegisterAsync("api/user/register/associated", "viewer.lockout@example.com", EUserRole.Viewer, adminToken)).IsCreated);
        // The lockout threshold is read from the server rather than assumed, so the loop below
        // follows its configuration.
        AccountSettingDTO accountSetting = (await (await _host.Client.SendAsync(_host.Authorized(HttpMethod.Get, "api/accountSetting/current", adminToken)))
            .Content.ReadFromJsonAsync<AccountSettingDTO>())!;

        UserLoginResponseDTO refused = await _host.LoginAsync("viewer.lockout@example.com", "Wrong0!pass");
        Assert.False(refused.IsLoginSucceed);
        Assert.Null(refused.AccessToken);
        // With the first refusal above, this makes MaxFailedAccessAttempts attempts in all. For a
        // threshold of 5 the loop adds attempts 1 to 4, and the fifth reply must mention the
        // lockout.
        for (int attempt = 1; attempt < accountSetting.MaxFailedAccessAttempts; attempt++)
            refused = await _host.LoginAsync("viewer.lockout@example.com", "Wrong0!pass");
        Assert.Contains("locked out", refused.ErrorMessage);
        // Once locked out, even the right password is refused.
        Assert.False((await _host.LoginAsync("viewer.lockout@example.com", ServerHostFixture.PASSWORD)).IsLoginSucceed);
    }

    [Fact]
    public async Task AdministratorUpdatesLocksAndResetsThePasswordOfAUser()
    {
        string adminToken = await AdminTokenAsync();
        const string user = "editor@example.com";
        Assert.True((await RegisterAsync("api/user/register/associated", user, EUserRole.Editor, adminToken)).IsCreated);

        // Renames the user and lowers the role from Editor to Viewer; both are read back at the
        // end.
        HttpResponseMessage updated = await _host.Client.SendAsync(_host.Authorized(HttpMethod.Put, "api/user/advancedData", adminToken,
            new AdvancedUserDataUpdateRequestDTO { UserName = user, FirstName = "Changed", LastName = "Last", CompanyName = "Org", Role = EUserRole.Viewer.GetDescription() }));
        Assert.True((await updated.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>())!.IsUpdated);

        // The administrator reset takes only the new password twice, with no current password.
        HttpResponseMessage reset = await _host.Client.SendAsync(_host.Authorized(HttpMethod.Put, "api/user/admin/resetPassword", adminToken,
            new UserPasswordResetRequestDTO { UserName = user, NewPassword = "N3w!password", ConfirmNewPassword = "N3w!password" }));
        Assert.True((await reset.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>())!.IsUpdated);
        Assert.True((await _host.LoginAsync(user, "N3w!password")).IsLoginSucceed);

        // Locks the one user for a day; the reply holds one result per requested user name.
        HttpResponseMessage locked = await _host.Client.SendAsync(_host.Authorized(HttpMethod.Put, "api/user/lockout", adminToken,
            new UserLockoutRequestDTO { UserNames = [user], IsLocked = true, LockoutTimeSpan_D = 1 }));
        Assert.True((await locked.Content.ReadFromJsonAsync<UpdateMultipleOperationResponseDTO>())!.UpdateOperationResponses.Single().IsUpdated);
        Assert.False((await _host.LoginAsync(user, "N3w!password")).IsLoginSucceed);

        // The user name is the last segment of the URL.
        UserDTO stored = (await (await _host.Client.SendAsync(_host.Authorized(HttpMethod.Get, "api/user/" + user, adminToken))).Content.ReadFromJsonAsync<UserDTO>())!;
        Assert.Equal("Changed", stored.FirstName);
        Assert.Equal(EUserRole.Viewer.GetDescription(), stored.Role);
        Assert.True(stored.IsLocked);
    }

    [Fact]
    public async Task SettingIsUpdatedAndReset()
    {
        string adminToken = await AdminTokenAsync();
        ClientSettingDTO current = (await (await _host.Client.SendAsync(_host.Authorized(HttpMethod.Get, "api/clientSetting/current", adminToken)))
            .Content.ReadFromJsonAsync<ClientSettingDTO>())!;
        // The value read before the change is taken as the default the reset must restore, which
        // holds only while no other test changes the footer.
        string defaultFooter = current.Footer!;
        current.Footer = "Changed footer";
        HttpResponseMessage updated = await _host.Client.SendAsync(_host.Authorized(HttpMethod.Put, "api/clientSetting", adminToken, current));
        Assert.True((await updated.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>())!.IsUpdated);
        Assert.Equal("Changed footer", (await (await _host.Client.SendAsync(_host.Authorized(HttpMethod.Get, "api/clientSetting/current", adminToken)))
            .Content.ReadFromJsonAsync<ClientSettingDTO>())!.Footer);

        // The reset reply is not checked; the read below shows whether it worked.
        await _host.Client.SendAsync(_host.Authorized(HttpMethod.Delete, "api/clientSetting/reset", adminToken));
        Assert.Equal(defaultFooter, (await (await _host.Client.SendAsync(_host.Authorized(HttpMethod.Get, "api/clientSetting/current", adminToken)))
            .Content.ReadFromJsonAsync<ClientSettingDTO>())!.Footer);
    }

    [Fact]
    public async Task DashboardAddedAfterADeletionTakesAFreeOrderNumber()
    {
        string adminToken = await AdminTokenAsync();
        async Task<List<DashboardSettingDTO>> GetAllAsync() => (await (await _host.Client.SendAsync(_host.Authorized(HttpMethod.Get, "api/dashboardSetting", adminToken)))
            .Content.ReadFromJsonAsync<List<DashboardSettingDTO>>())!;
        // Deleting the entry with the lowest order number opens a gap; First throws if the server
        // returns no dashboard settings.
        DashboardSettingDTO first = (await GetAllAsync()).OrderBy(ds => ds.OrderNumber).First();
        await _host.Client.SendAsync(_host.Authorized(HttpMethod.Delete, "api/dashboardSetting/" + first.Id, adminToken));

        // The new entry copies the deleted one's type and chart type and sets no order number,
        // leaving the choice to the server.
        HttpResponseMessage created = await _host.Client.SendAsync(_host.Authorized(HttpMethod.Post, "api/dashboardSetting", adminToken,
            new DashboardSettingDTO { Type = first.Type, ChartType = first.ChartType, IsDisplayed = true, Title = "Added" }));
        CreateOperationResponseDTO creation = (await created.Content.ReadFromJsonAsync<CreateOperationResponseDTO>())!;
        Assert.True(creation.IsCreated);
        List<DashboardSettingDTO> all = await GetAllAsync();
        int addedOrderNumber = all.Single(ds => ds.Id.ToString() == creation.ItemId).OrderNumber;
        // The added entry must not share its order number. With entries 1, 2 and 3, deleting 1
        // leaves 2 and 3, so any number but 2 or 3 passes.
        Assert.DoesNotContain(all, ds => ds.Id.ToString() != creation.ItemId && ds.OrderNumber == addedOrderNumber);
    }

    /// <summary>
    /// Each URL is fetched with GET and the admin token, and only a 200 status is required, not any
    /// content.
    /// </summary>
    [Theory]
    [InlineData("api/accountSetting/current")]
    [InlineData("api/alarmSetting")]
    [InlineData("api/collectSetting/current")]
    [InlineData("api/commandSetting/current")]
    [InlineData("api/dashboardSetting")]
    [InlineData("api/discoverySetting/current")]
    [InlineData("api/notificationSetting/current")]
    [InlineData("api/group")]
    [InlineData("api/firmware")]
    [InlineData("api/referenceConfiguration")]
    [InlineData("api/update")]
    [InlineData("api/notification")]
    [InlineData("api/license/CurrentStatus")]
    [InlineData("api/catalog")]
    [InlineData("api/mapView")]
    [InlineData("api/product")]
    [InlineData("api/element")]
    [InlineData("api/wirelessInterface")]
    [InlineData("api/networkInterface/Status")]
    [InlineData("api/health")]
    public async Task ControllerFamilyAnswersThroughItsBusinessLogic(string url)
    {
        string adminToken = await AdminTokenAsync();
        HttpResponseMessage response = await _host.Client.SendAsync(_host.Authorized(HttpMethod.Get, url, adminToken));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Theory]
    [InlineData("api/wmlog/filtered")]
    [InlineData("api/syslog/filtered")]
    [InlineData("api/licenseLog/filtered")]
    [InlineData("api/bigDataArchive/filtered")]
    public async Task LogAndArchiveFamilyAnswersAFilter(string url)
    {
        string adminToken = await AdminTokenAsync();
        // An empty anonymous object is posted, a filter with no criteria set.
        HttpResponseMessage response = await _host.Client.SendAsync(_host.Authorized(HttpMethod.Post, url, adminToken, new { }));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task ExportListsTheRequestedProducts()
    {
        string adminToken = await AdminTokenAsync();
        // The product is written straight into the operational database of the configured client
        // id, bypassing the API.
        OperationalRepository repository = new OperationalRepository(new ApplicationContext { AssociatedClientId = LaunchSettingService.GetClientId() });
        // A random eight-character suffix keeps product ids unique across tests and runs.
        string id = "P003-" + Guid.NewGuid().ToString("N")[..8];
        repository.Insert(new Product { Id = id, SerialNumber = "SN-" + id, Model = "AP", ProductLicense = ProductLicense.GetDefaultValue(id) });

        HttpResponseMessage response = await _host.Client.SendAsync(_host.Authorized(HttpMethod.Post, "api/export/Products", adminToken,
            new ExportProductRequestDTO { Eformat = EExportFormat.Csv, WithGroup = false, ProductIds = [id] }));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The export body is read as text and must contain the product's serial number.
        Assert.Contains("SN-" + id, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task GroupedExcelExportIsOneSheetWithOneHeaderAndNoTrailingBytes()
    {
        string adminToken = await AdminTokenAsync();
        OperationalRepository repository = new OperationalRepository(new ApplicationContext { AssociatedClientId = LaunchSettingService.GetClientId() });
        List<string> ids = new List<string>();
        foreach (string groupName in new[] { "North", "South" })
        {
            string id = "P003-" + Guid.NewGuid().ToString("N")[..8];
            // Each product gets its own group assignment with a new group, so the export has two
            // groups with one product each.
            repository.Insert(new Product
            {
                Id = id, SerialNumber = "SN-" + id, Model = "AP", ProductLicense = ProductLicense.GetDefaultValue(id),
                GroupAssignment = new GroupAssignment { Id = "GA-" + id, AssignmentDateTime_Utc = DateTime.UtcNow, Group = new Group { Name = groupName + id, CreationDateTime_Utc = DateTime.UtcNow } }
            });
            ids.Add(id);
        }

        HttpResponseMessage response = await _host.Client.SendAsync(_host.Authorized(HttpMethod.Post, "api/export/Products", adminToken,
            new ExportProductRequestDTO { Eformat = EExportFormat.Excel, WithGroup = true, ProductIds = [.. ids] }));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        byte[] workbook = await response.Content.ReadAsByteArrayAsync();
        // The zip ends with its end-of-central-directory record (22 bytes, no comment).
        int endRecord = workbook.AsSpan().LastIndexOf(new byte[] { 0x50, 0x4B, 0x05, 0x06 });
        // For a 10,000-byte workbook the signature must start at byte 9,978; any bytes after the
        // record make the sum fall short of the length.
        Assert.Equal(workbook.Length, endRecord + 22);

        using ZipArchive archive = new ZipArchive(new MemoryStream(workbook));
        // Single also requires that the workbook holds exactly one worksheet.
        ZipArchiveEntry sheet = archive.Entries.Single(e => e.FullName.StartsWith("xl/worksheets/"));
        XDocument sheetXml = XDocument.Load(sheet.Open());
        // One header row, then a group row and a product row for each of the two groups.
        Assert.Equal(5, sheetXml.Descendants().Count(e => e.Name.LocalName == "row"));
        List<string> references = sheetXml.Descendants().Where(e => e.Name.LocalName == "c").Select(c => (string)c.Attribute("r")!).ToList();
        // Every cell reference attribute, such as A1, must be unique, so no cell was written
        // twice.
        Assert.Equal(references.Count, references.Distinct().Count());
    }

    [Fact]
    public async Task SeveralFirmwaresAreReadByTheirIds()
    {
        string adminToken = await AdminTokenAsync();
        OperationalRepository repository = new OperationalRepository(new ApplicationContext { AssociatedClientId = LaunchSettingService.GetClientId() });
        // Insert returns the stored entity, whose integer Id, set by the insert, is collected in
        // insertion order.
        int[] ids = new[] { "FW-A", "FW-B" }.Select(name => repository.Insert(new Firmware
        {
            Name = name, FirmwareId = name, Version = "1.0", CreationDateTime_Utc = DateTime.UtcNow
        }).Id).ToArray();

        // Both ids go into FormattedUniqueIds separated by '?'. The first '?' after the path
        // starts the query string; the second is part of the value.
        HttpResponseMessage response = await _host.Client.SendAsync(_host.Authorized(HttpMethod.Get, $"api/firmware/multiple?FormattedUniqueIds={ids[0]}?{ids[1]}", adminToken));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        List<FirmwareDTO> firmwares = (await response.Content.ReadFromJsonAsync<List<FirmwareDTO>>())!;
        // Names are sorted before comparing, so the response order does not matter.
        Assert.Equal(["FW-A", "FW-B"], firmwares.Select(f => f.Name).Order());
    }

    [Fact]
    public async Task UnknownGroupIsNotFound()
    {
        string adminToken = await AdminTokenAsync();
        // 987654 is taken as an id absent from the fresh databases; the API must answer 404 rather
        // than an empty 200.
        HttpResponseMessage response = await _host.Client.SendAsync(_host.Authorized(HttpMethod.Get, "api/group/987654", adminToken));
        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    [Fact]
    public void JsonDataImportStoresTheGroupsOfTheFolder()
    {
        string folder = Directory.CreateTempSubdirectory("wm-import-").FullName;
        string name = "Imported " + Path.GetFileName(folder);
        // One file named Group_1.json holds a JSON array with a single group. Its name includes
        // the temporary folder's name, so it is unique per run.
        File.WriteAllText(Path.Combine(folder, "Group_1.json"), $"[{{\"name\":\"{name}\",\"creationDateTime_Utc\":\"2026-01-01T00:00:00Z\"}}]");
        // The import runs without the server; the group is then looked up through a repository of
        // the same client.
        new DatabaseManager(LaunchSettingService.GetClientId()).ImportJsonData(folder);

        OperationalRepository repository = new OperationalRepository(new ApplicationContext { AssociatedClientId = LaunchSettingService.GetClientId() });
        Assert.Contains(repository.GetAll<Group>(), g => g.Name == name);
    }

    [Fact]
    public void JsonDataImportOfAGroupWithAMissingParentFails()
    {
        string folder = Directory.CreateTempSubdirectory("wm-import-").FullName;
        // The parentId refers to a group expected not to exist, so saving the imported row fails.
        File.WriteAllText(Path.Combine(folder, "Group_1.json"), "[{\"name\":\"Orphan\",\"parentId\":987654,\"creationDateTime_Utc\":\"2026-01-01T00:00:00Z\"}]");
        using WmDbContext context = WmDbContextFactory.GetOperationalDbContext(LaunchSettingService.GetClientId());

        // ThrowsAny also accepts exceptions derived from DbUpdateException.
        Assert.ThrowsAny<DbUpdateException>(() => context.ImportJsonData(folder));
    }

    [Fact]
    public async Task BandwidthSeriesWithoutStartKeepsRecordsOlderThanAnotherSeriesStart()
    {
        string adminToken = await AdminTokenAsync();
        ApplicationContext context = new ApplicationContext { AssociatedClientId = LaunchSettingService.GetClientId() };
        OperationalRepository repository = new OperationalRepository(context);
        string id = "P003-" + Guid.NewGuid().ToString("N")[..8];
        repository.Insert(new Product { Id = id, SerialNumber = "SN-" + id, Model = "AP", ProductLicense = ProductLicense.GetDefaultValue(id) });
        // Two elements of one new product; only the first receives the two-hour-old record.
        int[] elementIds = new[] { "eth0", "eth1" }.Select(name => repository.Insert(new Element { Name = name, ProductId = id }).Id).ToArray();
        DateTime twoHoursAgo = DateTime.UtcNow.AddHours(-2);
        new BigDataRepository(context).Insert(new BandwidthRecord
        {
            ProductId = id, ProductItemId = elementIds[0], ProductItemType = EProductItemType.Element, ProductionDateTime_Utc = twoHoursAgo, ReceptionDateTime_Utc = twoHoursAgo
        });

        // The first series has no start; the second starts an hour ago.
        FilteredMultipleProductItemRecordRequestDTO request = new FilteredMultipleProductItemRecordRequestDTO
        {
            FilteredProductItemRecordRequests =
            [
                new FilteredProductItemRecordRequestDTO { ProductItemId = elementIds[0], ProductItemType = EProductItemType.Element },
                new FilteredProductItemRecordRequestDTO { ProductItemId = elementIds[1], ProductItemType = EProductItemType.Element, FromDateTime_Utc = DateTime.UtcNow.AddHours(-1) }
            ]
        };
        // The reply is indexed by position below, so the series are expected in request order.
        HttpResponseMessage response = await _host.Client.SendAsync(_host.Authorized(HttpMethod.Post, "api/bandwidthRecord/filtered/multiple", adminToken, request));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        List<BandwidthRecordSerieDTO> series = (await response.Content.ReadFromJsonAsync<List<BandwidthRecordSerieDTO>>())!;
        // If the second series' one-hour start also filtered the first, its two-hour-old record
        // would be dropped and this series would be empty.
        Assert.Single(series[0].Datas);
        // The second element has no records at all, so its series is empty whatever its start.
        Assert.Empty(series[1].Datas);
    }

    [Fact]
    public async Task ClientAlertHubAcceptsAnAuthenticatedWebSocket()
    {
        string adminToken = await AdminTokenAsync();
        await using HubConnection connection = new HubConnectionBuilder()
            .WithUrl(new Uri(_host.Client.BaseAddress!, "clientAlertHub"), options =>
            {
                // Skipping negotiation connects straight over WebSockets, which is why the
                // transport is restricted to it.
                options.SkipNegotiation = true;
                options.Transports = HttpTransportType.WebSockets;
                options.AccessTokenProvider = () => Task.FromResult<string?>(adminToken);
            })
            .Build();
        await connection.StartAsync();
        // Reaching Connected after StartAsync shows that the authenticated WebSocket handshake
        // succeeded.
        Assert.Equal(HubConnectionState.Connected, connection.State);
    }

    [Fact]
    public async Task ClientFilesAreServedWithIndexAsFallback()
    {
        // The root serves the client's index page, which must reference the Blazor WebAssembly
        // script.
        string index = await _host.Client.GetStringAsync("");
        Assert.Contains("_framework/blazor.webassembly.js", index);
        Assert.Equal(HttpStatusCode.OK, (await _host.Client.GetAsync("_framework/blazor.webassembly.js")).StatusCode);
        // An unmatched path outside the API returns the same page as the root.
        Assert.Equal(index, await _host.Client.GetStringAsync("Account/0"));
    }

    [Fact]
    public async Task RequestsWithoutTokenAreRefused()
    {
        // No Authorization header is sent, so the protected endpoint must answer 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _host.Client.GetAsync("api/product")).StatusCode);
    }

    [Fact]
    public async Task ProductPhotoIsServedFromThePhotosFolder()
    {
        // -1 is the catalog's Unknown entry, the photo the client's <img onerror> falls back to.
        HttpResponseMessage response = await _host.Client.GetAsync("api/Photo/large/-1");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Besides the 200 status, the content type confirms that an image was returned.
        Assert.Equal("image/png", response.Content.Headers.ContentType!.MediaType);
    }
}

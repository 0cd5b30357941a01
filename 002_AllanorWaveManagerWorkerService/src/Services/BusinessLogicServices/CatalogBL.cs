using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.Tools;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DBContext = Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using System.Linq;
using Allanor.WaveManager.Data.Models;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;

public class CatalogBL : IWmWorkerBL
{
    private readonly ISharedRepository _sharedRepository;
    private readonly IOperationalRepository _operationalRepository;
    private readonly ILogger<CatalogBL> _logger;
    private readonly IStringLocalizer<CatalogBL> _localize;
    private readonly string _wmMark;

    public CatalogBL(
        IConfiguration configuration,
        ILogger<CatalogBL> logger,
        IStringLocalizer<CatalogBL> localize,
        ISharedRepository sharedRepository,
        IOperationalRepository operationalRepository)
    {
        // The Mark setting picks which firmware family counts as supported; when it is absent the
        // value falls back to "Allanor", which matches on "AC".
        _wmMark = configuration.GetValue<string>("Mark") ?? "Allanor";
        _logger = logger;
        _localize = localize;
        _sharedRepository = sharedRepository;
        _operationalRepository = operationalRepository;
    }

    internal bool IsFirmwareSupported(string firmwareId)
    {
        if (firmwareId == null)
            return false;

        // The match is case-sensitive on both the mark and the substring. A mark not listed here
        // behaves like "Allanor", and "All" accepts any non-null id.
        switch (_wmMark)
        {
            case "All":
                return true;
            case "Allanor":
                return firmwareId.Contains("AC");
            case "Elbenor":
                return firmwareId.Contains("HS");
            case "Northbrook":
                return firmwareId.Contains("CA");
            default:
                return firmwareId.Contains("AC");
        }
    }

    /// <summary>
    /// A missing firmware or catalog is logged and reported as incompatible rather than thrown.
    /// GetCatalog never returns null, so the catalog check only guards the nullable signature.
    /// </summary>
    internal bool IsFirmwareCompatible(int firmwareId, int productCode)
    {
        Firmware? firmware = GetFirmware(firmwareId);
        if (firmware == null)
        {
            _logger.LogError($"Firmware Id {firmwareId} not found");
            return false;
        }

        Catalog? catalog = GetCatalog(productCode);
        if (catalog == null)
        {
            _logger.LogError($"Catalog {productCode} not found");
            return false;
        }
        
        return FirmwareTools.IsFirmwareCompatible(firmware.HardId, firmware.HardIdMask, firmware.FirmwareId,
            catalog.HardId, catalog.FirmwareId);
    }

    /// <summary>
    /// Lookup order is the stored catalog first, then the built-in defaults, then a placeholder
    /// with code -1. The result is therefore never null.
    /// </summary>
    internal Catalog? GetCatalog(int productCode)
    {
        // Here "single" is used instead of "first" because the code of product is a a criteria that cannot returns multiple Catalog
        var catalog = _sharedRepository.Where<Catalog>(c => c.Code == productCode)
            .SingleOrDefault();
        
        if (catalog != null)
            return catalog;
        
        // SingleOrDefault throws if the default list holds the same code twice.
        catalog = Catalog.GetDefaultValues().SingleOrDefault(c => c.Code == productCode);

        if (catalog != null) 
            return catalog;

        return new("Unknown", -1, -1, "unknown", "unknown");
    }

    internal Firmware? GetFirmware(int id)
    {
        return _operationalRepository.GetById<Firmware>(id);
    }
}

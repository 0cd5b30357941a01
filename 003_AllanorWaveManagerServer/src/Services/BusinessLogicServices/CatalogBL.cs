/*
 * Serves the product catalog list and its version, and replaces the stored catalog from an
 * uploaded zip archive. An upload is written to disk and its Catalogs.json entry is extracted and
 * deserialized. The result is compared with the stored catalogs by Code: new codes are inserted,
 * matching codes updated and absent codes deleted. A new version row is then appended and the
 * collect service is notified. Reads fall back to Catalog defaults when nothing is stored.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.CollectServiceInterfaces;
using Allanor.WaveManager.Shared.DTO.Catalogs;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using AutoMapper;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    public class CatalogBL : BaseWmServerBL
    {
        private readonly ISharedRepository _repository;
        private readonly ICollectServiceInterface _collectServiceInterface;

        public CatalogBL(ApplicationContext applicationContext,
                         IMapper mapper,
                         ILogger<CatalogBL> logger,
                         IStringLocalizer<CatalogBL> localize,
                         ISharedRepository repository,
                         ICollectServiceInterface collectServiceInterface)
            : base(applicationContext, mapper, logger, localize)
        {
            _repository = repository;
            _collectServiceInterface = collectServiceInterface;
        }

        /// <summary>
        /// Retrieves a list of all Catalog DTO's 
        /// </summary>
        /// <returns></returns>
        public IEnumerable<CatalogDTO>? GetAllCatalogDTOs()
        {
            // When the store holds no catalogs, the built-in defaults are returned but not saved,
            // so the store stays empty.
            var catalogs = _repository.GetAll<Catalog>();
            if (!catalogs.Any())
            {
                catalogs = Catalog.GetDefaultValues();
            }
            // Select is deferred, so each catalog is mapped only as the caller enumerates the
            // result.
            return catalogs.Select(catalog => _mapper.Map<CatalogDTO>(catalog));
        }

        public CatalogVersionDTO? GetCurrentCatalogVersion()
        {
            // Whichever version row GetAll yields last is treated as current. Each successful
            // update appends one row.
            var catalogVersion = _repository.GetAll<CatalogVersion>().LastOrDefault();
            if (catalogVersion != null)
            {
                return _mapper.Map<CatalogVersionDTO>(catalogVersion);
            }
            // With no stored version, the default version is reported without being persisted.
            return _mapper.Map<CatalogVersionDTO>(new CatalogVersion
            { 
                Version = Catalog.GetDefaultVersion()
            });
        }

        /// <summary>
        /// Extract catalog json file from the .Zip file and updates list of products in DB
        /// </summary>
        /// <returns>response telling whether the update has succeeded or not</returns>
        public UpdateOperationResponseDTO UpdateProductCatalogs(MemoryStream stream)
        {
            var returnedValue = new UpdateOperationResponseDTO();
            try
            {
                // This relative path resolves against the process working directory, while the
                // extracted JSON goes under the application base directory; the two may differ.
                var zipFile = @"./Catalogs.zip";
                var fileStream = File.Create(zipFile);
                // Save file on filesystem
                stream.WriteTo(fileStream);
                fileStream.Flush();
                fileStream.Close();
                // Extract and read the json
                var filePath = AppDomain.CurrentDomain.BaseDirectory + @"Catalogs.json";
                using (var archive = ZipFile.OpenRead(zipFile))
                {
                    // FullName includes any folder path, so only an entry named Catalogs.json at
                    // the archive root matches, in any letter case.
                    var catalogEntry = archive.Entries.LastOrDefault(e =>
                        string.Equals(e.FullName, "Catalogs.json", StringComparison.OrdinalIgnoreCase));
                    // If no entry matches, any Catalogs.json already in the base directory is
                    // removed, so the read below throws and the update is reported as failed.
                    if (catalogEntry != null)
                    {
                        // Overwriting replaces the file left by an earlier upload.
                        catalogEntry.ExtractToFile(filePath, overwrite: true);
                    }
                    else
                    {
                        File.Delete(filePath);
                    }
                }
                // The zip can be deleted only here, after the using block has closed the archive.
                File.Delete(zipFile);
                var json = File.ReadAllText(filePath);
                (bool result, CatalogData? catalogData, string? message) = json.TryDeserialize<CatalogData>();
                // When deserialization fails, the stored catalogs and version are left untouched.
                if (result)
                {
                    HandleCatalogDataChanges(catalogData!.Version, catalogData!.Items!);
                    returnedValue.IsUpdated = true;
                }
                else
                {
                    returnedValue.IsUpdated = false;
                    returnedValue.ErrorMessage = "Invalid catalog file";
                }
            }
            catch (Exception ex)
            {
                // Any I/O, archive, JSON or repository exception ends here, and its message is
                // returned to the caller.
                _logger.LogError("Failed to update product catalog, error: " + ex.Message);
                returnedValue.IsUpdated = false;
                returnedValue.ErrorMessage = ex.Message;
            }
            return returnedValue;
        }

        /// <summary>
        /// Resolve added, deleted and updated products
        /// </summary>
        /// <param name="newCatalogVersion"></param>
        /// <param name="newCatalogs"></param>
        private void HandleCatalogDataChanges(string newCatalogVersion, List<Catalog> newCatalogs)
        {
            // Use values from DB
            var currentCatalogs = _repository.GetAll<Catalog>();
            // Catalogs are matched by Code alone. For example, with stored codes {1, 2} and new
            // codes {2, 3}, code 3 is inserted, code 2 is updated with the new values, and code 1
            // is deleted.
            var addedCatalogs = newCatalogs.Where(nc => !currentCatalogs.Any(c => c.Code == nc.Code));
            if (addedCatalogs.Any())
            {
                _repository.InsertRange(addedCatalogs);
            }
            var updatedCatalogs = newCatalogs.Where(nc => currentCatalogs.Any(c => c.Code == nc.Code));
            if (updatedCatalogs.Any())
            {
                _repository.UpdateRange(updatedCatalogs);
            }
            var removedCatalogs = currentCatalogs.Where(c => !newCatalogs.Any(nc => nc.Code == c.Code));
            if (removedCatalogs.Any())
            {
                _repository.DeleteRange(removedCatalogs);
            }
            // A version row is added on every successful update, even when no catalog changed.
            _repository.Insert(new CatalogVersion
            {
                Version = newCatalogVersion
            });
            // The collect service is notified only after all inserts, updates and deletes have
            // been issued.
            _collectServiceInterface.HandleCatalogListChanges(_applicationContext);
        }

        internal Catalog GetCatalog(int productCode)
        {
            // SingleOrDefault throws if more than one stored catalog shares the code.
            var catalog = _repository.Where<Catalog>(c => c.Code == productCode).SingleOrDefault();
            if (catalog != null)
            {
                return catalog;
            }
            // Defaults are checked only when the store has no catalog with this code.
            catalog = Catalog.GetDefaultValues().SingleOrDefault(c => c.Code == productCode);
            if (catalog != null)
            {
                return catalog;
            }
            // For an unknown code, a placeholder whose numeric fields are -1 is returned rather
            // than null.
            return new Catalog("Unknown", -1, -1, "unknown", "unknown");
        }
    }
}

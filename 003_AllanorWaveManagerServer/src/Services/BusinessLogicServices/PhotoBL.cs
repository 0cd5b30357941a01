/*
 * Looks up a product's photo through CatalogBL and always hands back a string: the catalog's
 * Photo, or an empty string when no catalog or no photo is found. If the lookup throws, the error
 * is logged with the product code and an empty string is returned as well.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    public class PhotoBL : BaseWmServerBL
    {
        private readonly CatalogBL _catalogBL;

        public PhotoBL(ApplicationContext applicationContext, IMapper mapper, ILogger<PhotoBL> logger, IStringLocalizer<PhotoBL> localize, CatalogBL catalogBL)
            : base(applicationContext, mapper, logger, localize)
        {
            _catalogBL = catalogBL;
        }

        public string GetProductPhoto(int productCode)
        {
            try
            {
                Catalog? catalog = _catalogBL.GetCatalog(productCode);

                return catalog?.Photo ?? "";
            }
            catch (Exception ex)
            {
                _logger.LogError($"Cannot retrieve the catalog for the product code {productCode}, error: {ex.Message}");
                return "";
            }
        }
    }
}

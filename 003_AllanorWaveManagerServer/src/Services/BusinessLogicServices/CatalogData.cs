using System.Collections.Generic;
using Allanor.WaveManager.Data.Models;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// Json structure used to register all catalog
    /// </summary>
    public class CatalogData
    {
        // We keep it to know if there is no update to do
        public string Version { get; set; }
        /// <summary>
        /// List of catalog entries held in the JSON file.
        /// </summary>
        public List<Catalog> Items { get; set; }
    }
}

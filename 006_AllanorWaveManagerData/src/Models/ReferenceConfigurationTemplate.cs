using Allanor.WaveManager.Data.Models.CustomizableData;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;

namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Class defining a reference configuration template related to a specific product.
    /// </summary>
    public class ReferenceConfigurationTemplate : ReferenceConfiguration
    {
        #region Properties

        /// <summary>
        /// <see cref="CustomizableProductData"/> Configuration template customizable data.
        /// </summary>
        public CustomizableProductData CustomizableData { get; set; }

        #endregion
    }
}

/*
 * Pairs a reference configuration id with the product rows it applies to; the constructor sets
 * nothing, so the list stays null until assigned.
 */
using System.Collections.Generic;

namespace Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ViewModels
{
    public class ReferenceConfigurationUploadVM
    {
        #region Properties
        public int ReferenceConfigurationId { get; set; }
        public List<ProductReferenceConfigurationVM> ProductReferenceConfigurationVMs { get; set; }
        #endregion

        public ReferenceConfigurationUploadVM()
        {

        }
    }
}

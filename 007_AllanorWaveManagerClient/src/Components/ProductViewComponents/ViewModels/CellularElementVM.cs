/*
 * Wraps a cellular element DTO and exposes its current status as display strings. When
 * CurrentStatus is null, every property yields an empty string rather than null.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    public class CellularElementVM
    {
        private CellularElementDTO _model;

        public CellularElementVM(CellularElementDTO dto)
        {
            _model = dto;
        }

        public string IMEI => _model.CurrentStatus?.IMEI ?? string.Empty;

        public string Model => _model.CurrentStatus?.CellularModel ?? string.Empty;

        public string MacAddress => _model.CurrentStatus?.MacAddress ?? string.Empty;

        /// <summary>
        /// The enum is turned into its description text; with no CurrentStatus the whole chain
        /// short-circuits to null and becomes empty.
        /// </summary>
        public string RegisterStateDescription => _model.CurrentStatus?.RegisterState.GetDescription() ?? string.Empty;

        public string CurrentSimDescription => _model.CurrentStatus?.CurrentSim.GetDescription() ?? string.Empty;

        public string Operator => _model.CurrentStatus?.Operator ?? string.Empty;

        public string SimSwitchModeDescription => _model.CurrentStatus?.SimSwitchMode.GetDescription() ?? string.Empty;
    }
}

/*
 * Formats a product's GNSS status for display. The timestamp is converted to local time, and
 * coordinates and motion values are written with the invariant culture. An explicitly invalid fix
 * shows "N/A".
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using System.Globalization;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    public class ProductGnssVM
    {
        private ProductDTO _model;

        public ProductGnssVM(ProductDTO dTO)
        {
            _model = dTO;
        }

        /// <summary>
        /// With no timestamp this is empty; otherwise the UTC time is converted to local and shown
        /// as the short date, a space, then the long time, both in the current culture's format.
        /// </summary>
        public string DateTime => _model.CurrentStatus?.GnssStatus?.ProductionDateTime_Utc == null ? "" : (_model.CurrentStatus?.GnssStatus?.ProductionDateTime_Utc.ToLocalTime().ToShortDateString()) + " " + (_model.CurrentStatus?.GnssStatus?.ProductionDateTime_Utc.ToLocalTime().ToLongTimeString());

        /// <summary>
        /// A missing status or GNSS block counts as an invalid position.
        /// </summary>
        public bool IsPositionValid => _model.CurrentStatus?.GnssStatus?.IsPositionValid ?? false;

        /// <summary>
        /// "N/A" appears only when IsPositionValid is explicitly false; a missing status compares
        /// null to false, falls through and yields null. Invariant culture keeps the dot separator,
        /// so 48.85 never becomes "48,85".
        /// </summary>
        public string Latitude => _model.CurrentStatus?.GnssStatus?.IsPositionValid == false ? "N/A" : _model.CurrentStatus?.GnssStatus?.Latitude?.ToString(CultureInfo.InvariantCulture);

        public string Longitude => _model.CurrentStatus?.GnssStatus?.IsPositionValid == false ? "N/A" : _model.CurrentStatus?.GnssStatus?.Longitude?.ToString(CultureInfo.InvariantCulture);

        public string Altitude => _model.CurrentStatus?.GnssStatus?.IsPositionValid == false ? "N/A" : _model.CurrentStatus?.GnssStatus?.Altitude?.ToString(CultureInfo.InvariantCulture);

        public string Speed_Kmh => _model.CurrentStatus?.GnssStatus?.IsPositionValid == false ? "N/A" : _model.CurrentStatus?.GnssStatus?.Speed_Kmh?.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Like the other position fields, this shows "N/A" only for an explicitly invalid fix.
        /// </summary>
        public string CourseDirection => _model.CurrentStatus?.GnssStatus?.IsPositionValid == false ? "N/A" : _model.CurrentStatus?.GnssStatus?.CourseDirection?.ToString(CultureInfo.InvariantCulture);

    }
}

/*
 * Formats a GpsElementDTO for display. Position fields show "N/A" when IsPositionValid is false,
 * and the date is empty when no UTC time is set.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    public class GpsElementVM
    {
        GpsElementDTO _model;

        public GpsElementVM(GpsElementDTO dTO)
        {
            _model = dTO;
        }

        public string DateTimeLabel { get => _model.DateTime_Utc is null ? "" : _model.DateTime_Utc.Value.ToShortDateString() + " " + _model.DateTime_Utc.Value.ToShortTimeString(); }

        public string Latitude { get => _model.IsPositionValid ? _model.Latitude.ToString()! : "N/A"; }

        public string Longitude { get => _model.IsPositionValid ? _model.Longitude.ToString()! : "N/A"; }

        /// <summary>
        /// Altitude needs a 3D fix: a null Dimension counts as 2, so altitude shows only when
        /// Dimension is 3.
        /// </summary>
        public string Altitude { get => _model.IsPositionValid && (_model.Dimension ?? 2) == 3 ? _model.Altitude.ToString()! : "N/A"; }

        public string Speed { get => _model.IsPositionValid ? _model.Speed.ToString()! : "N/A"; }

        /// <summary>
        /// A course of exactly 0 is shown as "N/A" even when the position is valid.
        /// </summary>
        public string CourseDegree { get => _model.IsPositionValid && _model.CourseDegree != 0 ? _model.CourseDegree.ToString()! : "N/A"; }
    }
}

/*
 * View model that wraps an AlarmSettingDTO for a grid. Most properties read and write straight
 * through to the wrapped DTO, so edits through the view model change that same DTO instance, which
 * the implicit conversion hands back. FormattedAppliedTo, AlarmAppliedTo and IsSelected are stored
 * on the view model only and never reach the DTO. Each property carries a SortingGrid label, and
 * helper columns are marked IsVisible = false.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Allanor.WaveManager.Client.Components.AlarmSettingComponents.ViewModels
{
    public class AlarmSettingVM : IIsSelectable
    {
        /// <summary>
        /// Stored as given by the constructor; every pass-through property reads from it.
        /// </summary>
        private AlarmSettingDTO _model;
        /// <summary>
        /// Lets a view model be passed wherever an AlarmSettingDTO is expected; a null view model
        /// converts to null.
        /// </summary>
        public static implicit operator AlarmSettingDTO(AlarmSettingVM vm)
        {
            if (vm == null)
                return null;
            return vm._model;
        }
        public AlarmSettingVM(AlarmSettingDTO dTO)
        {
            _model = dTO;
        }

        [SortingGrid("Applied To")]
        public string FormattedAppliedTo { get; set; }
        [SortingGrid("GroupId",IsVisible =false)]
        public int? GroupId { get { return _model.GroupId; } set { _model.GroupId = value; } }
        [SortingGrid("ProductId", IsVisible = false)]
        public string ProductId { get { return _model.ProductId??string.Empty; } set { _model.ProductId = value; } }
        [SortingGrid("AlarmAppliedTo",IsVisible = false)]
        public EAlarmAppliedTo AlarmAppliedTo { get; set; }

        [SortingGrid("EType", IsVisible = false)]
        public EAlarmType Type { get { return _model.Type; } set { _model.Type = value; } }
        [SortingGrid("Type")]
        public string FormattedType { get { return _model.Type.GetDescription(); } }
        [SortingGrid("TriggeredIn_M", IsVisible = false)]
        public int? TriggeredIn_M { get { return _model.TriggeredIn_M; } set { _model.TriggeredIn_M = value; } }
        [SortingGrid("ThresholdValue", IsVisible = false)]
        public int? ThresholdValue { get { return _model.ThresholdValue; } set { _model.ThresholdValue = value; } }
        [SortingGrid("Value")]
        public string FormattedValue
        {
            get
            {
                // Builds the value column from the alarm type; e.g. HighChannelWaveLevel with
                // ThresholdValue -20 and TriggeredIn_M 5 gives "-20dBm, for 5 minute(s)". A null
                // number prints as nothing, as in "For  minute(s)".
                switch (_model.Type)
                {
                    case EAlarmType.InactivityPeriod:
                        return $"For {TriggeredIn_M} minute(s)";
                    case EAlarmType.HighChannelWaveLevel:
                    case EAlarmType.LowChannelWaveLevel:
                        return $"{ThresholdValue}dBm, for {TriggeredIn_M} minute(s)";
                    case EAlarmType.CertificateExpires:
                        return $"{ThresholdValue} day(s)";
                    case EAlarmType.ComponentExpires:
                        return $"{ThresholdValue} day(s)";

                    // DiskUsage with ThresholdValue 80 gives "80 %".
                    case EAlarmType.DiskUsage:
                        return $"{ThresholdValue} %";
                    // SensorProductOffline falls through to default, so it has no value text.
                    case EAlarmType.SensorProductOffline:

                    default:
                        return "";
                }
            }
        }

        [SortingGrid("Id", IsVisible = false)]
        public int Id { get { return _model.Id; } }
        

        [SortingGrid("Active")]
        public bool IsEnabled { get { return _model.IsEnabled; } set { _model.IsEnabled = value; } }
        [SortingGrid("Actions")]
        public AlarmSettingDTO Model { get { return _model; } }
        /// <summary>
        /// Selection state lives only on the view model, so converting back to the DTO drops it.
        /// </summary>
        [SortingGrid("IsSelected", IsVisible = false)]
        public bool IsSelected { get; set; }
        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId { get { return _model.Id.ToString(); } }




    }
}

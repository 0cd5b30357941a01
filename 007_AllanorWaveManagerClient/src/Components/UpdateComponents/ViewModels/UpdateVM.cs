/*
 * Wraps one update DTO as a grid row. Each column property reads straight from the wrapped DTO,
 * turning UTC dates into local time and the status enum into its description text; only the
 * predicted date and the status details write back. SortingGrid attributes tag each property with
 * a column name and optional header classes, and Id, IsSelected, IsRetryDisabled and FormattedId
 * are marked not visible. IsSelected is the only state kept outside the DTO.
 */
using System;
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class UpdateVM : IIsSelectable
    {
        #region Privates

        /// <summary>
        /// Set once by the constructor. Every property except IsSelected reads or writes through
        /// it.
        /// </summary>
        private UpdateDTO _model { get; set; }

        #endregion


        #region constructor

        public UpdateVM(UpdateDTO d)
        {
            _model = d;
        }

        #endregion


        #region Properties

        [SortingGrid("Id", IsVisible = false)]
        public int Id { get => _model.Id; }


        [SortingGrid("IsSelected", IsVisible = false)]
        public bool IsSelected { get; set; }


        [SortingGrid("IsRetryDisabled", IsVisible = false)]
        public bool IsRetryDisabled
        {
            get
            {
                // Only Done and Cancelled disable retry. All, Scheduled, MustRetry, InError and
                // any unlisted value return false, so a status value not listed here stays
                // retryable.
                switch (_model.Status)
                {
                    case EUpdateStatus.All:
                        return false;
                    case EUpdateStatus.Scheduled:
                        return false;
                    case EUpdateStatus.MustRetry:
                        return false;
                    case EUpdateStatus.InError:
                        return false;
                    case EUpdateStatus.Done:
                        return true;
                    case EUpdateStatus.Cancelled:
                        return true;
                    default:
                        return false;
                }
            }
        }


        [SortingGrid("Product Id")]
        public string ProductId
        {
            get => _model.ProductId;
        }


        [SortingGrid("Operation Type")]
        public EUpdateType? OperationType => _model.UpdateType;


        [SortingGrid("Predicted Date", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public DateTime PredictedDateTime
        {
            // The value is stored as UTC. A read shifts it to local time, treating an Unspecified
            // Kind as UTC. A write treats a Local or Unspecified value as local and converts it to
            // UTC, and keeps a Utc value as is.
            get => _model.PredictedDateTime_Utc.ToLocalTime();
            set => _model.PredictedDateTime_Utc = value.ToUniversalTime();
        }


        [SortingGrid("Next Attempt Date", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public DateTime? NextAttemptExecutionDateTime
        {
            // A missing date stays null through ?. instead of throwing.
            get => _model.NextAttemptExecutionDateTime_Utc?.ToLocalTime();
        }


        [SortingGrid("Execution Date", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public DateTime? ExecutionDate
        {
            get => _model.ExecutionDateTime_Utc?.ToLocalTime();
        }


        [SortingGrid("Status")]
        public string Status
        {
            // Exposed as text rather than the enum, so this column holds the description string.
            get => _model.Status.GetDescription();
        }


        [SortingGrid("Details", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public string StatusDetails
        {
            get => _model.StatusDetails;
            set => _model.StatusDetails = value;
        }


        [SortingGrid("Attempts Number", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public int AttemptsNumber => _model.AttemptsNumber;


        [SortingGrid("UserName", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public string UserName => _model.UserName;

        
        /// <summary>
        /// The Id as text, e.g. Id 42 gives "42".
        /// </summary>
        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId { get => _model.Id.ToString(); }


        #endregion
    }
}

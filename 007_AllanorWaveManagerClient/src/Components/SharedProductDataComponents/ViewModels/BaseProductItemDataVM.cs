/*
 * Serves as the base for product item view models, with helpers that lazily yield validation
 * errors. A field is checked only when selection mode is off or that field is selected, so in
 * selection mode unselected fields never produce errors. Subclasses supply their CSV target type
 * name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels
{
    public abstract class BaseProductItemDataVM
    {
        public abstract string GetCsvTargetType();

        public bool IsSelectionActivated { get; set; } = false;

        /// <summary>
        /// Example: with IsSelectionActivated true and isFieldSelected false, nothing is yielded
        /// even for a null value. errorHandler receives the message first and the field id second.
        /// </summary>
        protected IEnumerable<ValidationResult> ValidateRequired<T>(bool isFieldSelected, T fieldValue, string fieldId, string errorMessage, Func<string, string, ValidationResult> errorHandler)
        {
            if (!IsSelectionActivated || isFieldSelected)
            {
                if (fieldValue == null)
                {
                    yield return errorHandler(errorMessage, fieldId);
                }
            }
        }

        /// <summary>
        /// This works like ValidateRequired, but the caller computes validity beforehand and passes
        /// the result as a bool.
        /// </summary>
        protected IEnumerable<ValidationResult> ValidateWithPredicate(bool isFieldSelected, bool isFieldValueValid, string fieldId, string errorMessage, Func<string, string, ValidationResult> errorHandler)
        {
            if (!IsSelectionActivated || isFieldSelected)
            {
                if (!isFieldValueValid)
                {
                    yield return errorHandler(errorMessage, fieldId);
                }
            }
        }
    }
}

/*
 * View model base that runs subclass validation into a shared ValidationErrors instance and
 * notifies bindings afterwards. Errors are cleared before each run, so ValidateCoreAsync sees an
 * empty list and only adds errors. IsValid is read from ValidationErrors, so change notifications
 * are raised for both properties.
 */
using System;
using System.Threading.Tasks;
using Dental.Manager.ViewModels;
using Dental.Utils.MVVM;
using Dental.Utils.Models;

namespace Dental.Utils.Controls
{
    /// <summary>
    /// Managed view model with validation rule
    /// </summary>
    public abstract class ValidationBase : AsyncInitViewModelWithHelp
    {
        /// <summary>
        /// Validation code
        /// </summary>
        /// <returns></returns>
        protected abstract Task ValidateCoreAsync();

        /// <summary>
        /// Validation result
        /// </summary>
        public ValidationErrors ValidationErrors { get; set; }

        /// <summary>
        /// Whether vm is valid
        /// </summary>
        public bool IsValid => ValidationErrors.IsValid;

        protected ValidationBase()
        {
            ValidationErrors = new ValidationErrors();
        }

        public async Task ValidateAsync()
        {
            // Clearing first keeps errors from an earlier run out of this result.
            ValidationErrors.Errors.Clear();
            await ValidateCoreAsync();
            // This is raised after the await, so bindings read the finished result rather than a
            // partial one.
            RaisePropertyChanged(nameof(IsValid));
            RaisePropertyChanged(nameof(ValidationErrors));
        }

        public void ResetErrors()
        {
            // Errors are removed without validating, and bindings are notified so the UI drops
            // them too.
            ValidationErrors.Errors.Clear();
            RaisePropertyChanged(nameof(IsValid));
            RaisePropertyChanged(nameof(ValidationErrors));
        }
    }
}

/*
 * Immutable list of validation errors that converts to true only when the list is empty, so a
 * result can stand directly in a condition or an assertion. Merge returns a new result holding
 * this result's errors followed by the other's.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fensatra.DigitalSigning.Chrome.Services.Models
{
    public class ValidationResult
    {
        private readonly List<string> _errors;

        private ValidationResult(IEnumerable<string> errors)
        {
            _errors = errors.ToList();
        }

        public IEnumerable<string> Errors => _errors;

        public static ValidationResult Valid() => new ValidationResult(Enumerable.Empty<string>());

        /// <summary>
        /// Invalid(null) still counts as one error and converts to false.
        /// </summary>
        public static ValidationResult Invalid(string error) => new ValidationResult(new[] { error });

        public ValidationResult Merge(ValidationResult other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            return new ValidationResult(_errors.Concat(other._errors));
        }

        public static implicit operator bool(ValidationResult result) => result._errors.Count == 0;
    }
}

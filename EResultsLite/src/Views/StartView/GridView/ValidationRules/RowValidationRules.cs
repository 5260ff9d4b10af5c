/*
 * Validates a grid row's start time: a row passes when its person's StartTime is blank or accepted
 * by TimeHelper.IsValidTime. GridViewViewModel reuses ValidStartTime to skip saving rejected
 * edits.
 */
using System.Globalization;
using System.Windows.Controls;
using EResultsLite.DTO;
using EResultsLite.Properties;
using EResults.UtilityClasses;

namespace EResultsLite.Views.StartView.GridView.ValidationRules
{
    public class RowValidationRules : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A null or non-Person first item gives a null start time, which counts as valid.
            var item = (value as System.Windows.Data.BindingGroup)?.Items[0];

            var person = item as Person;

            if (!ValidStartTime(person?.StartTime))
            {
                return new ValidationResult(false, Resources.InvalidStartTime);
            }

            return ValidationResult.ValidResult;
        }

        public bool ValidStartTime(string startTime)
        {
            if (!string.IsNullOrWhiteSpace(startTime) && !TimeHelper.IsValidTime(startTime))
            {
                return false;
            }

            return true;
        }
    }

}

/*
 * Validates a whole data-grid row that arrives as a BindingGroup. The first item is read as a
 * person, and its start time is checked before its result time, each with TimeHelper. The first
 * failing check returns its localized message. Empty or whitespace times count as valid, so a row
 * can be committed before any time is entered.
 */
using System.Windows.Controls;
using EResults.UtilityClasses;

namespace EResultsLite.Views.ResultsView.ValidationRules
{
    public class RowValidationRules : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // If the value is not a binding group, or its first item is not a person, row is null,
            // both times read as null and the row passes.
            var row = (value as System.Windows.Data.BindingGroup)?.Items[0] as DTO.Person;

            if (!ValidStartTime(row?.StartTime))
            {
                return new ValidationResult(false, Properties.Resources.InvalidStartTime);
            }

            if (!ValidResultTime(row?.ResultTime))
            {
                return new ValidationResult(false, Properties.Resources.InvalidTime);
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

        public bool ValidResultTime(string resultTime)
        {
            if (!string.IsNullOrWhiteSpace(resultTime) && !TimeHelper.IsValidResultTime(resultTime))
            {
                return false;
            }

            return true;
        }
    }
}

/*
 * Validates a course grid row: Validate takes the course from the first item of a BindingGroup and
 * checks its name and then its order, and the course view model also calls ValidCourseName and
 * ValidOrder directly when an edit arrives.
 */
using System.Windows.Controls;

namespace EResultsLite.Views.CoursesView.ValidationRules
{
    public class RowValidationRules: ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Anything other than a BindingGroup whose first item is a Course fails.
            if (!((value as System.Windows.Data.BindingGroup)?.Items[0] is DTO.Course course))
            {
                return new ValidationResult(false, "course is null");
            }
            if (!ValidCourseName(course.Name))
            {
                return new ValidationResult(false, Properties.Resources.CourseMustHaveAName);
            }
            if (!ValidOrder(course.Order))
            {
                return new ValidationResult(false, Properties.Resources.InvalidCourseOrderNumber);
            }
            return ValidationResult.ValidResult;
        }

        public bool ValidCourseName(string name)
        {
            return !string.IsNullOrWhiteSpace(name);
        }
        
        /// <summary>
        /// Order must be 1 or more; zero and negatives fail.
        /// </summary>
        public bool ValidOrder(int order)
        {
            return (order > 0);
        }
    }
}

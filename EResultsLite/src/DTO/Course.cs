/*
 * Bindable course DTO built either from an id alone or from a Common.Model.Course. Its length is
 * held as text: the setter rewrites the decimal separator until the value parses, and GetLength()
 * reads it back as a double.
 */
using EResultsLite.Common;
using EResultsLite.Helpers;
using System;
using System.Globalization;

namespace EResultsLite.DTO
{
    public class Course : BindableModel<Course>
    {
        private string _name;
        private string _length;
        private int _order;
        private string _codes;

        public Guid Id { get; }

        public bool Editable { get; set; }

        public bool NewCourse { get; set; }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public string Length
        {
            get
            {
                return _length;
            }
            set
            {
                // The raw text passes through GetLength(string) first, so an unparsable value is
                // stored as "0".
                SetProperty(ref _length, GetLength(value));
            }
        }

        public int Order 
        { 
            get
            {
                return _order;
            }
            set
            {
                SetProperty(ref _order, value);
            }
        }

        public Course(Guid id)
        {
            Id = id;
            // Codes starts as an empty string rather than null in both constructors.
            Codes = string.Empty;
        }

        /// <summary>
        /// Copies the id, editable flag, name and order, but not Length, which stays null until
        /// set.
        /// </summary>
        public Course(Common.Model.Course course)
        {
            Id = course.Id;
            Editable = course.Editable;
            Name = course.Name;
            Codes = string.Empty;
            Order = course.OrderNumber;
        }

        public string Codes
        {
            get
            {
                return _codes;
            }
            set
            {
                SetProperty(ref _codes, value);
            }
        }

        /// <summary>
        /// Tries the text with commas turned to dots, then with dots turned to commas, and returns
        /// the first form that double.TryParse accepts under the current culture without group
        /// separators, so only the culture's decimal separator wins; for example "5,2" is returned
        /// as "5.2" where the dot is that separator and as "5,2" where the comma is.
        /// </summary>
        private string GetLength(string value)
        {
            var stringVersion = value.Replace(',', '.');

            if (double.TryParse(stringVersion, NumberStyles.Float, CultureInfo.CurrentCulture, out var _))
            {
                return stringVersion;
            }

            stringVersion = value.Replace('.', ',');
            if (double.TryParse(stringVersion, NumberStyles.Float, CultureInfo.CurrentCulture, out var _))
            {
                return stringVersion;
            }
            return "0";
        }

        /// <summary>
        /// Parses with the current culture and returns 0 when Length is null or unparsable.
        /// </summary>
        public double GetLength()
        {
            if (double.TryParse(Length, out var result))
            {
                return result;
            }
            return 0;
        }
    }
}

/*
 * Holds one club's Id, acronym, full name, area and country. The parameterless constructor lets an
 * empty instance be created and then filled through the property setters.
 */
using System;

namespace EResultsLite.PersonRegister.Model
{
    public class RegisterClub
    {
        public Guid Id { get; set; } 
        public string Acronym { get; set; }

        public string Fullname { get; set; }
        public string Area { get; set; }
        public string Country { get; set; }

        public RegisterClub()
        { }
        public RegisterClub(string acronym, string fullname, string area, string country)
        {
            Acronym = acronym;
            Fullname = fullname;
            Area = area;
            Country = country;
        }
    }
}

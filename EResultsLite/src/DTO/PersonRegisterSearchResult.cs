/*
 * Persons found in the person register (and registrations), with the count of all matches, which
 * can be more than the persons returned.
 */
using System.Collections.Generic;

namespace EResultsLite.DTO
{
    public class PersonRegisterSearchResult
    {
        public int TotalCount { get; set; }
        public IEnumerable<Person> FoundPersons { get; set; } = new List<Person>();
    }
}

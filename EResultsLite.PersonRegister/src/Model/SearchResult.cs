/*
 * Pairs a total count with a sequence of matching persons, as returned by the repository's search
 * and find methods.
 */
using static EResultsLite.Common.Model.Competitor;
using System.Collections.Generic;

namespace EResultsLite.PersonRegister.Model
{

    public class SearchResult
    {

        public int TotalCount { get; set; }

        public IEnumerable<RegisterPerson> FoundPersons { get; set; }
    }
}

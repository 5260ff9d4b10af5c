/*
 * Computes results for a list of persons and assigns positions to any items implementing
 * IPositionResolvable.
 */
using EResultsLite.Common.Model;
using EResultsLite.Comparers;
using EResultsLite.DTO;
using System.Collections.Generic;
namespace EResultsLite.Services.Interfaces;
public interface IResultsCalculator
{
    void CalculateResults(List<Person> persons);
    void CalculatePositions(IEnumerable<IPositionResolvable> items);
}

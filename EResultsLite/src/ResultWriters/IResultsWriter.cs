/*
 * Turns courses and competition data into a results string according to the write settings.
 */
using System.Collections.Generic;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.ResultWriters;

public interface IResultsWriter
{
    string WriteResults(IEnumerable<Course> courses, Competition competition, ResultWriteSettings settings);
}

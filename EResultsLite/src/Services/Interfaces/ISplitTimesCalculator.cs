/*
 * Produces split times for one competitor on a course as PunchInfo items, or for a whole course as
 * SplitResultLine items.
 */
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using System;
using System.Collections.Generic;
namespace EResultsLite.Services.Interfaces;
public interface ISplitTimesCalculator
{
    IEnumerable<PunchInfo> CalculateSplitTimesForCompetitor(Guid competitorId, Common.Model.Course course);
    IEnumerable<SplitResultLine> CalculateSplitTimesForCourse(Common.Model.Course course);
}

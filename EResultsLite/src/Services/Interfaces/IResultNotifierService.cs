/*
 * Announces a new result from a CourseResult or from a status and loan-card flag.
 */
using EResultsLite.Common.Model;
namespace EResultsLite.Services.Interfaces;
public interface IResultNotifierService
{
    void NotifyNewResult(CourseResult result);
    void NotifyNewResult(Result.ResultStatus status, bool loanCard);
}

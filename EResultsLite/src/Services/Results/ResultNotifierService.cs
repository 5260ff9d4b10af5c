/*
 * Turns a new result into alerts: a disqualification shows an error and plays a falling tone
 * sequence, a missing result plays two default beeps, and a loan card adds an upper-case warning
 * whatever the status.
 */
using EResultsLite.Common;
using EResultsLite.Common.Model;
using EResultsLite.Properties;
using EResultsLite.Services.Interfaces;

namespace EResultsLite.Services.Results
{
    public class ResultNotifierService : IResultNotifierService
    {
        private readonly INotifierService _notifierService;

        public ResultNotifierService(INotifierService notifierService)
        {
            _notifierService = notifierService;
        }

        public void NotifyNewResult(Result.ResultStatus status, bool loanCard)
        {
            if (status == Result.ResultStatus.Disqualified)
            {
                _notifierService.Error(Resources.DisqualifiedPerformance);
                // Five 50 ms beeps at 260, 250, 240, 230 and 220 Hz, followed by a 500 ms beep at
                // 200 Hz.
                for(int i = 0; i < 5; i++)
                {
                    System.Console.Beep(260 - i * 10, 50);
                }
                System.Console.Beep(200, 500);
            }
            else if (status == Result.ResultStatus.NoResult)
            {
                System.Console.Beep();
                System.Console.Beep();
            }
            if (loanCard)
            {
                _notifierService.Warning(Resources.LoanCard.ToUpper());
            }
        }

        public void NotifyNewResult(CourseResult result)
        {
            NotifyNewResult(result.Result.Status, result.Competitor.LoanCard);
        }
    }
}

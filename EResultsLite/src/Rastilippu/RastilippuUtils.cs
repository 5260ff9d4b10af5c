/*
 * Keeps the online event service's access key in the Windows credential store and turns local
 * results, courses and payment data into the forms that service uses. GetAuthorizationKey and
 * SaveAuthorizationKey share one credential target, so a key saved by one is read back by the
 * other. ToRastilippuResult builds one competitor's upload record and calls
 * ToRastilippuControlTimes for the splits. ToRastilippuControlTimes either trims and rebases the
 * real punches or builds a zero-filled control list from the course. CheckResponseStatus maps an
 * HTTP reply to the service error codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net;
using EResultsLite.Common.Logger;
using CredentialManagement;
using EResultsLite.Common.Model;
using static EResultsLite.Common.Model.Result;
using EResultsLite.Events;
using EResults.UtilityClasses;
using EResultsLite.Mobile;
using EResultsLite.Services.Calculation;

namespace EResultsLite.Rastilippu
{
    /// <summary>
    /// SP utility class
    /// </summary>
    public static class RastilippuUtils
    {
        /// <summary>
        /// Target name under which the key is both stored and looked up; changing it makes any key
        /// already saved unreachable.
        /// </summary>
        private const string SecureVaultActivationKey = "EResultsLite_SuunnistajanPalveluActivationKey";

        /// <summary>
        /// Get key from secure vault
        /// </summary>
        /// <returns></returns>
        public static string GetAuthorizationKey()
        {
            using (var vaultItem = new Credential())
            {
                vaultItem.Target = SecureVaultActivationKey;

                // When no credential with this target is stored, Load returns false and the method
                // falls through to an empty string, which callers treat as no key.
                if (vaultItem.Load())
                    return vaultItem.Password;
            }

            return string.Empty;
        }

        /// <summary>
        /// Save key to secure vault
        /// </summary>
        public static bool SaveAuthorizationKey(string activationKey)
        {
            // Returns whatever Save reports, so false means the key was not written to the store.
            using (var vaultItem = new Credential())
            {
                vaultItem.Password = activationKey;
                vaultItem.Target = SecureVaultActivationKey;
                // A generic credential persisted for the local computer is kept across logon
                // sessions on this machine but is not roamed to other machines.
                vaultItem.Type = CredentialType.Generic;
                vaultItem.PersistanceType = PersistanceType.LocalComputer;

                // store the password and target to the vault
                return vaultItem.Save();
            }
        }

        /// <summary>
        /// Success is tested first, so any 2xx code gives None. Of the failures only 404 and 401
        /// get their own codes, and every other status, such as 500, falls to UnSpecified.
        /// </summary>
        public static SPErrors CheckResponseStatus(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
                return SPErrors.None;
            if (response.StatusCode == HttpStatusCode.NotFound)
                return SPErrors.NoEventFoundWithGivenKey;
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                return SPErrors.InvalidToken;
            return SPErrors.UnSpecified;
        }

        /// <summary>
        /// Maps a local status to the integer code the service expects. Any status not listed in
        /// the switch gives -1.
        /// </summary>
        public static int ConvertToRastilippuStatus(ResultStatus liteStatus)
        {
            switch (liteStatus)
            {
                case ResultStatus.Valid: return 0;
                case ResultStatus.Mispunch: return 1;
                case ResultStatus.DidNotStart: return 2;
                case ResultStatus.DidNotFinish: return 3;
                case ResultStatus.MissingPunch: return 5;

                default: return -1;
            }
        }

        /// <summary>
        /// Builds the upload record for one competitor. The competition's date string is parsed so
        /// the start time can be sent as that date in yyyy-MM-dd form, a space and the start time;
        /// with no start time the field is empty. Competitors flagged NoNameInResults get the
        /// resource placeholder name, and NoTime sends an empty split list.
        /// </summary>
        public static SPResult ToRastilippuResult(this CourseResult result, Competition competition, Course course)
        {
            Utilities.DateTimeTryParse(competition.Date, out var competitionDate);

            var courseResult = new SPResult
            {
                EventUuid = competition.Id,
                Name = result.Competitor.NoNameInResults ? Properties.Resources.NoNameResult : result.Competitor.Name,
                Club = result.Competitor.Club,
                CourseId = course.Id.ToString(),
                EmitNumber = result.Competitor.Card.ToString(),
                SportId = result.Competitor.SportId,
                ResultId = result.Competitor.Id.ToString(),
                ReadTime = result.Result.CardReadTime.ToString("yyyy-MM-dd HH:mm:ss"),
                StartTime = result.Competitor.StartTime != null ? $"{competitionDate.ToString("yyyy-MM-dd")} {result.Competitor.StartTime}" : "",
                Status = ConvertToRastilippuStatus(result.Result.Status),
                ControlTimes = result.Competitor.NoTime ? new List<SPControlTime>() : result.ToRastilippuControlTimes(course)
            };

            return courseResult;
        }

        /// <summary>
        /// Three outcomes. No punches with status Ok and a positive time gives the zero-filled
        /// course list with the total time on its last entry. No punches otherwise gives an empty
        /// list. Punches with DidNotFinish give the zero-filled list with no times, and all other
        /// punched results send their real punches.
        /// </summary>
        public static List<SPControlTime> ToRastilippuControlTimes(this CourseResult result, Course course)
        {
            var controlTimes = new List<SPControlTime>();

            if (!result.Result.Punches.Any() && result.Result.Status == ResultStatus.Valid && result.Result.Time > 0) // MeOS: Fake dirt
            {
                controlTimes = GetZeroCourseControlTimes(course);

                // With a course that has no controls the list holds only the code 0 entry, so the
                // total time lands on it.
                controlTimes.Last().Time = result.Result.Time;
            }
            else
            {
                if (!result.Result.Punches.Any())
                    return controlTimes;

                if (result.Result.Punches.Any() && result.Result.Status == ResultStatus.DidNotFinish) // MeOS: Fake dirt
                {
                    controlTimes = GetZeroCourseControlTimes(course);
                }
                else
                {
                    // Offset from the zero time to this competitor's start, subtracted from every
                    // punch so times become relative to the start; for example a punch at 3900
                    // with an offset of 600 is sent as 3300.
                    int zeroToStartTime = SplitTimesCalculator.CalculateFromZeroToStartTime(result,
                        course);

                    // Reversing, skipping one and reversing back drops the final punch while
                    // keeping the order of the rest; with a single punch the list comes out empty.
                    controlTimes = result.Result.Punches
                        .Reverse()
                        .Skip(1)
                        .Reverse()
                        .Select(p => new SPControlTime
                        {
                            Code = p.PunchCode,
                            Time = p.Time - zeroToStartTime
                        })
                        .ToList();
                }
            }

            return controlTimes;
        }


        /// <summary>
        /// Starts with a code 0 entry, then one entry per course control in course order, all with
        /// time 0.
        /// </summary>
        private static List<SPControlTime> GetZeroCourseControlTimes(Course course)
        {
            var controlTimes = new List<SPControlTime>
            {
                new SPControlTime
                {
                    Code = "0",
                    Time = 0
                }
            };

            controlTimes.AddRange(course.Controls.Select(c => new SPControlTime
            {
                Code = c.ControlCode,
                Time = 0
            }).ToList());

            return controlTimes;
        }

        /// <summary>
        /// Length is multiplied by 1000 and floored before conversion, so 4.2567 becomes 4256.
        /// Controls are sent as their codes only, in course order.
        /// </summary>
        public static SPCourse ToRastilippuCourse(this Course course)
        {
            return new SPCourse
            {
                Id = course.Id.ToString(),
                Controls = course.Controls.Select(control => control.ControlCode).ToList(),
                Length = Convert.ToInt32(Math.Floor(course.Length * 1000)),
                Name = course.Name,
                Order = course.OrderNumber
            };
        }

        /// <summary>
        /// Builds the display text for a payment. Ordinal comparison makes the literal codes
        /// case-sensitive. The payment type is checked first, so that type shows a dash whatever
        /// its status, and the two listed status codes show 0 €. Anything else shows the amount
        /// with two decimals, e.g. 12.5 gives 12.50 €, using the current culture's decimal
        /// separator.
        /// </summary>
        public static string FormatPaidAmount(double paymentAmount, string paymentStatus, string paymentType)
        {
            if (string.Equals(paymentType, "ILMAINEN", StringComparison.Ordinal))
                return "-";
            if (string.Equals(paymentStatus, "EI_MAKSETTU", StringComparison.Ordinal)
                || string.Equals(paymentStatus, "PERUTTU", StringComparison.Ordinal))
                return "0 €";
            return $"{paymentAmount:0.00} €";
        }
    }
}

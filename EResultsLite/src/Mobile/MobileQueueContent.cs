/*
 * Carries one registration message taken from the mobile queue: fields that identify a
 * competition, used to decide whether the message belongs to the open event, plus the
 * participant's registration details. GetCompetitorType and ToPersonRegister turn those details
 * into model values. ToString gives a one-line summary of the competition.
 */
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using System;

namespace EResultsLite.Mobile
{
    public class MobileQueueContent
    {
        /// <summary>
        /// Static version numbers, kept apart from the per-message MessageVersionMajor and
        /// MessageVersionMinor; nothing in this class compares the two pairs.
        /// </summary>
        public static int CurrentVersionMajor = 1;
        public static int CurrentVersionMinor = 1;

        public int MessageVersionMajor { get; set; }
        public int MessageVersionMinor { get; set; }

        public Guid CompetitionId { get; set; }

        public string CompetitionName { get; set; }

        public string CompetitionDate { get; set; }

        public string CompetitionLocation { get; set; }

        public string Name { get; set; }
        public string Club { get; set; }
        public string Course { get; set; }
        public string CardNo { get; set; }
        public bool RentalCard { get; set; }
        public DateTime SetAsStarted { get; set; }
        public string CompetitorType { get; set; }
        public string SportId { get; set; }
        public bool IsRastilippuPerson { get; set; }
        public string RegistrationTime { get; set; }
        public int PriceInCents { get; set; }
        public string PaymentState { get; set; }
        public bool AddToRegister { get; set; }
        public bool NoTime { get; set; }
        public bool NoNameToResults { get; set; }
        public string PhoneNumber { get; set; }
        public string AdditionalDetails { get; set; }

        public Competitor.Type GetCompetitorType()
        {
            // Enum.TryParse is case-sensitive here, so a null, blank or differently cased name
            // falls back to Unknown.
            if (Enum.TryParse<Competitor.Type>(CompetitorType, out var result))
            {
                return result;
            }
            return Competitor.Type.Unknown;
        }

        public Person ToPersonRegister()
        {
            // A blank card number becomes 0, and a non-numeric one makes Convert.ToInt32 throw
            // FormatException; each call creates a new Id.
            return new Person
            {
                Id = Guid.NewGuid(),
                Card = string.IsNullOrWhiteSpace(CardNo) ? 0 : Convert.ToInt32(CardNo),
                Club = Club,
                Name = Name,
                Type = GetCompetitorType()
            };
        }

        public bool IsMessageForCurrentCompetition(Competition currentCompetition)
        {
            // An exact id match wins; otherwise matching falls back to name, date and location,
            // but only when the current competition has a non-blank name.
            if (CompetitionId == currentCompetition.CompetitionId)
            {
                return true;
            }
            else if (string.IsNullOrWhiteSpace(currentCompetition.Name) == false)
            {
                // Each field is compared lower-cased and trimmed, and null on both sides counts as
                // equal, so " Cup " matches "cup" and a message with no location matches a
                // competition with none.
                if (CompetitionName?.ToLower().Trim() == currentCompetition.Name?.ToLower().Trim())
                {
                    if (CompetitionDate?.ToLower().Trim() == currentCompetition.Date?.ToLower().Trim())
                    {
                        if (CompetitionLocation?.ToLower().Trim() == currentCompetition?.Location?.ToLower().Trim())
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            return false;
        }

        public override string ToString()
        {
            return string.Format("{0} - {1} - {2} - {3}", CompetitionId, CompetitionName ?? "", CompetitionDate ?? "", CompetitionLocation ?? "");
        }
    }
}

/*
 * A competitor of the competition as stored in the workplace file. Instances are not changed once
 * made: an edit builds a new Competitor with every field given, and Updated is stamped with the
 * local time at which that instance was made. SportId, the registration service's id of the
 * person, is the one optional constructor argument. The Type numbering matches the person register's
 * stored person type.
 */
using System;
using System.Runtime.Serialization;

namespace EResultsLite.Common.Model
{
    [DataContract]
    public class Competitor
    {
        public enum Type
        {
            Unknown,
            Boy,
            Girl,
            Man,
            Woman
        }

        [DataMember] public Guid Id { get; private set; }
        [DataMember] public string Name { get; private set; }
        [DataMember] public string Club { get; private set; }
        [DataMember] public int Card { get; private set; }
        [DataMember] public bool NoTime { get; private set; }
        [DataMember] public bool LoanCard { get; private set; }
        [DataMember] public bool NoNameInResults { get; private set; }
        [DataMember] public string PhoneNumber { get; private set; }
        [DataMember] public string Identifier { get; private set; }
        [DataMember] public string PaidAmount { get; private set; }
        [DataMember] public string RegistrationTime { get; private set; }
        [DataMember] public TimeSpan? StartTime { get; private set; }
        [DataMember] public TimeSpan? AddTime { get; private set; }
        [DataMember] public Type CompetitorType { get; private set; }
        [DataMember] public DateTime? SetAsStarted { get; private set; }
        [DataMember] public DateTime Created { get; private set; }
        [DataMember] public DateTime Updated { get; private set; }
        [DataMember] public string SportId { get; private set; }

        public Competitor(Guid id, string name, string club, int card, bool noTime, bool loanCard, bool noNameInResults,
            string phoneNumber, string identifier, string paidAmount, string registrationTime, TimeSpan? startTime,
            TimeSpan? addTime, Type competitorType, DateTime? setAsStarted, DateTime created, string sportId = null)
        {
            Id = id;
            Name = name;
            Club = club;
            Card = card;
            NoTime = noTime;
            LoanCard = loanCard;
            NoNameInResults = noNameInResults;
            PhoneNumber = phoneNumber;
            Identifier = identifier;
            PaidAmount = paidAmount;
            RegistrationTime = registrationTime;
            StartTime = startTime;
            AddTime = addTime;
            CompetitorType = competitorType;
            SetAsStarted = setAsStarted;
            Created = created;
            Updated = DateTime.Now;
            SportId = sportId;
        }

        /// <summary>
        /// True when name, club and card number (as text) are all the same as the given ones.
        /// </summary>
        public bool IsEqual(string name, string club, string card)
        {
            return Name == name && Club == club && Card.ToString() == card;
        }
    }
}

/*
 * The competition's own data: its name, date and location, the id of the attached online event
 * (empty when none) and the competition's own Guid, given when the file is created or opened. A
 * clone is a separate copy of these values.
 */
using System;
using System.Runtime.Serialization;

namespace EResultsLite.Common.Model
{
    [DataContract]
    public class Competition
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public Guid? CompetitionId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Date { get; set; }
        [DataMember] public string Location { get; set; }

        public Competition Clone()
        {
            return (Competition)MemberwiseClone();
        }
    }
}

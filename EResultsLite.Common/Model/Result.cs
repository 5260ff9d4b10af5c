/*
 * The read result of a competitor: status, card read time, time in seconds, the punches, the raw
 * card content and the kind of reader it came from. Disqualified is another name of
 * MissingPunch.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;

namespace EResultsLite.Common.Model
{
    [DataContract]
    public class Result
    {
        public enum ResultStatus
        {
            Valid,
            MissingPunch,
            DidNotFinish,
            DidNotStart,
            NoTime = 5,
            NotCompeting,
            NoResult,
            Mispunch,
            Disqualified = MissingPunch
        }

        public enum ResultType
        {
            None,
            Manual,
            Pcard,
            Pcard64,
            ManualSport,
            ManualEmit
        }

        [DataMember] public ResultStatus Status { get; private set; }
        [DataMember] public DateTime CardReadTime { get; private set; }
        [DataMember] public int Time { get; private set; }
        public ImmutableList<Punch> Punches { get; private set; }
        [DataMember(Name = "Punches")]
        private List<Punch> PunchList
        {
            get => Punches.ToList();
            set => Punches = value?.ToImmutableList() ?? ImmutableList<Punch>.Empty;
        }
        [DataMember] public string CardContent { get; private set; }
        [DataMember] public ResultType Type { get; private set; }

        public Result(ResultStatus status, DateTime cardReadTime, int time, IEnumerable<Punch> punches, string cardContent, ResultType type)
        {
            Status = status;
            CardReadTime = cardReadTime;
            Time = time;
            Punches = punches?.ToImmutableList() ?? ImmutableList<Punch>.Empty;
            CardContent = cardContent;
            Type = type;
        }

        /// <summary>
        /// Files written while a disqualified result had a value of its own (4) read it as the
        /// one value that a mispunched and a disqualified result now share.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if ((int)Status == 4)
                Status = ResultStatus.Disqualified;
        }
    }
}

/*
 * Simulates card reads: the user types a card number and a comma-separated list of code and time
 * pairs, and PunchCommand turns them into CardData published as a CardReadEvent. A pair whose code
 * is 99 gives its value to the control info instead of the punches. MockRastilippuResultCommand
 * publishes a NewCourseResultEvent with a new Competition, a fixed course and a CourseResult built
 * from nulls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EResults.CardDataManagement.DataParser;
using EResults.CardDataManagement.Model;
using EResultsLite.Common.Model;
using EResultsLite.Events;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Prism.Events;
using Course = EResultsLite.Common.Model.Course;
using Punch = EResults.CardDataManagement.Model.Punch;

namespace EResultsLite.Views.CardReaderSimulatorWindow
{
    public class CardReaderSimulatorWindowViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;

        public CardReaderSimulatorWindowViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            CardNo = 12345;
            // Default input of three pairs, read as code 50 at time 50, code 60 at time 60 and
            // code 250 at time 80.
            Punches = "50,50,60,60,250,80";

            PunchCommand = new DelegateCommand(OnPunched);
            MockRastilippuResultCommand = new DelegateCommand(OnMockRastilippuResultButtonPressed);
        }

        private int _cardNo;
        public int CardNo
        {
            get => _cardNo;
            set => SetProperty(ref _cardNo, value);
        }

        private string _punches;
        public string Punches
        {
            get => _punches;
            set => SetProperty(ref _punches, value);
        }

        public DelegateCommand PunchCommand { get; }
        public DelegateCommand MockRastilippuResultCommand { get; }

        /// <summary>
        /// Any exception raised while building the card data is swallowed, so nothing is published
        /// for it.
        /// </summary>
        private void OnPunched()
        {
            try
            {
                var data = ResolveCardData();
                if (data != null)
                    _eventAggregator.GetEvent<CardReadEvent>().Publish(data);
            }
            catch
            {
                // no op
            }
        }

        private void OnMockRastilippuResultButtonPressed()
        {
            _eventAggregator.GetEvent<NewCourseResultEvent>().Publish(new NewCourseResultEventData
            {
                Competition = new Competition(),
                Course = new Course(Guid.Empty, "Rata A", true),
                Result = new CourseResult(null, null)
            });
        }

        /// <summary>
        /// The card type is always SportIdent and the read time is the current local time;
        /// Punches and ControlInfo are turned into lists here.
        /// </summary>
        private CardData ResolveCardData()
        {
            return new CardData
            {
                CardType = CardReaderType.SportIdent,
                CardReadTime = DateTime.Now,
                CardNo = CardNo,
                Punches = ResolvePunches().ToList(),
                ControlInfo = ResolveControlInfo().ToList()
            };
        }

        /// <summary>
        /// Reads the list two items at a time as code then time; e.g. "31,120,99,7,32,200" gives
        /// punches 31 at 120 and 32 at 200, and the 99 pair is left to ResolveControlInfo. A time
        /// that is not an integer makes int.Parse throw.
        /// </summary>
        private IEnumerable<Punch> ResolvePunches()
        {
            var punches = Punches.Split(new[] { ',' });
            for(var i = 0; i < punches.Length; i += 2)
            {
                if (punches[i] == "99")
                    continue;

                yield return new Punch
                {
                    Code = punches[i],
                    Time = int.Parse(punches[i + 1])
                };
            }
        }

        /// <summary>
        /// Yields the value after each 99 code in input order; with no 99 code the result is empty.
        /// </summary>
        private IEnumerable<string> ResolveControlInfo()
        {
            var punches = Punches.Split(new[] { ',' });
            for (var i = 0; i < punches.Length; i += 2)
            {
                if (punches[i] == "99")
                    yield return punches[i + 1];
            }
        }
    }
}

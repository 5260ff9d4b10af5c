/*
 * Turns a competitor's card punches into split records and ranks all competitors at each control
 * of a course. Punches are matched to controls by a forward-only search, so each control takes the
 * first matching punch after the previous match, and punches out of sequence become extra entries
 * or leave a control missing. Times are measured from a zero-to-start offset. Whole-course ranking
 * hands overall places and per-control positions to the injected results calculator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EResultsLite.Common.Model;
using EResultsLite.Comparers;
using EResultsLite.DTO;
using EResultsLite.Services.Interfaces;
using EResults.UtilityClasses;
using Course = EResultsLite.Common.Model.Course;

namespace EResultsLite.Services.Calculation
{
	public class SplitTimesCalculator : ISplitTimesCalculator
	{
		/// <summary>
		/// Code of the card reader punch: the zero-to-start search stops at it, and AddExtraPunches
		/// lists it as a Reader entry.
		/// </summary>
		private const string CardReaderCode = "250";

		private readonly IResultsCalculator _resultsCalculator;

		public SplitTimesCalculator(IResultsCalculator resultsCalculator)
		{
			_resultsCalculator = resultsCalculator;
		}


		#region Calculate for one competitor

		/// <summary>
		/// Builds the display list: one Ok or Missing entry per control in Order, with the
		/// unmatched punches that lie between matches added before each Ok entry. The list is empty
		/// when the course has no result for the competitor.
		/// </summary>
		public IEnumerable<PunchInfo> CalculateSplitTimesForCompetitor(Guid competitorId, Course course)
		{
			var splits = new List<PunchInfo>();

			var result = course.Results.FirstOrDefault(c => c.Competitor.Id == competitorId);

			if (result != null)
			{
				var foundIndex = 0;
				var totalTime = 0;

				// ResultTime and the first split are measured from this offset; when it is 0 they
				// equal raw punch times.
				var zeroToStart = CalculateFromZeroToStartTime(result, course);
				var previousPunch = zeroToStart;

				foreach (var control in course.Controls.OrderBy(c => c.Order))
				{
					var index = GetIndexOfControl(foundIndex, control, result.Result.Punches);
					if (index >= 0)
					{
						// Emits the punches skipped since the last match; it can move
						// previousPunch to an extra punch, which shortens this split.
						totalTime = AddExtraPunches(foundIndex, index, result, totalTime, zeroToStart, splits, ref previousPunch);
						var punch = result.Result.Punches[index];


						splits.Add(new PunchInfo
						{
							ControlCode = control.ControlCode,
							ControlOrder = control.Order,
							PunchCode = punch.PunchCode,
							PunchTime = punch.Time - previousPunch,
							ResultTime = punch.Time - zeroToStart,
							Type = PunchInfo.SplitType.Ok
						});

						previousPunch = punch.Time;

						foundIndex = index + 1;
					}
					else
					{
						// previousPunch is left as is, so the next Ok split spans from the last
						// matched punch.
						splits.Add(new PunchInfo
						{
							ControlCode = control.ControlCode,
							ControlOrder = control.Order,
							Type = PunchInfo.SplitType.Missing
						});
					}
				}
			}

			// Punches after the last matched control get no entries, since AddExtraPunches only
			// runs before a match.
			return splits;
		}

		#endregion

		#region Calculate for whole course

		public IEnumerable<SplitResultLine> CalculateSplitTimesForCourse(Course course)
		{
			var persons = course.Results.Select(r => new Person(
				r.Competitor,
				string.Empty,
				r.Result.Status,
				r.Result.Time,
				0
			)).ToList();
			_resultsCalculator.CalculateResults(persons);

			// Keyed by Competitor, so ToDictionary throws ArgumentException when two results share
			// an equal Competitor.
			var competitorPunches = course.Results.ToDictionary(
				result => result.Competitor,
				result => ResolveCorrectPunchesForCompetitor(result.Competitor.Id, course)
			);

			var controlSplitResults = new Dictionary<Control, List<CalculationSplitResult>>();

			foreach (var control in course.Controls.OrderBy(c => c.Order))
			{
				var punches = new List<CalculationSplitResult>();
				foreach (var competitor in competitorPunches.Keys)
				{
					punches.AddRange(competitorPunches[competitor]
						.Where(p => p.ControlOrder == control.Order)
						.Select(p => new CalculationSplitResult
						{
							Control = p.ControlCode,
							Order = control.Order,
							SplitTime = p.PunchTime,
							TotalTime = p.ResultTime,
							PersonGuid = competitor.Id
						})
					);
				}

				// Fills TotalPosition and SplitPosition; entries whose time is 0 get no position.
				CalculateControlResults(punches);

				controlSplitResults.Add(control, punches);
			}

			return persons.Select(person => new SplitResultLine
			{
				Person = person,
				SplitResults = GetPersonSplitResults(person.Id, course, controlSplitResults)
			}).ToList();
		}


		/// <summary>
		/// Returns the time of the punch matched to the highest-order control minus the
		/// competitor's result time. Example: last control at 3700, reader at 3720, result time
		/// 3600 gives 3720 - 20 - 3600 = 100. Returns 0 when there is no start time, when there are
		/// fewer than three punches, or when that control is not matched before the reader punch.
		/// </summary>
		public static int CalculateFromZeroToStartTime(CourseResult result, Course course)
		{
			if (result.Competitor.StartTime.HasValue && result.Result.Punches.Count >= 3)
			{
				var indexOfPunch = 0;
				var maxOrder = course.Controls.Max(c => c.Order);


				foreach (Control control in course.Controls.OrderBy(c => c.Order))
				{
					int punchIndex;
					bool isLastControl = (control.Order == maxOrder);
					bool found = false;

					var punches = result.Result.Punches.ToList();
					// An unmatched control does not advance indexOfPunch, so the next control
					// searches from the same place.
					for (punchIndex = indexOfPunch; punchIndex < punches.Count; punchIndex++)
					{
						string punchCode = punches[punchIndex].PunchCode;
						if (punchCode == CardReaderCode)
							break;

						if (control.PunchCodes.Contains(punchCode))
						{
							indexOfPunch = punchIndex + 1;
							found = true;

							break;
						}
					}

					if (isLastControl && found)
					{
						var lastPunchBeforeReader = result.Result.Punches[indexOfPunch - 1].Time;
						// The reader time cancels out below, so without a reader punch the last
						// control punch stands in for it.
						var cardReader = result.Result.Punches.FirstOrDefault(p => p.PunchCode.ToString() == CardReaderCode)?.Time ?? lastPunchBeforeReader;

						var cardReaderPunch = cardReader - lastPunchBeforeReader;

						return cardReader - cardReaderPunch - result.Result.Time;
					}
				}
			}

			return 0;
		}

		#endregion


		#region Private methods

		private static int AddExtraPunches(int foundIndex, int index, CourseResult result, int totalTime, int zeroToStart, IList<PunchInfo> splits,
			ref int previousPunch)
		{
			for (int i = foundIndex; i < index; i++)
			{
				var extraPunch = result.Result.Punches[i];
				totalTime += extraPunch.Time;

				// Zero-code punches go to the front with zero times and, like reader punches,
				// leave previousPunch unchanged.
				if (Utilities.IsZeroCode(extraPunch.PunchCode))
				{
					splits.Insert(0, new PunchInfo
					{
						ControlCode = "0",
						PunchCode = extraPunch.PunchCode,
						PunchTime = 0,
						ResultTime = 0,
						Type = PunchInfo.SplitType.Zero
					});
				}
				else if (extraPunch.PunchCode == CardReaderCode)
				{
					splits.Add(new PunchInfo
					{
						ControlCode = CardReaderCode,
						PunchCode = extraPunch.PunchCode,
						PunchTime = extraPunch.Time - previousPunch,
						ResultTime = extraPunch.Time - zeroToStart,
						Type = PunchInfo.SplitType.Reader
					});
				}
				else
				{
					splits.Add(new PunchInfo
					{
						ControlCode = string.Empty,
						PunchCode = extraPunch.PunchCode,
						PunchTime = extraPunch.Time - previousPunch,
						ResultTime = extraPunch.Time - zeroToStart,
						Type = PunchInfo.SplitType.Extra
					});

					previousPunch = extraPunch.Time;
				}
			}

			return totalTime;
		}

		/// <summary>
		/// The flag switches both which time GetTime returns and which position SetPosition writes,
		/// so the total-time pass must run before it is set.
		/// </summary>
		private void CalculateControlResults(List<CalculationSplitResult> punches)
		{
			punches.Sort(new TimeComparer());
			_resultsCalculator.CalculatePositions(punches);

			punches.ForEach(p => { p.SplitTimeCalculation = true; });
			punches.Sort(new TimeComparer());
			_resultsCalculator.CalculatePositions(punches);
		}

		/// <summary>
		/// Works like CalculateSplitTimesForCompetitor but keeps only Ok entries, for ranking.
		/// </summary>
		private static IEnumerable<PunchInfo> ResolveCorrectPunchesForCompetitor(Guid competitorId, Course course)
		{
			var splits = new List<PunchInfo>();

			var result = course.Results.FirstOrDefault(c => c.Competitor.Id == competitorId);

			if (result != null)
			{
				var foundIndex = 0;
				var zeroToStart = CalculateFromZeroToStartTime(result, course);
				var previousPunch = zeroToStart;
				// After a missing control, later entries get ResultTime 0, which keeps them out of
				// the total-time ranking.
				bool missing = false;
				foreach (var control in course.Controls.OrderBy(c => c.Order))
				{
					var index = GetIndexOfControl(foundIndex, control, result.Result.Punches);
					if (index >= 0)
					{
						var punch = result.Result.Punches[index];

						splits.Add(new PunchInfo
						{
							ControlCode = control.ControlCode,
							ControlOrder = control.Order,
							PunchCode = punch.PunchCode,
							PunchTime = punch.Time - previousPunch,
							ResultTime = missing ? 0 : punch.Time - zeroToStart,
							Type = PunchInfo.SplitType.Ok
						});

						previousPunch = punch.Time;

						foundIndex = index + 1;
					}
					else
					{
						missing = true;
					}
				}
			}

			return splits;
		}

		/// <summary>
		/// The method is lazy, so the lookup runs whenever SplitResults is enumerated; a control
		/// with no entry for the person yields a zeroed result.
		/// </summary>
		private static IEnumerable<SplitResult> GetPersonSplitResults(Guid personId, Course course,
			IReadOnlyDictionary<Control, List<CalculationSplitResult>> controlSplitResults)
		{
			foreach (var control in course.Controls.OrderBy(c => c.Order))
			{
				var punch = controlSplitResults[control].FirstOrDefault(r => r.PersonGuid == personId);
				yield return punch ?? new SplitResult
				{
					Control = control.ControlCode,
					Order = control.Order,
					SplitPosition = 0,
					SplitTime = 0,
					TotalPosition = 0,
					TotalTime = 0
				};
			}
		}

		/// <summary>
		/// Returns the first index at or after startIndex whose punch code equals one of the
		/// control's codes, trimmed and ignoring case, or -1.
		/// </summary>
		private static int GetIndexOfControl(int startIndex, Control control, IReadOnlyList<Punch> punches)
		{
			for (var i = startIndex; i < punches.Count; i++)
				if (control.PunchCodes.Any(code => code.Trim().Equals(punches[i].PunchCode.Trim(), StringComparison.InvariantCultureIgnoreCase)))
					return i;

			return -1;
		}

		#endregion


		#region Classes

		/// <summary>
		/// Uses the mode flag so that one CalculatePositions routine ranks the same entries first
		/// by total time, then by split time.
		/// </summary>
		private class CalculationSplitResult : SplitResult, ITimeComparable, IPositionResolvable
		{
			public Guid PersonGuid { get; set; }
			public bool SplitTimeCalculation { get; set; }


			#region ITimeComparable Members

			public int GetTime()
			{
				if (!SplitTimeCalculation)
					return TotalTime;

				return SplitTime;
			}

			#endregion

			#region IPositionResolvable Members

			public void SetPosition(int position)
			{
				if (SplitTimeCalculation)
				{
					SplitPosition = position;
				}
				else
				{
					TotalPosition = position;
				}
			}

			#endregion
		}

		#endregion
	}
}

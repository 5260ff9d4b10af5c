/*
 * Assigns places after sorting: whole-course places with time gaps to the leader for persons, and
 * plain tie-aware positions for any list of timed items.
 */
using System.Collections.Generic;
using EResultsLite.Comparers;
using EResultsLite.DTO;
using EResultsLite.Services.Interfaces;
using EResults.UtilityClasses;

namespace EResultsLite.Services.Calculation
{
	public class ResultsCalculator : IResultsCalculator
	{
		/// <summary>
		/// Sorts the list in place with ResultTimeComparer, then gives OK persons standard
		/// competition ranks: results 100, 120, 120, 130 get places 1, 2, 2, 4. Diff and TimeDiff
		/// hold the gap to firstResult and are 0 or empty for first place.
		/// </summary>
		public void CalculateResults(List<Person> persons)
		{
			persons.Sort(new ResultTimeComparer());

			var position = 1;
			var similarPosition = 1;
			Person previousPerson = null;
			var firstResult = 0;

			foreach (Person person in persons)
			{
				if (person.ResultStatus == Common.Model.Result.ResultStatus.Valid)
				{
					if (previousPerson == null)
					{
						person.Position = position;
						person.Diff = TimeDiff(person, firstResult, position);
						person.TimeDiff = FormatTimeDiff(person, firstResult, position);
						firstResult = person.Result;
					}
					else if (previousPerson.Result != person.Result)
					{
						person.Position = position;
						person.Diff = TimeDiff(person, firstResult, position);
						person.TimeDiff = FormatTimeDiff(person, firstResult, position);
						similarPosition = position;
					}
					else
					{
						person.Position = similarPosition;
						person.Diff = TimeDiff(person, firstResult, position);
						person.TimeDiff = FormatTimeDiff(person, firstResult, similarPosition);
					}
				}
				else
				{
					// Non-OK persons still advance the position counter and become previousPerson.
					person.Position = 99999;
					person.TimeDiff = string.Empty;
					person.Diff = 0;
				}

				previousPerson = person;
				position++;
			}
		}

		/// <summary>
		/// Positions follow the given order; items whose time is 0 are skipped and not counted, so
		/// times 0, 50, 50, 60 get none, 1, 1, 3.
		/// </summary>
		public void CalculatePositions(IEnumerable<IPositionResolvable> items)
		{
			var position = 1;
			var similarPosition = 1;
			IPositionResolvable previousItem = null;

			foreach (var item in items)
			{
				if (item.GetTime() != 0)
				{
					if (previousItem == null)
					{
						item.SetPosition(position);
					}
					else if (previousItem.GetTime() != item.GetTime())
					{
						item.SetPosition(position);
						similarPosition = position;
					}
					else
					{
						item.SetPosition(similarPosition);
					}

					previousItem = item;
					position++;
				}
			}
		}

		private static string FormatTimeDiff(Person person, int firstResult, int position)
		{
			return position > 1 ? TimeHelper.TimeToDifferenceString(person.Result - firstResult) : string.Empty;
		}

		private static int TimeDiff(Person person, int firstResult, int position)
		{
			return position > 1 ? person.Result - firstResult : 0;
		}
	}
}

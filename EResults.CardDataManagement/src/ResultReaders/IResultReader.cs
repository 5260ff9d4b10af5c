/*
 * Reader contract: Read checks the punch order and computes the time together, while
 * CalculateResultTime only computes the time, with or without a course and an optional start-time
 * string.
 */
using EResults.CardDataManagement.Model;
using EResultsLite.Common.Model;

namespace EResults.CardDataManagement.ResultReaders
{
    public interface IResultReader
    {
        ResultData Read(CardData cardData, Course course);

        ResultData Read(CardData cardData, Course course, string startTime);

        int CalculateResultTime(CardData cardData);

        int CalculateResultTime(CardData cardData, Course course);

        int CalculateResultTime(CardData cardData, Course course, string startTime);

        int CalculateResultTime(CardData cardData, string startTime);
    }
}

/*
 * Picks the Course that matches the data read from a card.
 */
using EResults.CardDataManagement.Model;
using EResultsLite.DTO;
namespace EResultsLite.Services.Interfaces;
public interface ICourseMatchingService
{
    Course GetMatchingCourse(CardData data);
}

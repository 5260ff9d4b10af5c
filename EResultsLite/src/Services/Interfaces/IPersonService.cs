/*
 * Competitor handling for the current competition: validation, adding to and moving between
 * courses, lookup by card number, course start times and upsert of SPRegistration entries.
 */
using EResultsLite.DTO;
using EResultsLite.Rastilippu;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace EResultsLite.Services.Interfaces;
public interface IPersonService
{
    /// <summary>
    /// Returns a string rather than a flag for the person checked.
    /// </summary>
    string Validate(Person currentPerson, bool verifyResultTime);
    Task<bool> AddPersonToCourseAsync(Person addPerson, Course course);
    IList<Person> GetPersons();
    Task<bool> DeletePersonAsync(Person person);
    void UpdatePerson(Person person);
    IEnumerable<Person> Find(int cardNumber);
    /// <summary>
    /// Find and FindRegistered both search by card number; FindRegistered also has a text overload.
    /// </summary>
    IEnumerable<Person> FindRegistered(int cardNumber);
    IEnumerable<Person> FindRegistered(string like);
    void MovePersonToCourse(Person person, Course course);
    /// <summary>
    /// Sets one start time string for every person of the course with the given Guid.
    /// </summary>
    Task SetStartTimeToAllPersonsOfCourseAsync(System.Guid id, string startTime);
    int GetPersonsCount();
    Task UpsertSPRegistrations(List<SPRegistration> registrations);
    Task DeleteRegistrees();
}

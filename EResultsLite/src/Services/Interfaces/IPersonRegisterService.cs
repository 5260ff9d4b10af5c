/*
 * Asynchronous access to the person register: searching by text, card number, name with club and
 * type, or identifier, checking existence, and adding, updating, deleting or clearing entries.
 */
using EResultsLite.DTO;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EResultsLite.Common.Model;
using EResultsLite.Events;
using System;
namespace EResultsLite.Services.Interfaces;
public interface IPersonRegisterService
{
    /// <summary>
    /// Only this search takes a cancellation token.
    /// </summary>
    Task<PersonRegisterSearchResult> SearchPeopleAsync(string like, CancellationToken token);
    /// <summary>
    /// The card number lookup returns a search result, while the other FindAsync overloads return
    /// Person lists.
    /// </summary>
    Task<PersonRegisterSearchResult> FindAsync(int cardNo);
    Task<List<Person>> FindAsync(int card, string name, string club, Competitor.Type type);
    Task<List<Person>> FindAsync(string identifier);
    Task<PersonRegisterSearchResult> FindLoanCardsAsync();
    Task<bool> Exists(int card, string name, string club, Competitor.Type type);
    Task<bool> Exists(string name, string club, Competitor.Type type);
    /// <summary>
    /// Takes a card number separately from the person being added.
    /// </summary>
    Task AddPersonAsync(Person person, int setCardNo);
    Task UpdatePersonAsync(Person person);
    /// <summary>
    /// Updates an entry by its register Guid with each field passed separately rather than as a
    /// Person.
    /// </summary>
    Task UpdatePersonAsync(Guid registerPersonId, string name, string club, int card, bool loanCard, Competitor.Type type, string identifier);
    Task DeletePersonAsync(Person selectedPerson);
    Task ClearRegisterAsync();
    /// <summary>
    /// Updates the register from a ModelUpdatedEvent.
    /// </summary>
    Task UpdatePersonRegisterAsync(ModelUpdatedEvent model);
}

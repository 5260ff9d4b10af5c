/*
 * Describes the asynchronous storage contract for register persons. It covers listing, free-text
 * search and lookups that return a SearchResult, as well as existence checks, add, update and
 * delete by Id, and clearing. The bulk import of clubs and persons is the only synchronous member.
 */
using static EResultsLite.Common.Model.Competitor;
using EResultsLite.PersonRegister.Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EResultsLite.PersonRegister.Repository
{
    public interface IPersonRegisterRepository
    {
        Task<IList<RegisterPerson>> FindAllAsync();

        Task<SearchResult> SeachAsync(string like, CancellationToken token);

        Task<SearchResult> FindAsync(int cardNo);
        
        Task<SearchResult> FindAsync(string identifier);

        /// <summary>
        /// The type here is the competitor model's Type, while Exists takes
        /// RegisterPerson.PersonType. Callers must convert between the two.
        /// </summary>
        Task<SearchResult> FindAsync(int card, string name, string club, EResultsLite.Common.Model.Competitor.Type type);

        Task<SearchResult> FindLoanCardsAsync();

        Task<bool> Exists(int card, string name, string club, RegisterPerson.PersonType type);

        /// <summary>
        /// This overload checks existence without a card number, so it matches on name, club and
        /// type only.
        /// </summary>
        Task<bool> Exists(string name, string club, RegisterPerson.PersonType type);

        Task AddNewAsync(RegisterPerson person);

        Task UpdateAsync(RegisterPerson person);

        Task DeleteAsync(Guid id);

        Task ClearRegisterAsync();

        /// <summary>
        /// Takes the lists from ImportResults. updateClubs says whether the club list is applied as
        /// well, and cancellationToken can end the import early.
        /// </summary>
        void ImportClubsAndPersons(IList<RegisterClub> clubs, IList<RegisterPerson> persons, CancellationToken cancellationToken, bool updateClubs);

    }
}

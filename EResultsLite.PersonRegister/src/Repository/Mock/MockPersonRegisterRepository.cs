/*
 * Stands in for the person register, answering lookups with fixed sample persons after artificial
 * delays so that callers can exercise loading and cancellation. The write operations and most of
 * the newer lookups throw NotImplementedException. No state is kept between calls: each result is
 * built fresh, so generated Ids differ on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EResultsLite.Common.Model;
using EResultsLite.PersonRegister.Model;

namespace EResultsLite.PersonRegister.Repository.Mock
{
    public class MockPersonRegisterRepository : IPersonRegisterRepository
    {
        public Task AddNewAsync(RegisterPerson person)
        {
            throw new NotImplementedException();
        }

        public Task UpdateAsync(RegisterPerson person)
        {
            throw new NotImplementedException();
        }

        public Task DeleteAsync(Guid id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports every person as existing after a one-second delay, whatever the arguments.
        /// </summary>
        public async Task<bool> Exists(string name, string club, RegisterPerson.PersonType type)
        {
            await Task.Delay(1000);
            return true;
        }

        public async Task<bool> Exists(int card, string name, string club, RegisterPerson.PersonType type)
        {
            await Task.Delay(1000);
            return true;
        }

        public async Task<SearchResult> FindAsync(int cardNo)
        {
            await Task.Delay(500);

            var found = new List<RegisterPerson>();
            // Only card 12345 returns a person; any other number gives an empty list.
            if (cardNo == 12345)
            {
                found.Add(new RegisterPerson(Guid.NewGuid(), "Testaaja Teppo", "Esimerkin Suunnistajat", 12345, false, RegisterPerson.PersonType.Man, string.Empty));
            }

            return new SearchResult()
            {
                FoundPersons = found,
                TotalCount = found.Count
            };
        }

        public async Task<SearchResult> FindLoanCardsAsync()
        {
            await Task.Delay(500);

            // The single sample person has LoanCard set to true, so a loan-card view has one row
            // to show.
            var found = new List<RegisterPerson>() { new RegisterPerson(Guid.NewGuid(), "Testaaja Teppo", "Esimerkin Suunnistajat", 12345, true, RegisterPerson.PersonType.Man, string.Empty) };
            return new SearchResult()
            {
                FoundPersons = found,
                TotalCount = 1
            };
        }

        public async Task<SearchResult> SeachAsync(string like, CancellationToken token)
        {
            var retval = new List<RegisterPerson>();

            // The token is passed only to Task.Run. If it is already cancelled, the awaited task
            // is cancelled and this method throws. If it is cancelled during the two-second delay,
            // the filter still runs and fills the result.
            await Task.Run(async () =>
            {
                // A null, empty or whitespace term skips the delay and returns an empty result
                // with count 0.
                if (!string.IsNullOrWhiteSpace(like))
                {
                    await Task.Delay(2000);
                    // The match is a case-insensitive substring test, so "kalle" matches "Kalle
                    // Kokeilija".
                    retval.AddRange(All().Where(person => person.Name.ToLower().Contains(like.ToLower())));

                    if (token.IsCancellationRequested)
                    {
                        Console.WriteLine("PREVIOUS CALL WAS CANCELLED!");
                    }
                }
            }, token);


            return new SearchResult()
            {
                FoundPersons = retval,
                TotalCount = retval.Count()
            };
        }

        public Task<bool> UpdateAsync(Guid id, RegisterPerson person)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Yields one fixed sample person, with a fresh Guid on each enumeration.
        /// </summary>
        private IEnumerable<RegisterPerson> All()
        {
            yield return new RegisterPerson(Guid.NewGuid(), "Kalle Kokeilija", "EsSu", 98765, false, RegisterPerson.PersonType.Man, string.Empty);
        }

        public async Task ClearRegisterAsync()
        {
            await Task.Delay(1000);
        }

        public void ImportClubsAndPersons(IList<RegisterClub> clubs, IList<RegisterPerson> persons, CancellationToken cancellationToken, bool updateClubs)
        {
            throw new NotImplementedException();
        }

        public Task<SearchResult> FindAsync(int card, string name, string club, Common.Model.Competitor.Type type)
        {
            throw new NotImplementedException();
        }

        public Task<SearchResult> FindAsync(string identifier)
        {
            throw new NotImplementedException();
        }
        public Task<IEnumerable<RegisterPerson>> FindAllAsync()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Callers that go through IPersonRegisterRepository reach this explicit implementation,
        /// not the public FindAllAsync above; both of them throw.
        /// </summary>
        Task<IList<RegisterPerson>> IPersonRegisterRepository.FindAllAsync()
        {
            throw new NotImplementedException();
        }
    }
}

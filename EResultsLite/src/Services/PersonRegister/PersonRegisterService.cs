/*
 * Converts between the competition model's Person and the register's RegisterPerson and passes
 * adds, updates, deletes, existence checks and searches to IPersonRegisterRepository. Results come
 * back as RegisterPerson and are turned into Person through GetPerson, and the two MapType
 * overloads translate competitor types in each direction. UpdatePersonRegisterAsync handles a
 * single-property change event. It looks up the register entry using the changed property's
 * original value plus the other current values, and it writes back only when exactly one entry
 * matches. Exceptions in that handler are logged and not passed on to the caller.
 */
using static EResultsLite.Common.Model.Competitor;
using EResultsLite.DTO;
using EResultsLite.PersonRegister.Model;
using SearchResult = EResultsLite.PersonRegister.Model.SearchResult;
using EResultsLite.PersonRegister.Repository;
using EResultsLite.Services.Interfaces;
using EResultsLite.Common.Logger;
using EResultsLite.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EResultsLite.Services.PersonRegister
{
    public class PersonRegisterService : IPersonRegisterService
    {
        private readonly IPersonRegisterRepository _repository;
        private readonly ILogger _logger;
        public PersonRegisterService(IPersonRegisterRepository repository, ILogger logger)
        {
            _repository = repository;
            _logger = logger;
        }

        /// <summary>
        /// Builds the register entry from addPerson but sets its card to setCardNo, so the stored
        /// card can differ from addPerson.Card, which is left unchanged. After the repository add,
        /// the entry's Id is copied back onto addPerson so that later updates and deletes through
        /// that Person refer to the same register entry.
        /// </summary>
        public async Task AddPersonAsync(Person addPerson, int setCardNo)
        {
            var newPerson = GetPerson(addPerson);
            newPerson.Card = setCardNo;
            await _repository.AddNewAsync(newPerson);
            addPerson.Id = newPerson.Id;
        }

        /// <summary>
        /// Sends every converted field (Id, name, club, card, loan flag, mapped type, identifier),
        /// so the stored entry is fully overwritten from the Person.
        /// </summary>
        public async Task UpdatePersonAsync(Person person)
        {
            await _repository.UpdateAsync(GetPerson(person));
        }
        /// <summary>
        /// Same write as the Person overload, but built from loose values, so callers can update an
        /// entry without having a Person object.
        /// </summary>
        public async Task UpdatePersonAsync(Guid registerPersonId, string name, string club, int card, bool loanCard, Common.Model.Competitor.Type type, string identifier)
        {
            var registerPerson = new RegisterPerson(registerPersonId, name, club, card, loanCard, MapType(type), identifier);
            await _repository.UpdateAsync(registerPerson);
        }

        public async Task DeletePersonAsync(Person person)
        {
            // Only the Id is used; the other Person fields play no part in the delete.
            await _repository.DeleteAsync(person.Id);
        }

        /// <summary>
        /// Checks database for person existence based on name club and type
        /// </summary>
        /// <param name="name"></param>
        /// <param name="club"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public async Task<bool> Exists(string name, string club, Common.Model.Competitor.Type type)
        {
            // The type is mapped to the register's PersonType first; a type outside the five
            // mapped ones throws InvalidOperationException here.
            return await _repository.Exists(name, club, MapType(type));
        }

        /// <summary>
        /// Checks database for person existence based on name, club, card no and type
        /// </summary>
        /// <param name="card"></param>
        /// <param name="name"></param>
        /// <param name="club"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public async Task<bool> Exists(int card, string name, string club, Common.Model.Competitor.Type type)
        {
            return await _repository.Exists(card, name, club, MapType(type));
        }

        /// <summary>
        /// Find persons from person register db table based on single card card no
        /// </summary>
        /// <param name="cardNo"></param>
        /// <returns></returns>
        public async Task<PersonRegisterSearchResult> FindAsync(int cardNo)
        {
            // Select is deferred, so the RegisterPerson-to-Person conversion runs each time
            // FoundPersons is enumerated, not here. TotalCount is copied unchanged from the
            // repository result.
            var registerResult = await _repository.FindAsync(cardNo);
            return new PersonRegisterSearchResult
            {
                FoundPersons = registerResult.FoundPersons.Select(GetPerson),
                TotalCount = registerResult.TotalCount
            };
        }

        /// <summary>
        /// Find persons from person register db table taking loan cards
        /// </summary>
        public async Task<PersonRegisterSearchResult> FindLoanCardsAsync()
        {
            var registerResult = await _repository.FindLoanCardsAsync();
            return new PersonRegisterSearchResult
            {
                FoundPersons = registerResult.FoundPersons.Select(GetPerson),
                TotalCount = registerResult.TotalCount
            };
        }

        /// <summary>
        /// Search persons from person register db table based on given search term
        /// </summary>
        /// <returns></returns>
        public async Task<PersonRegisterSearchResult> SearchPeopleAsync(
            string searchTerm,
            CancellationToken token)
        {
            // The cancellation token is passed straight to the repository search.
            var registerResult = await _repository.SeachAsync(searchTerm, token);
            return new PersonRegisterSearchResult
            {
                FoundPersons = registerResult.FoundPersons.Select(GetPerson),
                TotalCount = registerResult.TotalCount
            };
        }

        /// <summary>
        /// Find persons from person register db table based on given parameters
        /// </summary>
        /// <param name="card"></param>
        /// <param name="name"></param>
        /// <param name="club"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public async Task<List<Person>> FindAsync(int card, string name, string club, Common.Model.Competitor.Type type)
        {
            // Unlike Exists, the competitor type goes to the repository unmapped. ToList
            // materializes the matches so callers can check Count, as UpdatePersonRegisterAsync
            // does.
            var register = await _repository.FindAsync(card, name, club, type);
            return register.FoundPersons.Select(GetPerson).ToList();
        }

        /// <summary>
        /// Find person from person register db table based on given person identifier string (gdpr token)
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public async Task<List<Person>> FindAsync(string identifier)
        {
            var register = await _repository.FindAsync(identifier);
            return register.FoundPersons.Select(GetPerson).ToList();
        }

        /// <summary>
        /// Update person register based on model updated event occurred in competition handler
        /// Used to edit person information in page edit compeitotion when person registration enabled
        /// </summary>
        public async Task UpdatePersonRegisterAsync(ModelUpdatedEvent model)
        {
            try {
                
                // Events for anything other than a Person are ignored.
                if (!(model.UpdatedObject is Person updatedPerson))
                    return;
                // Only the property names Card, Club, Name and Type cause a register write; any
                // other name falls through and does nothing.
                switch (model.PropertyName)
                {
                    case "Card":
                        {
                            // We want to update card
                            if (updatedPerson.LoanCard) return;
                            // A non-int OriginalValue throws InvalidCastException, which the catch
                            // below logs.
                            var originalCard = (int)model.OriginalValue;
                            // The search uses the old card with the current name, club and type,
                            // because those still match the stored entry. Example: card 1234
                            // changed to 5678 searches (1234, name, club, type); one hit gets Card
                            // 5678 and is saved, while zero or several hits leave the register
                            // untouched.
                            var matchResult =
                                await FindAsync(originalCard, updatedPerson.Name, updatedPerson.Club, updatedPerson.Type);
                            if (matchResult.Count == 1)
                            {
                                // Single match found -> update it
                                var personToUpdate = matchResult.Single();
                                personToUpdate.Card = updatedPerson.Card;
                                await UpdatePersonAsync(personToUpdate);
                            }
                        }
                        break;
                    case "Club":
                        {
                            // We want to update club
                            var originalClub = (string)model.OriginalValue;
                            // Same pattern as the card case: the old club plus the current card,
                            // name and type locate the entry, and only a single match is rewritten
                            // with the new club.
                            var matchResult =
                                await FindAsync(updatedPerson.Card, updatedPerson.Name, originalClub, updatedPerson.Type);
                            if (matchResult.Count == 1)
                            {
                                // Single match found -> update it
                                var personToUpdate = matchResult.Single();
                                personToUpdate.Club = updatedPerson.Club;
                                await UpdatePersonAsync(personToUpdate);
                            }
                        }
                        break;
                    case "Name":
                        {
                            // We want to update name
                            var originalName = (string)model.OriginalValue;
                            // The old name with the current card, club and type finds the entry; a
                            // unique match receives the new name.
                            var matchResult =
                                await FindAsync(updatedPerson.Card, originalName, updatedPerson.Club, updatedPerson.Type);
                            if (matchResult.Count == 1)
                            {
                                // Single match found -> update it
                                var personToUpdate = matchResult.Single();
                                personToUpdate.Name = updatedPerson.Name;
                                await UpdatePersonAsync(personToUpdate);
                            }
                        }
                        break;
                    case "Type":
                        {
                            // We want to update type
                            var originalType = (Common.Model.Competitor.Type)model.OriginalValue;
                            // The old type with the current card, name and club finds the entry; a
                            // unique match receives the new type.
                            var matchResult =
                                await FindAsync(updatedPerson.Card, updatedPerson.Name, updatedPerson.Club, originalType);
                            if (matchResult.Count == 1)
                            {
                                // Single match found -> update it
                                var personToUpdate = matchResult.Single();
                                personToUpdate.Type = updatedPerson.Type;
                                await UpdatePersonAsync(personToUpdate);
                            }
                        }
                        break;
                } }
            catch (Exception ex) {
                // Any failure, including a bad cast or a repository error, is logged with the
                // method and swallowed, so the event publisher never sees it.
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);}
        }

        /// <summary>
        /// Person to RegisterPerson. Person.Club maps to the register's club, PersonIdentifier to
        /// Identifier, and the type goes through MapType, which can throw.
        /// </summary>
        private RegisterPerson GetPerson(Person person)
        {
            return new RegisterPerson(person.Id, person.Name, person.Club, person.Card, person.LoanCard,
                MapType(person.Type), person.PersonIdentifier);
        }

        /// <summary>
        /// RegisterPerson to Person. The register Id is written to both Id and PersonRegisterGuid.
        /// The stored Type is cast to PersonType before mapping, so an undefined value reaches
        /// MapType's throw.
        /// </summary>
        private Person GetPerson(RegisterPerson person)
        {
            return new Person
            {
                Id = person.Id,
                Name = person.Name,
                Club = person.ClubName,
                Card = person.Card,
                LoanCard = person.LoanCard,
                Type = MapType((RegisterPerson.PersonType)person.Type),
                PersonRegisterGuid = person.Id,
                PersonIdentifier = person.Identifier
            };
        }

        /// <summary>
        /// Maps the five competitor types one to one; any other value skips the switch and throws
        /// InvalidOperationException.
        /// </summary>
        private RegisterPerson.PersonType MapType(Common.Model.Competitor.Type type)
        {
            switch (type)
            {
                case Common.Model.Competitor.Type.Unknown:
                    return RegisterPerson.PersonType.Unknown;
                case Common.Model.Competitor.Type.Boy:
                    return RegisterPerson.PersonType.Boy;
                case Common.Model.Competitor.Type.Girl:
                    return RegisterPerson.PersonType.Girl;
                case Common.Model.Competitor.Type.Man:
                    return RegisterPerson.PersonType.Man;
                case Common.Model.Competitor.Type.Woman:
                    return RegisterPerson.PersonType.Woman;
            }
            throw new InvalidOperationException("unknown competitor type");
        }

        /// <summary>
        /// Reverse of the mapping above, with the same five cases and the same throw for anything
        /// else.
        /// </summary>
        private Common.Model.Competitor.Type MapType(RegisterPerson.PersonType type)
        {
            switch (type)
            {
                case RegisterPerson.PersonType.Unknown:
                    return Common.Model.Competitor.Type.Unknown;
                case RegisterPerson.PersonType.Boy:
                    return Common.Model.Competitor.Type.Boy;
                case RegisterPerson.PersonType.Girl:
                    return Common.Model.Competitor.Type.Girl;
                case RegisterPerson.PersonType.Man:
                    return Common.Model.Competitor.Type.Man;
                case RegisterPerson.PersonType.Woman:
                    return Common.Model.Competitor.Type.Woman;
            }
            throw new InvalidOperationException("unknown competitor type");
        }

        /// <summary>
        /// Clears Person Register
        /// </summary>
        public async Task ClearRegisterAsync()
        {
            // Deletes the whole register through the repository in one call.
            await _repository.ClearRegisterAsync();
        }
    }
}

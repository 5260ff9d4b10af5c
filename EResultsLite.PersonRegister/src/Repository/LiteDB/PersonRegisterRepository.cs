/*
 * Stores register persons and clubs in a LiteDB file named PersonRegister.db in the application
 * base directory. On construction it first checks that the file opens with the current engine. If
 * the engine rejects the file with one specific version error, it copies the contents into a fresh
 * file and swaps the two files. Every public method then opens its own short-lived LiteDatabase,
 * runs the LiteDB call on the thread pool and disposes the database afterwards, so no connection
 * is shared between calls. Lookups pass LINQ predicates to two shared helpers: one answers yes or
 * no, and the other returns a count plus a list that may be capped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResultsLite.PersonRegister.Model;
using LiteDB;
using BsonDocument = LiteDB.BsonDocument;
using BsonValue = LiteDB.BsonValue;
using JsonSerializer = LiteDB.JsonSerializer;

namespace EResultsLite.PersonRegister.Repository.LiteDB
{
    public class PersonRegisterRepository : IPersonRegisterRepository
    {
        private readonly ILogger _logger;

        private readonly INotifierService _notifier;
        /// <summary>
        /// upgrade=true lets the engine open a data file written in an older format by upgrading it
        /// on open.
        /// </summary>
        private readonly string _connectionString;
        private const string ClubsCollection = "clubs";
        private const string PersonsCollection = "persons";

        public PersonRegisterRepository(ILogger logger, INotifierService notifier)
        {
            _logger = logger;
            _notifier = notifier;
            // The queries compare the type as an int and a missing club as an empty string; by
            // default the mapper would turn the enum into its name and store an empty string as null.
            BsonMapper.Global.EnumAsInteger = true;
            BsonMapper.Global.EmptyStringToNull = false;
            _connectionString = string.Format("filename={0};upgrade=true", AppDomain.CurrentDomain.BaseDirectory + "PersonRegister.db");
            // This runs before any other method can touch the file, so every later call sees the
            // converted database.
            CheckAndConvertDatabase();
        }

        public async Task<IList<RegisterPerson>> FindAllAsync()
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                var col = db.GetCollection<RegisterPerson>(PersonsCollection);
                // The await sits inside the using block, so the database is disposed only after
                // ToList has materialised every person.
                return await Task.Run(() => col.FindAll().ToList());
            }
        }

        public async Task AddNewAsync(RegisterPerson person)
        {
            // A null club is saved as an empty string. This matches Exists, which maps a null club
            // argument to empty before comparing.
            if (person.ClubName == null)
            {
                person.ClubName = string.Empty;
            }
            using (var db = new LiteDatabase(_connectionString))
            {
                // Indexes are ensured on insert and on import, the paths that create documents.
                // EnsureIndex does nothing when an index already exists with the same expression.
                EnsureIndexes(db);
                var colPersons = db.GetCollection<RegisterPerson>(PersonsCollection);
              
                await Task.Run(() => colPersons.Insert(person));
            }
        }

        public async Task UpdateAsync(RegisterPerson person)
        {
            if (person.ClubName == null)
            {
                person.ClubName = string.Empty;
            }
            using (var db = new LiteDatabase(_connectionString))
            {

                var colPersons = db.GetCollection<RegisterPerson>(PersonsCollection);
                // Update matches the document by the person's Id; a person whose Id is not stored
                // is not inserted.
                await Task.Run(() => colPersons.Update(person));
            }
        }

        public async Task DeleteAsync(Guid id)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                var colPersons = db.GetCollection<RegisterPerson>(PersonsCollection);
                await Task.Run(() => colPersons.Delete(id));
            }
        }

        public async Task<bool> Exists(string name, string club, RegisterPerson.PersonType type)
        {
            // The null club becomes empty so that the ToLowerInvariant call in the predicate has a
            // string to work on.
            if (club == null)
            {
                club = string.Empty;
            }

            // The arguments are lowercased before comparing. Type is compared as an int, so the
            // enum's numeric value must match the stored one.
            return await PersonExistsAsync(x => x.Name == name.ToLowerInvariant() && x.ClubName == club.ToLowerInvariant() && x.Type == (int)type);
        }

        public async Task<bool> Exists(int card, string name, string club, RegisterPerson.PersonType type)
        {
            if (club == null)
            {
                club = string.Empty;
            }

            return await PersonExistsAsync(x => x.Card == card && x.Name == name.ToLowerInvariant() && x.ClubName == club.ToLowerInvariant() && x.Type == (int)type);
        }

        public async Task<SearchResult> FindAsync(int cardNo)
        {
            return await FindPersonsAsync(x => x.Card == cardNo);
        }

        public async Task<SearchResult> FindAsync(string identifier)
        {
            return await FindPersonsAsync(x => x.Identifier == identifier);
        }

        public async Task<SearchResult> FindAsync(int card, string name, string club, Common.Model.Competitor.Type type)
        {
            if (club == null)
            {
                club = string.Empty;
            }

            return await FindPersonsAsync(x => x.Card == card && x.Name == name.ToLowerInvariant() && x.ClubName == club.ToLowerInvariant() && x.Type == (int)type);
        }

        public async Task<SearchResult> FindLoanCardsAsync()
        {
            // Returns every person whose LoanCard flag is true, with no cap on the list.
            return await FindPersonsAsync(x => x.LoanCard);
        }

        public async Task<SearchResult> SeachAsync(string like, CancellationToken token)
        {
            // An empty or null term returns an empty result at once, without opening the database.
            if (string.IsNullOrEmpty(like))
            {
                return new SearchResult() {TotalCount = 0, FoundPersons = new List<RegisterPerson>() };
            }
            // Matches persons whose name or club starts with the lowercased term. The list is
            // capped at 100 while TotalCount counts every match, so 250 matches give TotalCount
            // 250 and 100 persons.
            return await FindPersonsAsync(x => x.Name.StartsWith(like.ToLowerInvariant()) || x.ClubName.StartsWith(like.ToLowerInvariant()), 100);
        }

        public Task ClearRegisterAsync()
        {
            // Dropping both collections also removes their indexes; the next AddNewAsync or import
            // recreates them.
            return Task.Run(() =>
            {
                using (var db = new LiteDatabase(_connectionString))
                {
                    db.DropCollection(ClubsCollection);
                    db.DropCollection(PersonsCollection);
                }
            });
        }

        /// <summary>
        /// Merges imported clubs by acronym and persons by name plus club. Matches take the stored
        /// Id and are updated in one batch, and the rest are inserted in one batch. Clubs are
        /// written before persons are scanned, so cancelling during the person loop leaves the club
        /// changes saved and makes no person changes.
        /// </summary>
        public void ImportClubsAndPersons(IList<RegisterClub> clubs, IList<RegisterPerson> persons, CancellationToken cancellationToken, bool updateClubs)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                EnsureIndexes(db);
                var colClubs = db.GetCollection<RegisterClub>(ClubsCollection);
                var clubsToBeAdded = new List<RegisterClub>();
                var clubsToBeUpdated = new List<RegisterClub>();
                foreach (var club in clubs)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;
                    // Looks up the stored club by lowercased acronym; only the first match is used
                    // if several exist.
                    var dbclubs = colClubs.Find(x => x.Acronym == club.Acronym.ToLowerInvariant()).ToList();
                    if (dbclubs.Any())
                    {
                        //there should be always only one element
                        if (updateClubs)
                        {
                            // Copying the stored Id makes Update overwrite that document instead
                            // of searching for the new object's own Id.
                            club.Id = dbclubs[0].Id;
                            clubsToBeUpdated.Add(club);    
                        }
                    }
                    else
                    {
                        clubsToBeAdded.Add(club);
                    }
                }
                if (clubsToBeUpdated.Count > 0)
                {
                    colClubs.Update(clubsToBeUpdated);
                }
                if (clubsToBeAdded.Count > 0)
                {
                    colClubs.Insert(clubsToBeAdded);
            }

                var colPersons = db.GetCollection<RegisterPerson>(PersonsCollection);
                var personsToBeAdded = new List<RegisterPerson>();
                var personsToBeUpdated = new List<RegisterPerson>();
                foreach (var person in persons)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    // A null club is stored and matched as an empty string, as AddNewAsync does.
                    if (person.ClubName == null)
                    {
                        person.ClubName = string.Empty;
                    }
                    // Unlike clubs, a found person is always updated, and the incoming object's
                    // card, type and other fields replace the stored ones.
                    var dbpersons = colPersons
                        .Find(x => x.Name == person.Name.ToLowerInvariant() && x.ClubName == person.ClubName.ToLowerInvariant()).ToList();
                    if (dbpersons.Any())
                    {
                        //there should be always only one element
                        person.Id = dbpersons[0].Id;
                        personsToBeUpdated.Add(person);
                    }
                    else
                    {
                        personsToBeAdded.Add(person);
                    }
                }
                if (personsToBeUpdated.Count > 0)
                {
                    colPersons.Update(personsToBeUpdated);
                }
                if (personsToBeAdded.Count > 0)
                {
                    colPersons.Insert(personsToBeAdded);
                }
            }
        }

        /// <summary>
        /// Opening the file and reading UserVersion makes the engine read the file, which throws
        /// for a file it cannot handle.
        /// </summary>
        public void CheckAndConvertDatabase()
        {
            try
            {
                using (var db = new LiteDatabase(_connectionString))
                {
                    var version = db.UserVersion; //this line checks whether database is ok...
                }
            }
            catch (Exception e)
            {
                // Only an exception whose message equals this exact text starts the migration; any
                // other exception is caught and the constructor carries on.
                if (e.Message == "Invalid database version: 5") //test for old db
                {
                    DoDatabaseMigrate();
                }
            }
        }

        /// <summary>
        /// Copies both collections out of the old file as JSON text using the OldLiteDB library,
        /// writes them with indexes into PersonRegisterNew.db, then renames the files so that the
        /// new one takes the original name.
        /// </summary>
        private void DoDatabaseMigrate()
        {
            try
            {
                string dbName = AppDomain.CurrentDomain.BaseDirectory + "PersonRegister.db";
                string oldPersonsText = "";
                string oldClubsText = "";

                using (var db = new OldLiteDB.LiteDatabase(dbName))
                {
                    var personSerialized = new OldLiteDB.BsonArray(db.GetCollection(PersonsCollection).FindAll());
                    oldPersonsText = OldLiteDB.JsonSerializer.Serialize(personSerialized);

                    var clubSerialized = new OldLiteDB.BsonArray(db.GetCollection(ClubsCollection).FindAll());
                    oldClubsText = OldLiteDB.JsonSerializer.Serialize(clubSerialized);

                }
                // Any existing PersonRegisterNew.db is deleted first so that its contents cannot
                // mix with the copied documents.
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "PersonRegisterNew.db"))
                {
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + "PersonRegisterNew.db");
                }
                using (var db = new LiteDatabase(string.Format("filename={0};upgrade=true", AppDomain.CurrentDomain.BaseDirectory + "PersonRegisterNew.db")))
                {
                    EnsureIndexes(db);

                    // Documents that carry no _id get an ObjectId from the engine; documents that
                    // have one keep it.
                    db.GetCollection(PersonsCollection, BsonAutoId.ObjectId).Insert(JsonSerializer.Deserialize(oldPersonsText).AsArray.ToArray().Select(x => x.AsDocument));
                    db.GetCollection(ClubsCollection, BsonAutoId.ObjectId).Insert(JsonSerializer.Deserialize(oldClubsText).AsArray.ToArray().Select(x => x.AsDocument));
                }

                // The original has to be moved aside first because File.Move throws when the
                // destination name already exists. The old copy is deleted only after the new file
                // is in place.
                File.Move(AppDomain.CurrentDomain.BaseDirectory + "PersonRegister.db", AppDomain.CurrentDomain.BaseDirectory + "PersonRegisterOld.db");
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "PersonRegisterNew.db"))
                {
                    File.Move(AppDomain.CurrentDomain.BaseDirectory + "PersonRegisterNew.db", AppDomain.CurrentDomain.BaseDirectory + "PersonRegister.db");
                }
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "PersonRegisterOld.db"))
                {
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + "PersonRegisterOld.db");
                }
            }
            catch (Exception e)
            {
                // Any failure while copying or renaming is logged and shown to the user as a
                // critical notice in two languages; no exception reaches the constructor.
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Henkilörekisterin migraatio epäonnistui. Ota yhteyttä info@vendor.example")
                    .AppendLine().AppendLine("Person register migration failed. Please contact info@vendor.example");
                _notifier.Critical(sb.ToString());
            }
        }

        private static void EnsureIndexes(LiteDatabase db)
        {
            // The Name, ClubName and Acronym indexes are built on lowercased values, in line with
            // the lowercased arguments that the queries compare against.
            db.GetCollection(PersonsCollection).EnsureIndex("Name", "LOWER($.Name)");
            db.GetCollection(PersonsCollection).EnsureIndex("ClubName", "LOWER($.ClubName)");
            db.GetCollection(PersonsCollection).EnsureIndex("Card");
            db.GetCollection(PersonsCollection).EnsureIndex("LoanCard");
            db.GetCollection(PersonsCollection).EnsureIndex("Identifier");

            db.GetCollection(ClubsCollection).EnsureIndex("Acronym", "LOWER($.Acronym)");
        }


        private async Task<bool> PersonExistsAsync(Expression<Func<RegisterPerson, bool>> predicate)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                var colPersons = db.GetCollection<RegisterPerson>(PersonsCollection);
                return await Task.Run(() => colPersons.Exists(predicate));
            }
        }

        private async Task<SearchResult> FindPersonsAsync(Expression<Func<RegisterPerson, bool>> predicate, int? maxCount = null)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                var colPersons = db.GetCollection<RegisterPerson>(PersonsCollection);
                // The predicate runs twice, once to count all matches and once to fetch them, so
                // TotalCount can exceed the list length when maxCount is set.
                var totalCount = await Task.Run(() => colPersons.Count(predicate));
                var persons = maxCount == null ? await Task.Run(() => colPersons.Find(predicate, 0, int.MaxValue)) : await Task.Run(() => colPersons.Find(predicate, 0, maxCount.Value));

                return new SearchResult()
                {
                    TotalCount = totalCount,
                    FoundPersons = persons.ToList()
                };
            }
        }
    }
}

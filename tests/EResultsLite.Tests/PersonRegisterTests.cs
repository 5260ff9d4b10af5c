/*
 * Exercises the person register from several sides: the CSV import handler and LiteDB repository
 * directly, then the register services of a started TestProgram for IRMA download, export and
 * re-import, editing, deletion and lookups, and finally the register view model against a service
 * whose every call throws. Tests that use the program's services go through EmptyRegisterAsync,
 * which clears the register first, so counts and searches only see what that test added.
 * SearchAsync turns results into sorted Name/Club/Card/LoanCard strings so whole result sets can
 * be compared as arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResultsLite.Common.ServerEnvironment;
using EResultsLite.DTO;
using EResultsLite.PersonRegister;
using EResultsLite.Services.Interfaces;
using EResultsLite.PersonRegister.ImportHandlers;
using EResultsLite.PersonRegister.Model;
using EResultsLite.PersonRegister.Repository.LiteDB;
using EResultsLite.Views.PersonRegisterView;
using Prism.Events;
using Xunit;

namespace EResultsLite.Tests
{
    public class PersonRegisterTests
    {
        [Fact]
        public async Task CsvImportIsStoredAndSearchable()
        {
            // Temp file with four lines: a header starting with '#', two person rows and one line
            // with no separators.
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, new[]
            {
                "# id;card;last;first;club;x;y;type;loan",
                "ID1;12345;Virtanen;Matti;OK Test;;;3;0",
                "bad line",
                "ID2;23456;Korhonen;Liisa;OK Test;;;1;1",
            });
            var import = await new LiteCsvImportHandler(new NullLogger()).Import(file, CancellationToken.None);
            // Only the two person rows count; neither the '#' header nor the malformed line
            // becomes a person.
            Assert.Equal(2, import.Persons.Count);

            var repository = new PersonRegisterRepository(new NullLogger(), new NullNotifier());
            // The register is emptied before importing so the counts below reflect only this
            // test's three persons.
            await repository.ClearRegisterAsync();
            repository.ImportClubsAndPersons(import.Clubs, import.Persons, CancellationToken.None, true);
            await repository.AddNewAsync(new RegisterPerson("Nieminen Pekka", "Other", 777, false, RegisterPerson.PersonType.Man, ""));

            // The lowercase term 'ok' finds the two imported persons of club 'OK Test' but not the
            // one added in club 'Other', so the search is expected to ignore case.
            Assert.Equal(2, (await repository.SeachAsync("ok", CancellationToken.None)).TotalCount);
            // Lookup by card 23456 must return exactly the second CSV row's person, with the name
            // formed as last name then first name.
            var byCard = await repository.FindAsync(23456);
            Assert.Equal("Korhonen Liisa", Assert.Single(byCard.FoundPersons).Name);
            // Only the second CSV row has 1 in its last (loan) column, so exactly one loan-card
            // person is expected.
            Assert.Single((await repository.FindLoanCardsAsync()).FoundPersons);

            // A person with a null club and card 0 must still be importable and found again with a
            // null club.
            var noClub = new RegisterPerson("Lahti Aino", null, 0, false, RegisterPerson.PersonType.Woman, "");
            repository.ImportClubsAndPersons(new List<RegisterClub>(), new List<RegisterPerson> { noClub }, CancellationToken.None, true);
            Assert.True(await repository.Exists("Lahti Aino", null, RegisterPerson.PersonType.Woman));
        }

        private static async Task<(IPersonRegisterImportExportService, IPersonRegisterService)> EmptyRegisterAsync()
        {
            var program = await TestProgram.StartAsync();
            await program.Get<IPersonRegisterService>().ClearRegisterAsync();
            return (program.Get<IPersonRegisterImportExportService>(), program.Get<IPersonRegisterService>());
        }

        /// <summary>
        /// Runs one search per term concurrently and flattens all hits, so a person matching two
        /// terms appears twice; sorting makes the array independent of the order the searches
        /// return.
        /// </summary>
        private static async Task<string[]> SearchAsync(IPersonRegisterService register, params string[] terms) =>
            (await Task.WhenAll(terms.Select(t => register.SearchPeopleAsync(t, CancellationToken.None)))).SelectMany(r => r.FoundPersons)
                .Select(p => $"{p.Name}/{p.Club}/{p.Card}/{p.LoanCard}").OrderBy(p => p).ToArray();

        [Fact]
        public async Task RegisterDownloadedFromTheServerIsSearchableAndAFailedDownloadImportsNothing()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            // The clubs file has a header, one club and a line with no separators; the ranking
            // file has a header, a row with a ninth (card) field, a row without one and a
            // malformed line.
            File.WriteAllLines(Path.Combine(folder, "seurat.csv"), new[] { "name;short;area", "Orienteering Club;OK;Area", "broken" });
            File.WriteAllLines(Path.Combine(folder, "valiranki.csv"), new[] { "Ranking;2026;S",
                "L1;Matti;Virtanen;H;1980;OK;100;x;12345", "L2;Liisa;Korhonen;D;2015;OK;90", "malformed line" });
            var port = TestWait.FreePort();
            var (importExport, register) = await EmptyRegisterAsync();

            // The stub server serves the folder only inside this block; once it is disposed, the
            // second import below has nothing to download.
            using (new IrmaStub.IrmaServer($"http://localhost:{port}/", folder))
            {
                // Points the program's IRMA address at the stub; an empty string back from
                // ImportAsync means success.
                ServerAddresses.IrmaBaseUrl = $"http://localhost:{port}";
                Assert.Equal(string.Empty, await importExport.ImportAsync(PersonRegisterImportTypes.Irma, null));
            }

            // Both ranking rows end up in club OK; the row without a card field gets card 0, and
            // the malformed lines add nobody.
            Assert.Equal(new[] { "Korhonen Liisa/OK/0/False", "Virtanen Matti/OK/12345/False" }, await SearchAsync(register, "OK"));
            Assert.Equal("Virtanen Matti", Assert.Single((await register.FindAsync(12345)).FoundPersons).Name);
            Assert.Single(await SearchAsync(register, "Korhonen"));

            // With the server gone the import returns an error message, and the next line checks
            // that the two persons already stored are kept.
            Assert.NotEqual(string.Empty, await importExport.ImportAsync(PersonRegisterImportTypes.Irma, null));
            Assert.Equal(2, (await register.SearchPeopleAsync("OK", CancellationToken.None)).TotalCount);
        }

        [Fact]
        public async Task RegisterExportedAndImportedBackHoldsTheSamePersons()
        {
            var (importExport, register) = await EmptyRegisterAsync();
            var file = Path.GetTempFileName();
            // No header line; the third row has 'x' as its card, so only two persons are expected
            // to be imported.
            File.WriteAllLines(file, new[] { "ID1;12345;Virtanen;Matti;OK Test;;;3;0", "ID2;23456;Korhonen;Liisa;Club B;;;1;1", "ID3;x;Bad;Card;Club;;;1;1" });
            Assert.Equal(string.Empty, await importExport.ImportAsync(PersonRegisterImportTypes.EResultsLiteCsv, file));
            // The search for 'Bad' finds nothing, which is why the imported array holds two
            // entries.
            var imported = await SearchAsync(register, "Korhonen", "Virtanen", "Bad");

            // Exports over the same temp file, then clears and reads it back, so the comparison
            // shows the export is readable by the CSV importer.
            Assert.Equal(string.Empty, await importExport.ExportAsync(file));
            await register.ClearRegisterAsync();
            Assert.Equal(string.Empty, await importExport.ImportAsync(PersonRegisterImportTypes.EResultsLiteCsv, file));

            Assert.Equal(new[] { "Korhonen Liisa/Club B/23456/True", "Virtanen Matti/OK Test/12345/False" }, imported);
            Assert.Equal(imported, await SearchAsync(register, "Korhonen", "Virtanen", "Bad"));
            // The type column value 1 of the second row must survive the round trip as Woman.
            Assert.Equal(Competitor.Type.Woman, Assert.Single((await register.FindAsync(23456)).FoundPersons).Type);
        }

        [Fact]
        public async Task PersonEditedAndRemovedInManagementIsSoInSearch()
        {
            var (_, register) = await EmptyRegisterAsync();
            // The card is passed to AddPersonAsync separately; the same Person instance is then
            // changed and passed to UpdatePersonAsync and DeletePersonAsync.
            var person = new Person { Name = "Nieminen Pekka", Club = "Other", Type = Competitor.Type.Man };
            await register.AddPersonAsync(person, 777);

            person.Club = "New Club";
            person.Card = 778;
            await register.UpdatePersonAsync(person);
            Assert.Equal(new[] { "Nieminen Pekka/New Club/778/False" }, await SearchAsync(register, "Nieminen"));

            await register.DeletePersonAsync(person);
            Assert.Empty(await SearchAsync(register, "Nieminen"));
        }
    
        [Fact]
        public async Task StoredPersonIsFoundByNameClubCardAndType()
        {
            var (_, register) = await EmptyRegisterAsync();
            await register.AddPersonAsync(new Person { Name = "Nieminen Pekka", Club = "OK Testi", Type = Competitor.Type.Man }, 777);
            await register.AddPersonAsync(new Person { Name = "Lahti Aino", Type = Competitor.Type.Woman }, 0);

            Assert.True(await register.Exists("Nieminen Pekka", "OK Testi", Competitor.Type.Man));
            // Lowercase name and club still match, so this lookup by card, name, club and type
            // ignores case.
            Assert.True(await register.Exists(777, "nieminen pekka", "ok testi", Competitor.Type.Man));
            Assert.True(await register.Exists("Lahti Aino", null, Competitor.Type.Woman));
            // Same name and club with a different type must not match.
            Assert.False(await register.Exists("Nieminen Pekka", "OK Testi", Competitor.Type.Woman));
            Assert.Equal("Nieminen Pekka", Assert.Single(await register.FindAsync(777, "Nieminen Pekka", "OK Testi", Competitor.Type.Man)).Name);
            Assert.Equal("Lahti Aino", Assert.Single(await register.FindAsync(0, "Lahti Aino", null, Competitor.Type.Woman)).Name);
        }

        /// <summary>
        /// Proxy for any interface where every call throws an IOException, used to make each
        /// register service call fail.
        /// </summary>
        private class FailingRegister : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new IOException("The register file is in use.");
        }

        [Fact]
        public async Task FailedLoanCardListingEndsTheSearch()
        {
            var notifier = new NullNotifier();
            // DispatchProxy.Create builds an IPersonRegisterService backed by FailingRegister.
            var view = new PersonRegisterViewViewModel(DispatchProxy.Create<IPersonRegisterService, FailingRegister>(), new EventAggregator(), notifier, new NullLogger());

            view.SearchLoanCardsCommand.Execute();
            // The command is not awaited here, so the test waits for the error notification before
            // checking state.
            await TestWait.UntilAsync(() => notifier.Errors.Any());

            Assert.Single(notifier.Errors);
            // Exactly one error is reported and the view leaves its searching state after the
            // failure.
            Assert.False(view.Searching);
        }
}
}

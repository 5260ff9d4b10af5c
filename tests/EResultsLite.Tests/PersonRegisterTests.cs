using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.PersonRegister.ImportHandlers;
using EResultsLite.PersonRegister.Model;
using EResultsLite.PersonRegister.Repository.LiteDB;
using Xunit;

namespace EResultsLite.Tests
{
    public class PersonRegisterTests
    {
        [Fact]
        public async Task CsvImportIsStoredAndSearchable()
        {
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, new[]
            {
                "# id;card;last;first;club;x;y;type;loan",
                "ID1;12345;Virtanen;Matti;OK Test;;;3;0",
                "bad line",
                "ID2;23456;Korhonen;Liisa;OK Test;;;1;1",
            });
            var import = await new LiteCsvImportHandler(new NullLogger()).Import(file, CancellationToken.None);
            Assert.Equal(2, import.Persons.Count);

            var repository = new PersonRegisterRepository(new NullLogger(), new NullNotifier());
            await repository.ClearRegisterAsync();
            repository.ImportClubsAndPersons(import.Clubs, import.Persons, CancellationToken.None, true);
            await repository.AddNewAsync(new RegisterPerson("Nieminen Pekka", "Other", 777, false, RegisterPerson.PersonType.Man, ""));

            Assert.Equal(2, (await repository.SeachAsync("ok", CancellationToken.None)).TotalCount);
            var byCard = await repository.FindAsync(23456);
            Assert.Equal("Korhonen Liisa", Assert.Single(byCard.FoundPersons).Name);
            Assert.Single((await repository.FindLoanCardsAsync()).FoundPersons);
        }
    }
}

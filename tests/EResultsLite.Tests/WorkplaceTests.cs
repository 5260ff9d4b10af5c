/*
 * Tests how competitions, courses and competitors are created, saved, opened, imported and
 * exported, mostly through the menu and the services of a TestProgram. File dialogs are replaced
 * by subscribing to the request events and answering their callbacks with temp paths. Background
 * saving and loading are awaited with TestWait. TempFile only builds a unique path in the temp
 * folder and creates no file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Events;
using EResultsLite.Services.Interfaces;
using EResultsLite.Views.MenuView;
using Prism.Events;
using Xunit;

namespace EResultsLite.Tests
{
    public class WorkplaceTests
    {
        private static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);

        [Fact]
        public async Task MenuCreatesSavesAsAndReopensACompetitionAndKeepsItInRecentFiles()
        {
            var program = await TestProgram.StartAsync();
            var events = program.Get<IEventAggregator>();
            var menu = program.Get<MenuViewViewModel>();
            var (first, copy) = (TempFile(".json"), TempFile(".json"));
            // These handlers stand in for the file dialogs. The new-competition request gets the
            // first path and a competition named Night Cup, and save-as gets the copy path.
            events.GetEvent<NewCompetitionFileRequestEvent>().Subscribe(r => r.Item2(first, new Competition { Name = "Night Cup" }));
            events.GetEvent<SaveCompetitionFileAsRequestEvent>().Subscribe(callback => callback(copy));
            var loaded = new System.Collections.Generic.List<string>();
            // Every loaded path is collected so the test can wait for each load and check it.
            events.GetEvent<CompetitionLoadedEvent>().Subscribe(loaded.Add);

            menu.NewCompetitionCommand.Execute();
            await TestWait.UntilAsync(() => loaded.Count >= 1);
            var course = program.Get<ICoursesService>().CreateNewCourse("A");
            await program.Get<IPersonService>().AddPersonToCourseAsync(new Person { Name = "Eero", Card = 77 }, course);
            // With auto save on, the test waits until the first file contains the new competitor
            // before saving a copy.
            program.Get<IWorkplaceService>().EnableAutoSave(true, true);
            await TestWait.UntilAsync(() => File.ReadAllText(first).Contains("Eero"));
            menu.SaveCompetitionAsCommand.Execute();
            await TestWait.UntilAsync(() => loaded.Count >= 2);

            // There are two loads, the new competition and then the save-as copy, and recent files
            // list the newest first.
            Assert.Equal(new[] { first, copy }, loaded);
            Assert.Equal(new[] { copy, first }, program.Get<IRecentFileService>().GetFiles().Take(2).Select(f => f.FilePath));
            Assert.Equal("Night Cup", program.Get<IWorkplaceService>().GetCompetitionData().Name);
            Assert.Equal("Eero", Assert.Single(program.Get<IPersonService>().Find(77)).Name);
            // A backup whose name ends with the first file's name plus .bak must exist somewhere
            // below the test's base directory.
            Assert.NotEmpty(Directory.GetFiles(AppContext.BaseDirectory, "*" + Path.GetFileName(first) + ".bak", SearchOption.AllDirectories));
        }

        [Fact]
        public void RecentFilesKeepTheNewestFour()
        {
            var recent = new Services.RecentFileService();
            // Six files are opened against a limit of four, newest first. Opening a to e leaves e,
            // d, c and b, and B.JSON then goes on top and pushes the last one out. The expected
            // list is the same whether or not B.JSON and b.json count as one file.
            foreach (var file in new[] { "a.json", "b.json", "c.json", "d.json", "e.json", "B.JSON" })
            {
                recent.FileOpened(file);
            }

            Assert.Equal(new[] { "B.JSON", "e.json", "d.json", "c.json" }, recent.GetFiles().Select(f => f.FilePath));
        }

        [Theory]
        [InlineData(null)]
        [InlineData(100)]
        public async Task IofCourseImportGivesCoursesAndControls(int? finishControl)
        {
            var program = await TestProgram.StartAsync();
            var file = TempFile(".xml");
            // The IOF 3.0 course data holds Long, with a start, controls 100 and 41, a finish and
            // length 4500, and Short, with one control that has no type.
            File.WriteAllText(file, @"<CourseData xmlns=""http://www.orienteering.org/datastandard/3.0"" iofVersion=""3.0""><RaceCourseData>
<Course><Name>Long</Name><Length>4500</Length>
<CourseControl type=""Start""><Control>S1</Control></CourseControl>
<CourseControl type=""Control""><Control>100</Control></CourseControl>
<CourseControl type=""Control""><Control>41</Control></CourseControl>
<CourseControl type=""Finish""><Control>F1</Control></CourseControl></Course>
<Course><Name>Short</Name><CourseControl><Control>42</Control></CourseControl></Course>
</RaceCourseData></CourseData>");

            Assert.True(await program.Get<IImportService>().ImportCoursesAsync(file, finishControl));

            var courses = program.Get<ICoursesService>();
            // Start and finish controls are dropped. Without a finish control Long reads 100,41.
            // With 100 as the finish control, 100 moves to the end to give 41,100, and Short gains
            // it as well, giving 42,100.
            Assert.Equal(finishControl == null ? "100,41" : "41,100", courses.GetCourses().Single(c => c.Name == "Long").Codes);
            // The length 4500 is stored as 4.5.
            Assert.Equal(4.5, courses.GetCourse("Long").Length);
            Assert.Equal(finishControl == null ? "42" : "42,100", courses.GetCourses().Single(c => c.Name == "Short").Codes);
            // A path with no file behind it makes the import return false.
            Assert.False(await program.Get<IImportService>().ImportCoursesAsync(TempFile(".xml"), null));
        }

        [Fact]
        public async Task XmlFileOfOnlyACourseListOpens()
        {
            var program = await TestProgram.StartAsync();
            var workplace = program.Get<IWorkplaceService>();
            var file = TempFile(".xml");
            using (var stream = File.Create(file))
            {
                // Only the course list is written, with DataContractSerializer, and no competition
                // data.
                new DataContractSerializer(typeof(System.Collections.Generic.List<Common.Model.Course>)).WriteObject(stream, workplace.GetCourses().ToList());
            }

            Assert.True(await workplace.OpenCompetitionAsync(file));
            // The reopened course keeps both controls, 31 and 32.
            Assert.Equal(2, workplace.GetCourses().Single(c => c.Name == program.Course.Name).Controls.Count);
        }

        [Fact]
        public async Task CourseLengthWithADecimalCommaKeepsItsValueUnderACultureOfDotGrouping()
        {
            var program = await TestProgram.StartAsync();
            var courses = program.Get<ICoursesService>();
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE reads a comma as the decimal mark and a dot as grouping. The finally block
                // restores the culture so later tests keep the original one.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var course = courses.GetCourses().Single(c => c.Name == program.Course.Name);
                course.Length = "5,2";
                courses.UpdateCourse(course.Name, course);

                // The stored length is the number 5.2, and the listed text reads back as 5,2.
                Assert.Equal(5.2, courses.GetCourse(course.Name).Length);
                Assert.Equal("5,2", courses.GetCourses().Single(c => c.Name == course.Name).Length);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task CompetitorIsAddedEditedStartedAndRemovedFromTheStartList()
        {
            var program = await TestProgram.StartAsync();
            var persons = program.Get<IPersonService>();
            var added = new Person { Name = "Ville", Club = "SK", Card = 555, StartTime = "10:30" };

            // An empty string from Validate means the row is accepted.
            Assert.Equal(string.Empty, persons.Validate(added, false));
            await persons.AddPersonToCourseAsync(added, program.Course);
            added.Club = "OK Uusi";
            added.SetAsStarted = DateTime.Now;
            // The same object is changed and passed to UpdatePerson.
            persons.UpdatePerson(added);

            var listed = Assert.Single(persons.Find(555));
            Assert.Equal(("OK Uusi", program.Course.Name), (listed.Club, listed.Course));
            Assert.NotNull(listed.SetAsStarted);
            // The count includes the default runner, so it is two before the delete and one after.
            Assert.Equal(2, persons.GetPersonsCount());
            // The added competitor is on the start list but not in the competitor register.
            Assert.Empty(persons.FindRegistered(555));

            await persons.DeletePersonAsync(listed);
            Assert.Empty(persons.Find(555));
            Assert.Equal(1, persons.GetPersonsCount());
        }

        [Fact]
        public async Task InvalidStartListRowsAreRefused()
        {
            var persons = (await TestProgram.StartAsync()).Get<IPersonService>();

            // A name of only white space is refused, and 25:99 is not a valid start time. With the
            // second argument true the result time is checked too, and x is refused.
            Assert.Equal(Properties.Resources.EnterCompetitorName, persons.Validate(new Person { Name = " " }, false));
            Assert.Equal(Properties.Resources.InvalidStartTime, persons.Validate(new Person { Name = "A", StartTime = "25:99" }, false));
            Assert.Equal(Properties.Resources.InvalidTime, persons.Validate(new Person { Name = "A", ResultTime = "x" }, true));
        }

        [Fact]
        public async Task PersonListExportedAndImportedBackIsEqual()
        {
            var program = await TestProgram.StartAsync();
            await program.Get<IPersonService>().AddPersonToCourseAsync(new Person { Name = "Lotta", Club = "Club B", Card = 9, LoanCard = true }, program.Course);
            var file = TempFile(".txt");
            Assert.True(await program.Get<IExportService>().ExportPersonListAsync(file));
            var exported = Lines(program);

            var other = await TestProgram.StartAsync();
            // ToList copies the persons first, so deleting does not alter the sequence being
            // looped over. Removing the default runner leaves the second program empty before the
            // import.
            foreach (var person in other.Get<IPersonService>().GetPersons().ToList()) await other.Get<IPersonService>().DeletePersonAsync(person);
            Assert.True(await other.Get<IImportService>().ImportPersonListAsync(file));

            // Both sides are compared as sorted lines, so the import need not keep the export's
            // order.
            Assert.Equal(exported, Lines(other));
        }

        /// <summary>
        /// Each line holds card, course, name, club and loan flag, the fields the round trip must
        /// keep.
        /// </summary>
        private static string[] Lines(TestProgram program) =>
            program.Get<IPersonService>().GetPersons().Select(p => $"{p.Card} {p.Course} {p.Name} {p.Club} {p.LoanCard}").OrderBy(l => l).ToArray();
    }
}

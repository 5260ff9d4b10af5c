/*
 * Drives the assembled program end to end: tests start a TestProgram, record card readings or
 * manual results, and then check the lists written by ICreateResultsWriters, the menu commands or
 * IExportService as text, HTML, CSV or XML. Most tests build on ProgramWithTwoResultsAsync, which
 * gives a course of controls 31 and 32, the default runner on card 12345 and a second runner on
 * card 222 from Club B. Several writer tests keep one ResultWriteSettings object and change its
 * fields between writes, so a later output also carries the options set before it. Statuses set
 * with UpdateStatus stay in the program for every following write.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using EResults.CardDataManagement.DataParser;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.ResultWriters;
using EResultsLite.Services.Interfaces;
using EResultsLite.Views.MenuView;
using EResultsLite.Views.NewResultWindow;
using Xunit;
using CardData = EResults.CardDataManagement.Model.CardData;

namespace EResultsLite.Tests
{
    public class ResultListTests
    {
        /// <summary>The runner on 12345 finishes in 3:20, a second runner from Club B in 2:30.</summary>
        private static async Task<TestProgram> ProgramWithTwoResultsAsync()
        {
            var program = await TestProgram.StartAsync();
            var persons = program.Get<IPersonService>();
            // The second runner is registered before any reading, because ReadCardAsync looks the
            // card up and needs exactly one holder.
            await persons.AddPersonToCourseAsync(new Person { Name = "Bertta Nopea", Club = "Club B", Card = 222 }, program.Course);
            // Each reading punches 31 at half the time, 32 at the time and 250 ten seconds later.
            // Card 12345 gives 100, 200 and 210, and card 222 gives 75, 150 and 160. The lists are
            // expected to show 3:20 and 2:30, which are the times of the 32 punches.
            foreach (var (card, time) in new[] { (12345, 200), (222, 150) })
                await ReadCardAsync(program, card, ("31", time / 2), ("32", time), ("250", time + 10));
            return program;
        }

        private static async Task ReadCardAsync(TestProgram program, int card, params (string, int)[] punches)
        {
            // Builds a SportIdent reading from (code, time) pairs and keeps them in the given
            // order. CardReadTime is the current clock time.
            var data = new CardData { CardNo = card, CardType = CardReaderType.SportIdent, CardReadTime = DateTime.Now,
                Punches = punches.Select(p => new EResults.CardDataManagement.Model.Punch { Code = p.Item1, Time = p.Item2 }).ToList() };
            // The result must be accepted. Find(card).Single() throws unless exactly one person
            // holds the card.
            Assert.True(await program.Get<IResultsService>().NewResultAsync(data, program.Get<IPersonService>().Find(card).Single(), program.Course));
        }

        [Fact]
        public async Task MispunchedRunnerIsListedExportedAndPrintedAsDisqualified()
        {
            var program = await ProgramWithTwoResultsAsync();
            await program.Get<IPersonService>().AddPersonToCourseAsync(new Person { Name = "Hukka Harri", Card = 333 }, program.Course);
            // Card 333 punches 32 and 250 but skips 31. Together with card 222 set to Disqualified
            // below, the lists must report two disqualified results.
            await ReadCardAsync(program, 333, ("32", 90), ("250", 100));
            program.Get<IResultsService>().UpdateStatus(program.Get<IPersonService>().Find(222).Single().Id, Result.ResultStatus.Disqualified);
            var settings = new ResultWriteSettings { Type = ResultWriteSettings.ResultType.Final, File = ResultWriteSettings.FileType.Text };
            // Write sets only the file type on the shared settings, so Type stays Final, and then
            // writes all editable courses.
            string Write(ResultWriteSettings.FileType type)
            {
                settings.File = type;
                return program.Get<ICreateResultsWriters>().Create(settings).WriteResults(
                    program.Get<IWorkplaceService>().GetCourses().Where(c => c.Editable), new Competition(), settings);
            }
            // GetTempFileName creates an empty file at a unique path, and the export is expected
            // to fill it.
            var xml = Path.GetTempFileName();

            // The text list carries a count line for disqualified results, which must read 2.
            Assert.Contains($"{Properties.Resources.ResultStatusDisqualified}: 2", Write(ResultWriteSettings.FileType.Text));
            Assert.Contains("Hukka Harri", Write(ResultWriteSettings.FileType.Html));
            Assert.Contains("Hukka Harri", Write(ResultWriteSettings.FileType.Csv));
            Assert.True(await program.Get<IExportService>().ExportAsIofXmlAsync(xml));
            // Elements are matched by local name, so the IOF namespace does not affect the count.
            // The two Status elements are the mispunched card and card 222.
            Assert.Equal(2, XDocument.Load(xml).Descendants().Count(e => e.Name.LocalName == "Status" && e.Value == "Disqualified"));
            // The stored status of card 222 also comes out as the plugin interface's Disq value.
            Assert.Equal(PluginInterfaces.Status.Disq, program.Get<IResultsService>().GetResult(program.Get<IPersonService>().Find(222).Single().Id).Status);
        }

        [Theory]
        [InlineData("Final", "Csv")]
        [InlineData("Final", "Html")]
        [InlineData("Final", "Text")]
        [InlineData("Split", "Csv")]
        [InlineData("Split", "Html")]
        [InlineData("Split", "Text")]
        [InlineData("Press", "Text")]
        public async Task MenuWritesEachResultListIntoTheResultsFolder(string list, string fileType)
        {
            var program = await ProgramWithTwoResultsAsync();
            var menu = program.Get<MenuViewViewModel>();
            // A new directory under the temp path for each run keeps files from earlier runs out
            // of the check.
            menu.ResultSettings.FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(menu.ResultSettings.FilePath);
            menu.ResultSettings.IncludeClubInformation = true;

            // The final and split commands take the file type as their parameter. The press
            // command takes none, and the test then reads a .txt file.
            if (list == "Final") menu.CreateFinalResultsCommand.Execute(fileType);
            if (list == "Split") menu.CreateSplitResultsCommand.Execute(fileType);
            if (list == "Press") menu.CreatePressResultsCommand.Execute();
            // The commands finish in the background. The wait ends when the CreateResultsDone info
            // arrives or after five seconds, and a timeout surfaces as a missing file in
            // ReadAllText.
            await TestWait.UntilAsync(() => program.Notifier.Infos.Contains(Properties.Resources.CreateResultsDone));

            // Press lists use the final results file name.
            var name = list == "Split" ? menu.ResultSettings.SplitResultsFileName : menu.ResultSettings.FinalResultsFileName;
            // Text maps to .txt, and the other types map to their lower-case name, so Csv gives
            // .csv and Html gives .html. The parts are joined with a backslash.
            var text = File.ReadAllText(menu.ResultSettings.FilePath + "\\" + name + (fileType == "Text" ? ".txt" : "." + fileType.ToLowerInvariant()));
            // Card 222 at 2:30 must come before the default runner at 3:20, so the order follows
            // the times and not the order of entry.
            Assert.True(text.IndexOf("Nopea") < text.IndexOf("Rastas"), text);
            // Club information is switched on, yet split lists are expected to leave the club out
            // while final and press lists show it.
            Assert.Equal(list != "Split", text.Contains("Club B"));
            // Press lists print two-digit minutes with a dot, as in 02.30. The other lists use a
            // colon, as in 2:30.
            Assert.Contains(list == "Press" ? "02.30" : "2:30", text);
            Assert.Contains(list == "Press" ? "03.20" : "3:20", text);
        }

        [Fact]
        public async Task ResultListsHonourTheirOptions()
        {
            var program = await ProgramWithTwoResultsAsync();
            // NoTime on card 222 keeps that runner out of the plain list until IncludeNoTime is
            // set.
            program.Get<IResultsService>().UpdateStatus(program.Get<IPersonService>().Find(222).Single().Id, Result.ResultStatus.NoTime);
            var settings = new ResultWriteSettings { Type = ResultWriteSettings.ResultType.Final, File = ResultWriteSettings.FileType.Text };
            string Write() => program.Get<ICreateResultsWriters>().Create(settings).WriteResults(
                program.Get<IWorkplaceService>().GetCourses().Where(c => c.Editable), new Competition(), settings);

            // The same settings are written three times. Options set for the second write stay on,
            // so the CSV also has first-name-first and NoTime results.
            var plain = Write();
            settings.IncludeNoTime = true;
            settings.FirstNameFirst = true;
            var withOptions = Write();
            settings.File = ResultWriteSettings.FileType.Csv;
            settings.CsvDelimiter = "|";
            var csv = Write();

            Assert.Contains("Aino Rastas", plain);
            Assert.DoesNotContain("Nopea", plain);
            // With FirstNameFirst, the stored two-word name is expected with its words swapped.
            Assert.Contains("Rastas Aino", withOptions);
            Assert.Contains("Nopea", withOptions);
            // The fields run course, a 0 field, name, card, position and then the time as H:MM:SS,
            // so 200 seconds gives 0:03:20.
            Assert.Contains("Course A|0|Rastas Aino|12345|1|0:03:20|", csv);
        }

        [Fact]
        public async Task IofXmlAndOGraphExportsHoldEachResult()
        {
            var program = await ProgramWithTwoResultsAsync();
            // Both are empty temp files that the exports are expected to fill.
            var (xml, applet) = (Path.GetTempFileName(), Path.GetTempFileName());

            Assert.True(await program.Get<IExportService>().ExportAsIofXmlAsync(xml));
            Assert.True(await program.Get<IExportService>().ExportAsOGraphAppletAsync(applet));

            var results = XDocument.Load(xml).Descendants().Where(e => e.Name.LocalName == "PersonResult").ToList();
            Assert.Equal(2, results.Count);
            // The IOF result of card 222 carries its time as the number 150.
            Assert.Contains(results, r => r.Value.Contains("Nopea") && r.Value.Contains("150"));
            Assert.Contains("Rastas", File.ReadAllText(applet));
            // The applet file separates fields with |, and card 222 comes first with position 1.
            Assert.Contains("1|Bertta Nopea|", File.ReadAllText(applet));
            // A path below an existing file cannot be written to, and the export reports this by
            // returning false instead of throwing.
            Assert.False(await program.Get<IExportService>().ExportAsIofXmlAsync(Path.Combine(xml, "no", "such")));
        }

        [Fact]
        public async Task PressResultsSeparateNamesAndEndEachCourseWithAFullStop()
        {
            var program = await ProgramWithTwoResultsAsync();
            var settings = new ResultWriteSettings { Type = ResultWriteSettings.ResultType.Press, File = ResultWriteSettings.FileType.Text };
            // WriteWith sets both runners to the given status before writing, so each call
            // replaces the statuses of the one before. Trim drops trailing white space so the
            // patterns can anchor at the final full stop.
            string WriteWith(Result.ResultStatus status)
            {
                foreach (var card in new[] { 12345, 222 })
                    program.Get<IResultsService>().UpdateStatus(program.Get<IPersonService>().Find(card).Single().Id, status);
                return program.Get<ICreateResultsWriters>().Create(settings).WriteResults(
                    program.Get<IWorkplaceService>().GetCourses().Where(c => c.Editable), new Competition(), settings).Trim();
            }

            var disqualified = WriteWith(Result.ResultStatus.Disqualified);
            // The pattern requires three counts, 2, 0 and 2, in parentheses and then a label.
            // After that come both names in either order, separated by a comma and a space and
            // closed by a full stop.
            Assert.Matches(@"\(\w+ 2, \w+ 0, \w+ 2\) \w+: (Aino Rastas, Bertta Nopea|Bertta Nopea, Aino Rastas)\.$", disqualified);
            // When neither runner started, the last count, labelled DSQ, drops to 0.
            Assert.EndsWith("0, DSQ 0)", WriteWith(Result.ResultStatus.DidNotStart));
        }

        [Fact]
        public async Task HtmlListsShowMarkupCharactersOfNamesAsText()
        {
            var program = await ProgramWithTwoResultsAsync();
            // The third competitor's name contains an ampersand. Its reading of 80, 170 and 180
            // gives it a result on the same course.
            await program.Get<IPersonService>().AddPersonToCourseAsync(new Person { Name = "Kallio & Kivi", Club = "Club B", Card = 333 }, program.Course);
            await ReadCardAsync(program, 333, ("31", 80), ("32", 170), ("250", 180));
            var settings = new ResultWriteSettings { File = ResultWriteSettings.FileType.Html };
            string Write(ResultWriteSettings.ResultType type)
            {
                settings.Type = type;
                return program.Get<ICreateResultsWriters>().Create(settings).WriteResults(
                    program.Get<IWorkplaceService>().GetCourses().Where(c => c.Editable), new Competition(), settings);
            }

            // Both the split and the final HTML must show & as &amp;. Write changes Type on the
            // shared settings between the two calls.
            foreach (var html in new[] { Write(ResultWriteSettings.ResultType.Split), Write(ResultWriteSettings.ResultType.Final) })
                Assert.Contains("Kallio &amp; Kivi", html);
        }

        [Fact]
        public async Task SplitTimesOfARunnerWithAStartTimeAndNoReaderPunchAreCalculated()
        {
            var program = await TestProgram.StartAsync();
            // The course has only 31 and 32. This reading has no 250 punch, and 33 is not a course
            // control.
            await ReadCardAsync(program, 12345, ("31", 100), ("32", 200), ("33", 250));
            var results = program.Get<IResultsService>();
            var runner = (await results.LoadResultsAsync()).Single();
            // The start time is set on the listed result and written back before the course is
            // fetched.
            runner.StartTime = "10:00:00";
            results.UpdateResult(runner);
            var course = program.Get<IWorkplaceService>().GetCourses().Single(c => c.Results.Any());

            var line = program.Get<ISplitTimesCalculator>().CalculateSplitTimesForCourse(course).Single();

            // The split totals equal the raw punch times 100 and 200, one per course control, so
            // the 33 punch adds no entry.
            Assert.Equal(new[] { 100, 200 }, line.SplitResults.Select(r => r.TotalTime));
        }

        [Fact]
        public async Task ResultsAreEditedShownWithSplitsAndDeleted()
        {
            var program = await ProgramWithTwoResultsAsync();
            var results = program.Get<IResultsService>();
            var id = program.Get<IPersonService>().Find(12345).Single().Id;

            // 1:40 is 100 seconds. Card 222 is disqualified next, so the edited runner is expected
            // in first place.
            results.UpdateResultTime(id, "1:40");
            results.UpdateStatus(program.Get<IPersonService>().Find(222).Single().Id, Result.ResultStatus.Disqualified);
            var listed = (await results.LoadResultsAsync()).ToList();
            var splits = results.GetSplitTimeData(id);

            Assert.Equal((1, "0:01:40"), (listed.Single(p => p.Id == id).Position, listed.Single(p => p.Id == id).ResultTime));
            Assert.Equal(Result.ResultStatus.Disqualified, listed.Single(p => p.Card == 222).ResultStatus);
            // Only the course controls 31 and 32 are listed, and the 250 punch does not appear
            // among the punches.
            Assert.Equal("31,32", splits.CourseControls);
            Assert.Equal(new[] { "31", "32" }, splits.Punches.Select(p => p.PunchCode));
            // A time that does not parse throws ArgumentException.
            Assert.Throws<ArgumentException>(() => results.UpdateResultTime(id, "soon"));
            await results.DeleteResultAsync(listed.Single(p => p.Id == id));
            Assert.Single(await results.LoadResultsAsync());
        }

        [Fact]
        public async Task ManualResultIsStoredAndListed()
        {
            var program = await TestProgram.StartAsync();
            var window = program.Get<NewResultWindowViewModel>();
            // The window is opened with only a course name and must report success before its
            // fields are filled in.
            Assert.True(await window.ShowAsync(null, null, program.Course.Name));
            window.SelectedCompetitor.Name = "Manu Aali";
            window.SelectedCompetitor.LoanCard = true;
            // 45:07 is stored as 45 × 60 + 7 = 2707 seconds.
            window.ResultTime = "45:07";
            window.SelectedStatus = Result.ResultStatus.Valid;

            Assert.True(await window.SaveAsync());

            var listed = (await program.Get<IResultsService>().LoadResultsAsync()).Single(p => p.Name == "Manu Aali");
            Assert.Equal((Result.ResultStatus?)Result.ResultStatus.Valid, listed.ResultStatus);
            Assert.Equal(2707, listed.Result);
            // Notifying the stored result of a loan-card competitor must give exactly one warning,
            // the LoanCard text in upper case.
            program.Get<IResultNotifierService>().NotifyNewResult(program.Get<IResultsService>().GetPersonResult(listed.Id));
            Assert.Equal(Properties.Resources.LoanCard.ToUpper(), Assert.Single(program.Notifier.Warnings));
        }
    }
}

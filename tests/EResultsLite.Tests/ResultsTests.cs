/*
 * Unit tests on the ranking and split calculators, the result writers, the workplace serializers
 * and TimeHelper, built mostly from hand-made model objects. Two tests start a TestProgram
 * instead, for start-time changes in the results service and for the new-result window.
 * NewCompetitor, NewResult and NewCourse build the fixtures: competitors on card 1234, manual
 * results stamped at noon today, and courses whose controls are numbered from 1 with each code as
 * the only accepted one. Courses are assembled by chaining AddResult and AddCompetitor, and the
 * calculators are constructed directly, with the split calculator wrapped around a
 * ResultsCalculator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EResults.CardDataManagement.DataParser;
using EResults.UtilityClasses;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.ResultWriters;
using EResultsLite.Serializers.WorkplaceSerializer;
using EResultsLite.Services.Calculation;
using EResultsLite.Services.Interfaces;
using EResultsLite.Views.NewResultWindow;
using Prism.Events;
using Xunit;
using Course = EResultsLite.Common.Model.Course;
using Person = EResultsLite.DTO.Person;
using static EResultsLite.Common.Model.Result;

namespace EResultsLite.Tests
{
    public class ResultsTests
    {
        /// <summary>
        /// Each competitor gets a new Guid, so two with the same name or card still differ by Id.
        /// </summary>
        internal static Competitor NewCompetitor(string name, string club = "OK Testi") =>
            new Competitor(Guid.NewGuid(), name, club, 1234, false, false, false, null, null, null, null, null, null,
                Competitor.Type.Unknown, null, DateTime.Now);

        /// <summary>
        /// The punches keep their given order, and the raw text and Manual type are fixed for every
        /// fixture result.
        /// </summary>
        internal static CourseResult NewResult(Competitor competitor, ResultStatus status, int time, params (string, int)[] punches) =>
            new CourseResult(competitor, new Result(status, DateTime.Today.AddHours(12), time,
                punches.Select(p => new Punch(p.Item1, p.Item2)), "raw", ResultType.Manual));

        /// <summary>
        /// The i-th code becomes control i + 1. The course is always named A with length 4.2.
        /// </summary>
        internal static Course NewCourse(params string[] codes) =>
            new Course(Guid.NewGuid(), "A", 4.2, codes.Select((c, i) => new Control(i + 1, c, new List<string> { c })).ToList(), 1);

        [Fact]
        public void ResultsAreRankedWithSharedPlacesAndRejectedLast()
        {
            // The input order is deliberately mixed: a DNF with the fastest time, two valid
            // runners tied at 120, and the winner at 100 in the middle.
            var persons = new[] { ("D", ResultStatus.DidNotFinish, 90), ("C", ResultStatus.Valid, 130), ("A", ResultStatus.Valid, 100),
                                  ("B1", ResultStatus.Valid, 120), ("B2", ResultStatus.Valid, 120) }
                .Select(p => new Person(NewCompetitor(p.Item1), "A", p.Item2, p.Item3)).ToList();

            // CalculateResults reorders the list in place, and the assertions read that same list
            // after the call.
            new ResultsCalculator().CalculateResults(persons);

            Assert.Equal(new[] { "A", "B", "B", "C", "D" }, persons.Select(p => p.Name.Substring(0, 1)));
            // B1 and B2 tie at 120 and share place 2, so C is fourth, not third. The DNF runner
            // gets 99999 despite its time of 90.
            Assert.Equal(new[] { 1, 2, 2, 4, 99999 }, persons.Select(p => p.Position));
            // The differences are taken from the winner's 100: 120 gives +0:20 and 130 gives
            // +0:30. The winner and the rejected runner get an empty string.
            Assert.Equal(new[] { "", "+0:20", "+0:20", "+0:30", "" }, persons.Select(p => p.TimeDiff));
        }

        [Fact]
        public void SplitTimesMatchPunchesToControlsInOrder()
        {
            var competitor = NewCompetitor("Aino");
            // Punch 45 is not on the course, and control 33 is never punched.
            var course = NewCourse("31", "32", "33")
                .AddResult(NewResult(competitor, ResultStatus.MissingPunch, 400, ("31", 100), ("45", 150), ("32", 200), ("250", 400)));

            var splits = new SplitTimesCalculator(new ResultsCalculator()).CalculateSplitTimesForCompetitor(competitor.Id, course).ToList();

            // Entries follow the punch order: 31 Ok, 45 Extra, 32 Ok, then 33 Missing. The 250
            // punch makes no entry.
            Assert.Equal(new[] { PunchInfo.SplitType.Ok, PunchInfo.SplitType.Extra, PunchInfo.SplitType.Ok, PunchInfo.SplitType.Missing },
                splits.Select(s => s.Type));
            // PunchTime is the leg from the previous punch, extra punches included: 100, then 150
            // − 100 = 50, then 200 − 150 = 50. ResultTime at 32 is the running total, 200.
            Assert.Equal(new[] { 100, 50, 50 }, splits.Take(3).Select(s => s.PunchTime));
            Assert.Equal(200, splits[2].ResultTime);
        }

        [Fact]
        public void CourseSplitsRankEachLegAndTheTotalSeparately()
        {
            var fast = NewCompetitor("Fast");
            var slow = NewCompetitor("Slow");
            // Slow wins leg 1 with 100 against 200. Fast wins the 31→32 leg with 50 against 200
            // and leads at 32 with 250 against 300.
            var course = NewCourse("31", "32")
                .AddResult(NewResult(fast, ResultStatus.Valid, 300, ("31", 200), ("32", 250), ("250", 300)))
                .AddResult(NewResult(slow, ResultStatus.Valid, 310, ("31", 100), ("32", 300), ("250", 310)));

            var lines = new SplitTimesCalculator(new ResultsCalculator()).CalculateSplitTimesForCourse(course).ToList();

            var slowLeg1 = lines.Single(l => l.Person.Name == "Slow").SplitResults.First();
            // If the finish leg were the last entry, slow's 10 seconds would beat fast's 50. The
            // expected (1, 1) therefore holds for the 31→32 leg.
            var fastLeg2 = lines.Single(l => l.Person.Name == "Fast").SplitResults.Last();
            Assert.Equal((1, 1), (slowLeg1.SplitPosition, slowLeg1.TotalPosition));
            Assert.Equal((1, 1), (fastLeg2.SplitPosition, fastLeg2.TotalPosition));
            // Overall places come from the final times 300 and 310.
            Assert.Equal(1, lines.Single(l => l.Person.Name == "Fast").Person.Position);
        }

        [Fact]
        public void FinalResultsListPlacesNamesAndClubs()
        {
            // The slower runner is added first, so the order in the list must come from the times
            // 150 and 200. 150 seconds prints as 2:30.
            var course = NewCourse("31")
                .AddResult(NewResult(NewCompetitor("Second Runner", "Club B"), ResultStatus.Valid, 200, ("31", 100)))
                .AddResult(NewResult(NewCompetitor("First Runner", "Club A"), ResultStatus.Valid, 150, ("31", 100)));
            var settings = new ResultWriteSettings { Type = ResultWriteSettings.ResultType.Final, File = ResultWriteSettings.FileType.Text,
                IncludeClubInformation = true, CsvDelimiter = ";" };

            var factory = new ResultsWriterFactory(new ResultsCalculator(), new SplitTimesCalculator(new ResultsCalculator()));
            var text = factory.Create(settings).WriteResults(new[] { course }, new Competition { Name = "Test" }, settings);

            Assert.True(text.IndexOf("First Runner") < text.IndexOf("Second Runner"));
            Assert.Contains("Club A", text);
            Assert.Contains("2:30", text);

            // The same factory writes again with clubs switched off.
            settings.IncludeClubInformation = false;
            Assert.DoesNotContain("Club A", factory.Create(settings).WriteResults(new[] { course }, new Competition(), settings));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task WorkplaceFileKeepsCoursesCompetitorsAndResults(bool xml)
        {
            var path = Path.GetTempFileName();
            // The course holds one waiting competitor without a result, one valid result with two
            // punches, and one disqualified result with time 0 and no punches.
            var course = NewCourse("31", "32").AddCompetitor(NewCompetitor("Waiting"))
                .AddResult(NewResult(NewCompetitor("Done"), ResultStatus.Valid, 300, ("31", 100), ("32", 200)))
                .AddResult(NewResult(NewCompetitor("Out"), ResultStatus.Disqualified, 0));
            // The theory runs once with the XML serializer and once with the JSON serializer on
            // the same temp path.
            WorkplaceSerializerBase serializer = xml
                ? new XmlWorkplaceSerializer(path, new NullLogger())
                : new JsonWorkplaceSerializer(path, new NullLogger());

            serializer.SaveWorkplace(new List<Course> { course }, new Competition { Name = "Cup" });
            // A file written while a disqualified result had a value of its own still reads.
            File.WriteAllText(path, File.ReadAllText(path).Replace(">MissingPunch<", ">Disqualified<").Replace("\"Status\":1", "\"Status\":4"));
            var (competition, courses) = await serializer.LoadWorkplaceAsync();

            Assert.Equal("Cup", competition.Name);
            var loaded = Assert.Single(courses);
            // Competitors who have results load into Results only, so Competitors holds just the
            // waiting one.
            Assert.Equal("Waiting", Assert.Single(loaded.Competitors).Name);
            Assert.Equal(ResultStatus.Disqualified, loaded.Results.Single(r => r.Competitor.Name == "Out").Result.Status);
            var result = loaded.Results.Single(r => r.Competitor.Name == "Done");
            Assert.Equal(new[] { "31", "32" }, result.Result.Punches.Select(p => p.PunchCode));
            Assert.Equal(2, loaded.Controls.Count);
        }

        [Fact]
        public async Task ChangingTheStartTimeTimesTheCardFromIt()
        {
            var program = await TestProgram.StartAsync();
            var results = program.Get<IResultsService>();
            // The parsed card line is filed for the default runner on card 12345.
            var card = CardDataParserFactory.CreateParser(CardReaderType.SportIdent).Parse("E,0,0,\"12345\",0,10:30:30,0,0,0,31,600,32,1200,250,1230");
            Assert.True(await results.NewResultAsync(card, program.Get<IPersonService>().Find(12345).Single(), program.Course));
            var listed = Assert.Single(await results.LoadResultsAsync());
            listed.StartTime = "10:00:00";

            // UpdateStartTime re-times the stored result from the new start. The expected time is
            // 1800 seconds, which is 30:00.
            results.UpdateStartTime(listed);

            Assert.Equal(1800, results.GetPersonResult(listed.Id).Result.Time);
        }

        [Fact]
        public async Task NewResultWindowStaysOpenWhenTheSaveFails()
        {
            var program = await TestProgram.StartAsync();
            // All the real services are used except IResultsService, which is replaced by a proxy
            // that fails every call.
            var window = new NewResultWindowViewModel(program.Get<IPersonService>(), program.Get<IPersonRegisterService>(),
                program.Get<ICoursesService>(), DispatchProxy.Create<IResultsService, FailingResults>(), program.Get<IResultNotifierService>(),
                program.Notifier, program.Get<IEventAggregator>(), program.Get<ICourseMatchingService>(), new NullLogger());
            Assert.True(await window.ShowAsync(null, null, program.Course.Name));
            window.SelectedCompetitor.Name = "Manu Aali";
            window.ResultTime = "45:07";

            // The store failure reaches SaveAsync, which must return false and report
            // UnexpectedError through the notifier instead of throwing.
            Assert.False(await window.SaveAsync());
            Assert.Contains(Properties.Resources.UnexpectedError, program.Notifier.Errors);
        }

        /// <summary>A results store that fails every call.</summary>
        public class FailingResults : DispatchProxy
        {
            /// <summary>
            /// DispatchProxy sends each member call on the proxied IResultsService here, so each
            /// one throws IOException.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new IOException("store unavailable");
        }

        [Fact]
        public void ResultTimesAreReadAndWrittenAsHoursMinutesAndSeconds()
        {
            // 1 × 3600 + 2 × 60 + 3 = 3723. 45.07 is read as minutes and seconds with a dot: 45 ×
            // 60 + 7 = 2707.
            Assert.Equal(3723, TimeHelper.ToResultTime("1:02:03"));
            Assert.Equal(2707, TimeHelper.ToResultTime("45.07"));
            // 1:2 and abc give null rather than a time.
            Assert.Null(TimeHelper.ToResultTime("1:2"));
            Assert.Null(TimeHelper.ToResultTime("abc"));
            Assert.Equal("1:02:03", TimeHelper.TimeToString(3723));
            // 125 seconds prints as 02.05, with two-digit minutes and the given dot separator.
            Assert.Equal("02.05", TimeHelper.TimeToString(125, false, "."));
        }
    }
}

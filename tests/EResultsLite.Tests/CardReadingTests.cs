/*
 * Drives card reading through a started test program. A simulated card is published as a
 * SportIdent read, matched to its runner and scored on the program's course. Choosing an Emit
 * reader, whose device library opens no device, is reported as not connected, with a start-failed
 * notice. The simulator keeps the times of its punches and publishes nothing for a mistyped one.
 * The menu still loads its settings when the saved COM port does not exist.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EResults.CardDataManagement.DataParser;
using EResults.CardDataManagement.Model;
using EResultsLite.Common.Model;
using EResultsLite.DTO;
using EResultsLite.Events;
using EResultsLite.Services.Interfaces;
using EResultsLite.Views.CardReaderSimulatorWindow;
using EResultsLite.Views.MenuView;
using Prism.Events;
using Xunit;

namespace EResultsLite.Tests
{
    public class CardReadingTests
    {
        /// <summary>
        /// Punches are code and time pairs. The first case has 31, 45, 32 and 250 and expects a
        /// valid result of 200, the time given to 32. The second leaves out 45 and 32 and expects
        /// MissingPunch with time 0.
        /// </summary>
        [Theory]
        [InlineData("31,100,45,150,32,200,250,300", Result.ResultStatus.Valid, 200)]
        [InlineData("31,100,250,300", Result.ResultStatus.MissingPunch, 0)]
        public async Task SimulatedCardGivesTheRunnerAResultOnTheirCourse(string punches, Result.ResultStatus status, int time)
        {
            var program = await TestProgram.StartAsync();
            CardData read = null;
            // The default PublisherThread option runs the handler inside Publish, so read can be
            // checked right after Execute without waiting.
            program.Get<IEventAggregator>().GetEvent<CardReadEvent>().Subscribe(d => read = d);
            var simulator = new CardReaderSimulatorWindowViewModel(program.Get<IEventAggregator>()) { CardNo = 12345, Punches = punches };

            simulator.PunchCommand.Execute();

            Assert.Equal(CardReaderType.SportIdent, read.CardType);
            // The test program's person register is expected to hold exactly one person with the
            // simulated card number.
            var person = Assert.Single(program.Get<IPersonService>().Find(read.CardNo));
            Assert.True(await program.Get<IResultsService>().NewResultAsync(read, person, program.Course));
            var result = program.Get<IResultsService>().GetPersonResult(person.Id).Result;
            Assert.Equal(status, result.Status);
            Assert.Equal(time, result.Time);
        }

        [Theory]
        [InlineData(CardReaderTypeUi.Emit250)]
        [InlineData(CardReaderTypeUi.EmitMtr)]
        public async Task ReaderWithoutDeviceIsReportedAsNotStarted(CardReaderTypeUi type)
        {
            var program = await TestProgram.StartAsync();
            var status = new TaskCompletionSource<CardReaderStatusChangedEventArgs>();
            program.Get<IEventAggregator>().GetEvent<CardReaderStatusChangedEvent>().Subscribe(s => status.TrySetResult(s));
            // Resolved only so the card reader service exists and can act on the type change
            // below.
            program.Get<ICardReaderService>();

            program.Get<ICardReaderSettingsService>().SetCardReaderType(type);

            // The first status event must report not connected within ten seconds; WaitAsync
            // throws a TimeoutException if no event comes.
            Assert.False((await status.Task.WaitAsync(TimeSpan.FromSeconds(10))).Connected);
            Assert.Contains(Properties.Resources.CardReaderStartFailed, program.Notifier.Infos);
        }
    
        [Fact]
        public void SimulatedCardKeepsItsPunchesAndAMistypedTimeIsNotPublished()
        {
            // A bare aggregator with no test program, so only what the simulator itself publishes
            // is checked.
            var events = new EventAggregator();
            var read = new System.Collections.Generic.List<CardData>();
            // read.Add is a delegate on the list itself, which the local keeps alive, so the
            // weakly held subscription is not collected.
            events.GetEvent<CardReadEvent>().Subscribe(read.Add);
            var simulator = new CardReaderSimulatorWindowViewModel(events) { CardNo = 1, Punches = "31,100,250,300" };

            simulator.PunchCommand.Execute();
            // 1x0 is not a number, so this second press must publish nothing.
            simulator.Punches = "31,1x0";
            simulator.PunchCommand.Execute();

            // Only the first card arrives, carrying the times 100 and 300 from its pairs.
            Assert.Equal(new[] { 100, 300 }, Assert.Single(read).Punches.Select(p => p.Time));
        }

        [Fact]
        public async Task MenuLoadsItsSettingsWhenTheSavedPortIsAbsent()
        {
            var program = await TestProgram.StartAsync();
            var menu = program.Get<MenuViewViewModel>();
            // Set between creating the menu and the load event, so the load reads port 250.
            Properties.Settings.Default.CardReaderComPort = 250;

            program.Get<IEventAggregator>().GetEvent<CompetitionLoadedEvent>().Publish(string.Empty);
            // TestWait polls until the menu allows editing, which the test takes as the end of
            // loading.
            await TestWait.UntilAsync(() => menu.AllowEdit);

            Assert.Equal(250, menu.SelectedComPort.Port);
            Assert.DoesNotContain(Properties.Resources.UnexpectedError, program.Notifier.Errors);
        }
}
}

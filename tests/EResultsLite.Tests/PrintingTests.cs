/*
 * Drives the results printer service through a started TestProgram. ProgramWithResultAsync stores
 * a result for card 12345 on the program's course; the service is then given a printer and, in the
 * theory, a print trigger, after which events are published and what the printer received is
 * checked. RecordingPrinter keeps each call's argument, or the string "test" for a test print, in
 * call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EResults.CardDataManagement.DataParser;
using EResultsLite.Events;
using EResultsLite.PluginInterfaces;
using EResultsLite.Services;
using EResultsLite.Services.Interfaces;
using Prism.Events;
using Xunit;

namespace EResultsLite.Tests
{
    internal class RecordingPrinter : IResultsPrinter
    {
        public List<object> Printed { get; } = new List<object>();
        public string PrinterName => "Recording";
        public void PrintCardData(CardData data) => Printed.Add(data);
        public void PrintResults(Results results) => Printed.Add(results);
        public void PrintTestPrint() => Printed.Add("test");
    }

    public class PrintingTests
    {
        private static async Task<(TestProgram, Guid)> ProgramWithResultAsync()
        {
            var program = await TestProgram.StartAsync();
            // A SportIdent read of card 12345 with punches on controls 31, 32 and 250 at 100, 200
            // and 300 seconds.
            var card = new EResults.CardDataManagement.Model.CardData { CardNo = 12345, CardType = CardReaderType.SportIdent, CardReadTime = DateTime.Now,
                Punches = new[] { ("31", 100), ("32", 200), ("250", 300) }.Select(p => new EResults.CardDataManagement.Model.Punch { Code = p.Item1, Time = p.Item2 }).ToList() };
            // The program is expected to hold exactly one person with card 12345; the result is
            // stored for that person.
            var person = program.Get<IPersonService>().Find(12345).Single();
            Assert.True(await program.Get<IResultsService>().NewResultAsync(card, person, program.Course));
            return (program, person.Id);
        }

        /// <summary>
        /// Publishes, in order, a card read, a new result for the person and a test print request,
        /// so every trigger sees all three events and the theory can tell which one it printed on.
        /// </summary>
        private static void Publish(IEventAggregator events, Guid personId)
        {
            events.GetEvent<CardReadResultEvent>().Publish(new EResults.CardDataManagement.Model.CardData { CardNo = 12345,
                Punches = new List<EResults.CardDataManagement.Model.Punch> { new EResults.CardDataManagement.Model.Punch { Code = "31", Time = 100 } } });
            events.GetEvent<NewResultDataEvent>().Publish(personId);
            events.GetEvent<PrintTestPrintEvent>().Publish(string.Empty);
        }

        [Theory]
        [InlineData(SettingsService.PrintTrigger.AtPunch, typeof(CardData))]
        [InlineData(SettingsService.PrintTrigger.AfterResults, typeof(Results))]
        [InlineData(SettingsService.PrintTrigger.Manual, null)]
        public async Task SelectedPrinterPrintsWhatItsTriggerSays(SettingsService.PrintTrigger trigger, Type printed)
        {
            var (program, personId) = await ProgramWithResultAsync();
            var printer = new RecordingPrinter();
            var service = program.Get<IResultsPrinterService>();
            service.SelectPrinter(printer);
            program.Get<ISettingsService>().SetPrintTrigger(trigger);

            Publish(program.Get<IEventAggregator>(), personId);
            // A fixed wait instead of polling, since with the Manual trigger nothing beyond the
            // test print arrives and there is nothing further to wait for.
            await Task.Delay(500);

            // The test print is always printed; AtPunch and AfterResults each add one more item,
            // Manual none.
            Assert.Equal(printed == null ? 1 : 2, printer.Printed.Count);
            Assert.Contains("test", printer.Printed);
            if (printed != null)
            {
                // The item that is not the test print must be card data for AtPunch and results
                // for AfterResults.
                Assert.IsType(printed, printer.Printed.Single(p => !"test".Equals(p)));
            }
        }

        [Fact]
        public async Task ManualPrintHandsTheResultToThePrinterAndReportsAFailedPrint()
        {
            var (program, personId) = await ProgramWithResultAsync();
            var service = program.Get<IResultsPrinterService>();
            // The printer loaded from the plugins folder; printing to it is expected to fail and
            // be reported.
            var receiptPrinter = (await service.GetPrintersAsync()).Single(p => p.PrinterName.Contains("Brother"));
            service.SelectPrinter(receiptPrinter);

            program.Get<IEventAggregator>().GetEvent<ManualResultsPrintEvent>().Publish(personId);
            await TestWait.UntilAsync(() => program.Notifier.Errors.Count > 0);

            // Exactly one error, the PrintingFailed resource text.
            Assert.Equal(Properties.Resources.PrintingFailed, Assert.Single(program.Notifier.Errors));

            var printer = new RecordingPrinter();
            service.SelectPrinter(printer);
            program.Get<IEventAggregator>().GetEvent<ManualResultsPrintEvent>().Publish(personId);
            await TestWait.UntilAsync(() => printer.Printed.Count > 0);

            var results = Assert.IsType<Results>(Assert.Single(printer.Printed));
            // Only one result exists, so the person is first; the expected result time is 200
            // seconds with status Ok.
            Assert.Equal(("Aino Rastas", "OK Testi", 1, TimeSpan.FromSeconds(200), Status.Ok), (results.Name, results.Club, results.Position, results.ResultTime.Value, results.Status));
            // Each of the three splits is expected to be 100 seconds.
            Assert.Equal(new[] { 100, 100, 100 }, results.SplitTimes.Select(s => (int)s.SplitTime.TotalSeconds));
        }
    }
}

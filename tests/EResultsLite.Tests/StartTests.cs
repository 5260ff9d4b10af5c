/*
 * Checks the program's container as a whole: every interface registration made by RegisterServices
 * must resolve and the background services must start. A second CompetitionLoadedEvent must leave
 * the menu's printer list equal to the service's list, so the list must not be duplicated.
 */
using System.Linq;
using System.Threading.Tasks;
using EResultsLite.Common;
using EResultsLite.Events;
using EResultsLite.Services.Interfaces;
using EResultsLite.Views.MenuView;
using Prism.Events;
using Microsoft.Practices.Unity;
using Xunit;

namespace EResultsLite.Tests
{
    public class StartTests
    {
        [Fact]
        public void ContainerResolvesEveryRegisteredService()
        {
            var container = new UnityContainer();
            // INotifierService is supplied by the test before RegisterServices runs.
            container.RegisterInstance<INotifierService>(new NullNotifier());
            ContainerSetup.RegisterServices(container);

            var services = container.Registrations.Where(r => r.RegisteredType.IsInterface).ToList();
            Assert.True(services.Count > 30);
            foreach (var service in services)
            {
                Assert.NotNull(container.Resolve(service.RegisteredType, service.Name));
            }
            ContainerSetup.StartBackgroundServices(container);
        }

        [Fact]
        public async Task MenuListsEachPrinterOnceAfterASecondCompetitionIsLoaded()
        {
            var program = await TestProgram.StartAsync();
            var menu = program.Get<MenuViewViewModel>();
            for (var i = 0; i < 2; i++)
            {
                // AllowEdit is cleared before each publish, and the wait ends when the menu sets
                // it again, so each load is handled before the next one.
                menu.AllowEdit = false;
                program.Get<IEventAggregator>().GetEvent<CompetitionLoadedEvent>().Publish(string.Empty);
                await TestWait.UntilAsync(() => menu.AllowEdit);
            }

            Assert.Equal(await program.Get<IResultsPrinterService>().GetPrintersAsync(), menu.ResultsPrinters);
        }
    }
}

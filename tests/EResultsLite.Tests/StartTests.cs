using System.Linq;
using EResultsLite.Common;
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
    }
}

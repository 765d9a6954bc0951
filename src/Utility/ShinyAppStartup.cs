/*
 * Configures Shiny's dependency injection at startup, registering its Bluetooth LE client
 * services.
 */
using Microsoft.Extensions.DependencyInjection;
using Shiny;

namespace DebtCollectionApp.Utility
{
    public class ShinyAppStartup : ShinyStartup
    {
        public ShinyAppStartup()
        {
        }

        public override void ConfigureServices(IServiceCollection services)
        {
            services.UseBleClient();
        }
    }
}

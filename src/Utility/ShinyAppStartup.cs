using Shiny;

namespace DebtCollectionApp.Utility
{
    public class ShinyAppStartup : ShinyStartup
    {
        public ShinyAppStartup()
        {
        }
    }
}

using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Log;

namespace APIUpdater.Framework.Core
{
    /// <summary>
    /// What the steps of one update share: the configuration, where to log and how the update went.
    /// </summary>
    public class APIUpdaterContext
    {
        public APIUpdaterContext(IConfigurationProvider configuration)
        {
            Configuration = configuration;
        }

        public IConfigurationProvider Configuration { get; private set; }

        public ConsoleUpdateListener Listener { get; set; }

        public APIUpdaterState State { get; set; }
    }
}

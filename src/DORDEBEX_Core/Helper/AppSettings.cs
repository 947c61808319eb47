using Microsoft.Extensions.Configuration;

namespace DORDEBEX_Core.Helper
{
    public static class AppSettings
    {
        /// <summary>
        /// The program's configuration (appsettings.json, environment, command line), set at start.
        /// </summary>
        public static IConfiguration Configuration { get; set; }
    }
}

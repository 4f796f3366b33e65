/*
 * Holds seven settable strings about the current environment: the user, both languages, the CAD
 * destination, and the provider, data source and catalog of the database.
 */
namespace IXVANOR.Cam.DataService.Contracts
{
    /// <summary>
    /// Meta data of the current mapping environment.
    /// </summary>
    public class SystemInfo
    {
        public string UserId { get; set; }

        public string Language { get; set; }

        public string DataLanguage { get; set; }

        public string CadDestination { get; set; }

        public string ProviderName { get; set; }

        public string DataSource { get; set; }

        /// <summary>
        /// The example prints DataSource and InitialCatalog joined by a slash.
        /// </summary>
        public string InitialCatalog { get; set; }
    }
}

namespace Bridatec.Services
{
    /// <summary>
    /// Contract for first-run setup: sample connections, sample reports and completion.
    /// </summary>
    public interface ISetupService
    {
        /// <summary>
        /// setup sample connections : Sets up the sample connection for the first time
        /// </summary>
        Task<bool> SetupSampleConnections();

        /// <summary>
        /// setup sample reports : Sets up the sample reports for the first time
        /// </summary>
        Task<bool> SetupSampleReports(Guid? tenantId = null, Guid? outsampleDataConnectionId = null, Guid? outsampleAiConnectionId = null);

        /// <summary>
        /// end setup : last touch for the setup event
        /// </summary>
        Task<bool> CompleteSetup(Guid? countryId = null);

        /// <summary>
        /// Checks if Bridatec has been initiallized.
        /// </summary>
        Task<bool> IsSetup();
    }
}

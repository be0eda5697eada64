/*
 * Supplies fixed plugin settings through IGeneralConstantsService. The module id and release
 * version come from the public constants, so code reading either the constant or the property gets
 * the same value. Every other setting is a literal that does not change at run time.
 */
using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        public const int PluginLicense = 21016318;
        public const string Version = "0.1.1.26";
		public int PluginLicenseModuleId { get; } = PluginLicense;
		public string IikoUserPin { get; } = "YOUR_USER_PIN";
		public string ReleaseVersion { get; } = Version;
        public string SentryDsn { get; } = "https://YOUR_SENTRY_KEY@sentry.example/94";
        public string ElkUrl => "https://logs.example";
        public string ProjectName { get; } = "iiko-dejavoo";
        public string ReleaseType => "dev";
    }
}

/*
 * Read-only activity type, package and package version strings for telemetry.
 */
namespace UiPath.Shared.Telemetry.Contracts
{
    internal interface IActivityTelemetryData
    {
        string ActivityType { get; }
        string ActivityPackage { get; }
        string ActivityPackageVersion { get; }
    }
}

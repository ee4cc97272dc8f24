/*
 * Read-only details identifying an activity's type, package and package version.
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

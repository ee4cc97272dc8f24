/*
 * Holds shared names, timeouts and paths for the terminal host process. Mutex and endpoint names
 * append a process id to a fixed prefix, so each host process gets its own pair; process 1234, for
 * example, gets a mutex name ending in _Mutex_1234.
 */
using System;
using UiPath.Terminal.Properties;

namespace UiPath.Terminal.Service
{
    public static class ServiceConfig
    {
        private const string ServiceHostEndpointAddressPrefix = "UiPath.Terminal.HostService_";
        private const string SyncMutexPrefix = "UiPath.Terminal_HostService_Mutex_";
        public static string GetSyncMutexName(int processId)
        {
            return SyncMutexPrefix + processId;
        }
        public static string GetServiceHostEndpointName(int processId)
        {
            return ServiceHostEndpointAddressPrefix + processId;
        }

        /// <summary>
        /// In milliseconds: 30 seconds to start, 5 seconds each to stop and disconnect.
        /// </summary>
        internal static readonly int DefaultStartTimeoutMS = 30000;
        internal static readonly int ServiceStopTimeoutMS = 5000;
        internal static readonly int DisconnectTimeoutMS = 5000;

        public const string ServiceHostProcess = "UiPath.Terminal.Host.exe";
        public const string ServiceHostProcessX64 = "UiPath.Terminal.Host.x64.exe";
        public const string UpFolder = "..";
        public const string HostPath = "host";
        public const string FrameworkPath = "net6.0-windows7.0";

        /// <summary>
        /// Read from application settings once, when the class is first used.
        /// </summary>
        public static readonly TimeSpan WcfSendTimeout = Settings.Default.WCFSendTimeout;
        public static readonly TimeSpan WcfReceiveTimeout = Settings.Default.WCFReceiveTimeout;
    }
}

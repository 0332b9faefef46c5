/*
 * Starts and stops this process's replication as the server endpoint over TCP sockets. A static
 * Started flag lets each call act only from the opposite state. Start registers the assemblies in
 * WiCenterDaemon.RadioAssemblies, so those must be loaded before it runs. Stop resets the endpoint
 * and IPC choices to Unknown.
 */
using System;

using TalriTro;

using TalriTro.Log;
using TalriTro.Replication;
using TalriTro.WiCenter.Core;

namespace TalriTro.WiCenterSDK
{
    static class Server
    {
        /// <summary>
        /// Given to EnablePersistentReplication as the base registry path for persistent values.
        /// </summary>
        const String BaseRegistryPath = "SOFTWARE\\TalriTro\\WiCenterService";

        static Boolean Started = false;

        public static Boolean Start()
        {
            if (!Started)
            {
                Logging.Add("WiCenterSDK Server is starting...", MessageLevel.Normal);

                ReplicationManager.RegisterEndPoint(ReplicationEndPoint.Server);
                ReplicationManager.RegisterIpcMethod(ReplicationIpc.TcpSocket);
                if (ReplicationManager.RegisterAssemblies(WiCenterDaemon.RadioAssemblies))
                {
                    ReplicationManager.EnablePersistentReplication(true, BaseRegistryPath);
                    if (ReplicationManager.StartReplication())
                    {
                        // Started is set only after StartReplication succeeds. If
                        // RegisterAssemblies fails, the method returns false with no log entry
                        // here.
                        Started = true;
                        Logging.Add("Server has successfully started replication", MessageLevel.Normal);
                        return true;
                    }
                    else
                        Logging.Add("Server failed to start replication - failed", MessageLevel.Error);

                }
            }
            else
                Logging.Add("WiCenterSDK Server cannot be started because it is already started...", MessageLevel.Warning);

            return false;
        }

        public static Boolean Stop()
        {
            // WiCenterDaemon.Start calls this even when Start failed here. In that case it only
            // logs a warning and returns false.
            if (Started)
            {
                Logging.Add("WiCenterSDK.Server is stoping...", Log.MessageLevel.Normal);

                ReplicationManager.StopReplication();
                ReplicationManager.RegisterEndPoint(ReplicationEndPoint.Unknown);
                ReplicationManager.RegisterIpcMethod(ReplicationIpc.Unknown);

                Started = false;
                return true;
            }
            else
                Logging.Add("WiCenterSDK.Server could not be stopped - it is not running.", MessageLevel.Warning);

            return false;
        }
    }
}

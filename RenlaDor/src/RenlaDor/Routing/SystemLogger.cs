/*
 * Writes diagnostics to the Windows Event Log under a single source, registering that source on
 * first use. LogException assembles a text block from the assembly version, the optional messages,
 * optional port-forward details and an optional exception, then writes it as an Error entry with
 * the caller's event id. LogInfo builds the same header and messages and writes an Information
 * entry with EventIdInfo. Any exception inside either method, including a failure to register the
 * source, is caught and sent to debug output, so neither method throws to its caller.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace RenlaDor.Routing
{
    public class SystemLogger
    {
        /// <summary>
        /// Used both as the event source name and as the log name when the source is created.
        /// </summary>
        public const string logSource = "Telrato Porthole";
        private const string logNameRemote = "Remote connection error";
        private const string logNameLocal = "Local connection error";
        private const string logNameInfo = "Information";

        /// <summary>
        /// Callers pass 10 or 11 to LogException as the event id; LogInfo always writes with 12.
        /// </summary>
        public const int EventIdLocalError = 10;
        public const int EventIdRemoteError = 11;
        public const int EventIdInfo = 12;

        public static void LogException(string customMessage, string message, System.Exception e, int EventId, DalmeTor.Messages.DevicePortAssociation association)
        {
            try
            {
                // Registering a source usually needs administrative rights; if it fails, the
                // exception lands in the outer catch and no entry is written.
                if (!EventLog.SourceExists(logSource)) EventLog.CreateEventSource(logSource, logSource);

                StringBuilder builder = new StringBuilder();

                string version = null;
                try
                {
                    version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                catch (Exception)
                {
                    version = "N/A";
                }
                // Every entry starts with this line, for example "Version:N/A" when reading the
                // version failed.
                builder.Append("Version:" + version + "\r\n");

                // Each null part is skipped; the custom message is followed by a dashed separator
                // line.
                if (customMessage != null)
                {
                    builder.Append(customMessage).Append("\r\n------------------\r\n");
                }
                if (message != null)
                {
                    builder.Append("\r\n\r\n").Append(message).Append("\r\n\r\n");
                }

                // association.Device must be non-null here, or the resulting exception goes to the
                // outer catch and the whole entry is lost.
                if (association != null)
                {
                    builder.Append("Forward:\r\n");
                    builder.Append("Local port: " + association.LocalPort + "\r\n");
                    builder.Append("Remote port: " + association.RemotePort + "\r\n");
                    builder.Append("Unrestricted : " + association.IsUnrestricted.ToString() + "\r\n");
                    builder.Append("Device name : " + association.Device.Name + "\r\n");
                    builder.Append("Device agent version : " + association.Device.AgentVersion + "\r\n");
                    builder.Append("Device serial : " + association.Device.Serial + "\r\n");
                    builder.Append("\r\n------------------\r\n");
                }
                if (e != null)
                {
                    // Exception message, a blank line, then the stack trace.
                    builder.Append(e.Message).Append("\r\n\r\n").Append(e.StackTrace);
                }

                EventLog.WriteEntry(logSource, builder.ToString(), EventLogEntryType.Error, EventId);
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        public static void LogInfo(string customMessage, string message)
        {
            try
            {
                // Same source check as LogException, with the same outcome if registration fails.
                if (!EventLog.SourceExists(logSource)) EventLog.CreateEventSource(logSource, logSource);

                StringBuilder builder = new StringBuilder();

                string version = null;
                try
                {
                    version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                catch (Exception)
                {
                    version = "N/A";
                }
                builder.Append("Version:" + version + "\r\n");

                if (customMessage != null)
                {
                    builder.Append(customMessage).Append("\r\n------------------\r\n");
                }
                if (message != null)
                {
                    builder.Append("\r\n\r\n").Append(message).Append("\r\n\r\n");
                }

                // Information entries always use EventIdInfo, whatever the caller logs.
                EventLog.WriteEntry(logSource, builder.ToString(), EventLogEntryType.Information, EventIdInfo);
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }
    }
}

/*
 * Constant names for one table and its fields describing a shell device, so code that reads or
 * writes these records spells each name in one place. Values are lower-case snake_case keys, while
 * the constant names do not always match them word for word.
 */
namespace RenlaDor.Networking.RESTMessages
{
    public static class RESTShellDeviceColumns
    {
        /// <summary>
        /// Table name; the FIELD_ constants below name its columns or keys.
        /// </summary>
        public const string TABLE = "rest_shell_device";

        public const string FIELD_AGENT_VERSION = "agent_version";
        public const string FIELD_DESCRIPTION = "description";
        public const string FIELD_CREATED_TIME = "created_time";
        public const string FIELD_DISK_CAPACITY = "disk_capacity";
        public const string FIELD_DISK_USED = "disk_used";
        public const string FIELD_MACHINE_TYPE = "machine_type";
        /// <summary>
        /// Both display variants sit beside the raw machine_type value: a long one here and a short
        /// one further down.
        /// </summary>
        public const string FIELD_MACHINE_TYPE_DISPLAY = "machine_type_display";
        public const string FIELD_NAME = "name";
        public const string FIELD_ONLINE = "online";
        public const string FIELD_ONLINE_STATE = "online_state";
        public const string FIELD_OPERATING_SYSTEM = "operating_system";
        public const string FIELD_PORTS_URL = "ports_url";
        public const string FIELD_PROCESSOR_SPEED = "processor_speed";
        public const string FIELD_REBOOT_URL = "reboot_url";
        /// <summary>
        /// Distinct from FIELD_NAME; the two keys hold separate values.
        /// </summary>
        public const string FIELD_UNAME = "uname";
        public const string FIELD_URL = "url";
        public const string FIELD_RAM_CAPACITY = "ram_capacity";
        public const string FIELD_SERIAL = "serial";
        public const string FIELD_WORMHOLE_SLUG = "wormhole_slug";
        public const string FIELD_MACHINE_TYPE_SHORT_DISPLAY = "machine_type_short_display";
        public const string FIELD_DIAGNOSTICS_PERMITTED = "diagnostics_permitted";
        public const string FIELD_TOOLS_PERMITTED = "tools_permitted";
        public const string FIELD_WORMHOLE_ENABLED = "wormhole_enabled";
        public const string FIELD_UPGRADE_AGENT = "upgrade_agent";
        /// <summary>
        /// The constant drops the "port_" prefix that the stored value keeps, so match on the value
        /// when comparing with incoming keys; the same holds for FIELD_FORWARDING_PORTS.
        /// </summary>
        public const string FIELD_FORWARDING_PERMITTED = "port_forwarding_permitted";
        public const string FIELD_FORWARDING_PORTS = "port_forwarding_ports";
    }
}

namespace DalmeTor.Messages
{
    /// <summary>
    /// The values of SettingsMessage.PortholeAppChanged that the desktop app follows; they are the
    /// values the command-line tool writes.
    /// </summary>
    public static class PortholeAppState
    {
        /// <summary>
        /// Signed out (NO_USER).
        /// </summary>
        public const int LoggingOut = SettingsMessage.PORTHOLE_SIGNED_OUT;

        /// <summary>
        /// Token changed (TOKEN_CHANGED).
        /// </summary>
        public const int PairingCode = SettingsMessage.PORTHOLE_TOKEN_CHANGE;

        /// <summary>
        /// Signed in or user changed (USER_CHANGED).
        /// </summary>
        public const int Generic = SettingsMessage.PORTHOLE_SIGNED_IN;
    }
}

/*
 * Fixed set of push platform identifiers. The private constructor limits instances to the four
 * static fields, and each one exposes its string through Identifier.
 */
namespace RenlaDor
{
    public class PushClient
    {
        public string Identifier { get; private set; }

        private PushClient(string identifier)
        {
            Identifier = identifier;
        }

        public static readonly PushClient Android = new PushClient("android");
        public static readonly PushClient iOS = new PushClient("ios");
        public static readonly PushClient WP = new PushClient("ms_mobile");
        public static readonly PushClient Metro = new PushClient("ms_win");
    }
}

/*
 * Maps a shell user JSON object and compares two of them by value. ClearForSending nulls every
 * field except Name. Because nulls are dropped when serializing, the outgoing JSON then carries
 * only the name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using RenlaDor.Networking.Messages;

namespace RenlaDor.Networking.RESTMessages

{
    public class RESTShellUser : AbstractNetworkMessage
    {
        [JsonProperty("email")] public string Email { get; set; }

        [JsonProperty("email_verified")]
        public bool? EmailVerified { get; set; }

        [JsonProperty("has_usable_password")]
        public bool? HasUsablePassword { get; set; }

        [JsonProperty("install_command")] public string InstallCommand { get; set; }

        [JsonProperty("install_token")] public string InstallToken { get; set; }

        [JsonProperty("name")] public string Name { get; set; }

        [JsonProperty("device_limit")]
        public int? DeviceLimit { get; set; }

        /// <summary>
        /// Not part of Equals, so two users that differ only in their forwarded ports compare
        /// equal.
        /// </summary>
        [JsonProperty("port_forwarding_ports")]
        public List<long> ForwardingPorts { get; set; }

        public void ClearForSending()
        {
            Email = null;
            EmailVerified = null;
            HasUsablePassword = null;
            InstallCommand = null;
            InstallToken = null;
            DeviceLimit = null;
            ForwardingPorts = null;
        }

        /// <summary>
        /// Compares field by field, and two nulls count as equal for both the nullable and the
        /// string checks. Any other type, including null, goes to object equality, which is false
        /// for null.
        /// </summary>
        public override bool Equals(object obj)
        {
            // check if they are both the same type
            if (obj is RESTShellUser)
            {
                var otherObj = obj as RESTShellUser;

                // Calling Equals on a nullable value works even when it holds no value, because
                // Nullable<T> is a struct.
                if (otherObj.DeviceLimit.Equals(DeviceLimit) &&
                    string.Equals(otherObj.Email, Email) &&
                    otherObj.EmailVerified.Equals(EmailVerified) &&
                    otherObj.HasUsablePassword.Equals(HasUsablePassword) &&
                    string.Equals(otherObj.InstallCommand, InstallCommand) &&
                    string.Equals(otherObj.InstallToken, InstallToken) &&
                    string.Equals(otherObj.Name, Name))
                    return true;
                return false;
            }

            return base.Equals(obj);
        }
    }
}

/*
 * Holds a dotted version string and compares another version against it.
 */
using System;
using System.Diagnostics;
using DalmeTor.Messages;

namespace RenlaDor.Storage
{
    /// <summary>
    /// Represents an application version. For now it doesn't work with betas.
    /// </summary>
    public class AppVersion : AbstractMessage
    {
        public string VersionString { get; set; }

        public bool CompareWith(string version)
        {
            if (string.IsNullOrWhiteSpace(VersionString) || string.IsNullOrWhiteSpace(version))
                return false;

            var parts1 = VersionString.Split('.');
            var parts2 = version.Split('.');
            if (parts1.Length != 4 || parts2.Length != 4)
                return false;

            for (int i = 0; i < parts1.Length; i++)
            {
                try
                {
                    var num1 = long.Parse(parts1[i]);
                    var num2 = long.Parse(parts2[i]);

                    if (num2 > num1)
                        return true;
                    else if (num2 < num1)
                        return false;
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e);
                    return false;
                }
            }

            return true;
        }
    }
}

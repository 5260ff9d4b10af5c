// Stand-in for the credential-vault wrapper (CredentialManagement): keeps each named secret of the
// current user in a file of its own under the local application data folder, readable by that
// user only where the file system supports it.
using System;
using System.IO;
using System.Text;

namespace CredentialManagement
{
    public enum CredentialType
    {
        Generic
    }

    public enum PersistanceType
    {
        Session,
        LocalComputer,
        Enterprise
    }

    public class Credential : IDisposable
    {
        public string Target { get; set; }

        public string Password { get; set; }

        public CredentialType Type { get; set; } = CredentialType.Generic;

        public PersistanceType PersistanceType { get; set; } = PersistanceType.LocalComputer;

        /// <summary>Reads the secret stored under Target; false when there is none.</summary>
        public bool Load()
        {
            var path = PathOf(Target);
            if (path == null || !File.Exists(path))
                return false;
            Password = File.ReadAllText(path);
            return true;
        }

        /// <summary>Writes Password under Target; false when it could not be written.</summary>
        public bool Save()
        {
            var path = PathOf(Target);
            if (path == null)
                return false;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, Password ?? string.Empty);
                if (!OperatingSystem.IsWindows())
                    File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Password = null;
        }

        /// <summary>The target is hex-encoded, so any text makes a valid and distinct file name.</summary>
        private static string PathOf(string target)
        {
            if (string.IsNullOrEmpty(target))
                return null;
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EResultsLite", "Credentials");
            return Path.Combine(folder, Convert.ToHexString(Encoding.UTF8.GetBytes(target)));
        }
    }
}

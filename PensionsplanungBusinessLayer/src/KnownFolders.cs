using System;
using System.IO;

namespace Pensionsplanung.BusinessLayer
{
    /// <summary>
    /// Ordner des Benutzers (Downloads, Dokumente, ...)
    /// </summary>
    public class KnownFolders
    {
        /// <summary>
        /// Pfad des Ordners: im Profil des Benutzers, mit dem Namen des Ordners (z.B. $HOME/Downloads)
        /// </summary>
        public static string GetPath(KnownFolder knownFolder)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), knownFolder.ToString());
        }
    }
}

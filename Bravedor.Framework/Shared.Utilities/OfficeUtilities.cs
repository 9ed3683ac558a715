using Microsoft.Win32;

namespace Bravedor.Shared.Utilities
{
    /// <summary>
    /// Facts about the Microsoft Office installed on this machine.
    /// </summary>
    public static class OfficeUtilities
    {
        /// <summary>
        /// The version of the installed Word, from the current version of its registered
        /// automation class (HKEY_CLASSES_ROOT\Word.Application\CurVer, e.g. "Word.Application.12");
        /// 0 when Word is not registered.
        /// </summary>
        public static OfficeVersion WordInstalled
        {
            get
            {
                int version = 0;
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"Word.Application\CurVer"))
                {
                    string progId = (key != null ? key.GetValue("") as string : null);
                    if (progId != null)
                    {
                        int.TryParse(progId.Substring(progId.LastIndexOf('.') + 1), out version);
                    }
                }
                return (OfficeVersion)version;
            }
        }
    }
}

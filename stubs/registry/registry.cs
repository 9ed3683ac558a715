// Stand-in for the product's installer and for the address-book settings the Outlook add-in
// writes: sets the registry values that the history-service library (001) and the mail merge
// program (002) read. Under mono HKEY_CURRENT_USER is $HOME/.mono/registry, HKEY_LOCAL_MACHINE
// is /etc/mono/registry or $MONO_REGISTRY_PATH. Run from the repository root, after building:
//
//   csharp -r:Bravedor.Framework/bin/Debug/Bravedor.Framework.dll -s stubs/registry/registry.cs \
//       URL USER PASSWORD DATABASE [DATABASE [DATABASE]]
//
// URL is the stand-in server (e.g. http://127.0.0.1:8800): the history web service below it and
// the Web API. Each DATABASE gets an address book, slots 1 to 3, all with the same user and
// password; slot 1 is the default. The password is stored encrypted as the add-in stores it
// (Bravedor.Security.Cryptography.Security, hexadecimal), which the mail merge program decrypts.
using System.IO;
using Microsoft.Win32;
using Bravedor.Security.Cryptography;

if (Args.Length < 4 || Args.Length > 6)
{
    Console.Error.WriteLine("usage: registry.cs URL USER PASSWORD DATABASE [DATABASE [DATABASE]]");
    Environment.Exit(2);
}

string url = Args[0].TrimEnd('/');
string user = Args[1];
Bravedor.Security.Cryptography.Security security;
DebugHelper.InitDebugSession(out security);
string password = security.EncryptToString(Args[2]);
string installPath = Path.GetDirectoryName(typeof(Bravedor.Security.Cryptography.Security).Assembly.Location);

using (RegistryKey addressBooks = Registry.CurrentUser.CreateSubKey(@"Software\BRAVEDOR\APFWOutlookAddressBooks"))
{
    addressBooks.SetValue("", 1);
    for (int slot = 1; slot <= Args.Length - 3; slot++)
    {
        string database = Args[slot + 2];
        using (RegistryKey book = addressBooks.CreateSubKey(slot.ToString()))
        {
            book.SetValue("padfile", string.Format("{0}{1}.pad", slot, database));
            book.SetValue("user", user);
            book.SetValue("password", password);
            book.SetValue("host", new Uri(url).Host);
            book.SetValue("database", database);
            book.SetValue("Url", url);
            book.SetValue("virtualName", "APFWOutlookSrvc");
            book.SetValue("WebAPIURL", url);
        }
    }
}

using (RegistryKey history = Registry.CurrentUser.CreateSubKey(@"Software\BRAVEDOR\OutlookHistoryService\Web"))
{
    history.SetValue("DefaultRecordHistoryType", "RecordToRecipients");
    history.SetValue("HistoryFormatOption", "SubjectAndMessage");
    history.SetValue("InstallPath", installPath);
    history.SetValue("Debug", "False");
}

using (RegistryKey install = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BRAVEDOR\Install"))
{
    install.SetValue("Culture", "en-US");
}

Console.WriteLine("Registry written for {0}, user {1}, {2} address book(s).", url, user, Args.Length - 3);

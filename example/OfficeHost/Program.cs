// The example host standing in for Office: starts the in-memory Word or PowerPoint with the add-in
// loaded, or registers the add-ins as Office's setup would.
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using NetOffice.Tools;
using PelraVio;

namespace OfficeHost
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // The mode is case-insensitive; with no argument it is empty and leads to the usage
            // message.
            string mode = args.Length > 0 ? args[0].ToLowerInvariant() : string.Empty;
            // register writes both add-ins' registration and prints it, then exits without opening
            // a window.
            if (mode == "register")
            {
                NetOffice.WordApi.Tools.COMAddin.RegisterFunction(typeof(WordAddin));
                PrintKey(typeof(WordAddin), "Word");
                NetOffice.PowerPointApi.Tools.COMAddin.RegisterFunction(typeof(PowerPointAddin));
                PrintKey(typeof(PowerPointAddin), "PowerPoint");
                return 0;
            }
            // Any other mode prints the usage line and exits with code 1.
            if (mode != "word" && mode != "powerpoint")
            {
                Console.Error.WriteLine("usage: OfficeHost word | powerpoint | register");
                return 1;
            }
            Application.EnableVisualStyles();
            Application.Run(new HostForm(mode == "word"));
            return 0;
        }

        /// <summary>Prints the add-in key the registration wrote for the host.</summary>
        static void PrintKey(Type type, string host)
        {
            // The add-in's registry location attribute picks the hive; with host Word and ProgID
            // P, the key read is Software\Microsoft\Office\Word\AddIns\P.
            RegistryKey hive = AttributeHelper.GetRegistryLocationAttribute(type).Value == RegistrySaveLocation.LocalMachine
                ? Registry.LocalMachine : Registry.CurrentUser;
            string path = @"Software\Microsoft\Office\" + host + @"\AddIns\" + AttributeHelper.GetProgIDAttribute(type).Value;
            using (RegistryKey key = hive.OpenSubKey(path))
            {
                // A missing key prints ": not written"; an existing one lists each of its values
                // indented under it.
                Console.WriteLine(hive.Name + @"\" + path + (key == null ? ": not written" : string.Empty));
                if (key != null)
                    foreach (string name in key.GetValueNames())
                        Console.WriteLine("    " + name + " = " + key.GetValue(name));
            }
        }
    }
}

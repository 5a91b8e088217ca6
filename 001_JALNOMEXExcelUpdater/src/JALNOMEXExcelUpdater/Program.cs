/*
 * Console entry point that picks the ribbon mode from the installed Excel versions and the
 * command-line switches. It then drives Modificateur in the required order: init, readData,
 * createIfNeed, then either remove or update. Without /file it targets Excel.officeUI under the
 * user's local application data folder.
 */
using System;
using System.Collections.Generic;

namespace JALNOMEXExcelUpdater
{
    class Program
    {
        static void Main(string[] args)
        {
            List<string> versions = RegistryChecker.checkOfficeVersion(new string[] { "14.0", "15.0" });
            string defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            defaultPath += "\\Microsoft\\Office\\Excel.officeUI";
            string filePath = defaultPath;
            bool remove = false;
            Modificateur modificateur = new Modificateur();
            int mode = 0;

            if (versions.Count > 0)
            {
                if (versions.Count > 1)
                {
                    // When both versions are found, Count is 2, so mode becomes 1, the same as a
                    // lone 15.0.
                    mode = versions.Count - 1;
                }
                else
                {
                    switch (versions[0])
                    {
                        case "14.0":
                            mode = 0;
                            break;
                        case "15.0":
                            mode = 1;
                            break;
                        default:
                            mode = 0;
                            break;
                    }
                }
            }

            bool skipNext = false;
            // Switches are case-insensitive. /file takes the next argument as the path, and
            // skipNext stops that path being read as a switch; a trailing /file with nothing after
            // it is ignored. The force switches override the registry-derived mode, and the last
            // one given wins.
            for (int i = 0; i < args.Length; i++)
            {
                if (skipNext)
                {
                    skipNext = false;
                }
                else if (args[i].ToLower().Equals("/remove"))
                {
                    remove = true;
                }
                else if (args[i].ToLower().Equals("/file") && args.Length > i + 1)
                {
                    filePath = args[i + 1];
                    skipNext = true;
                }
                else
                {
                    if (args[i].ToLower().Equals("/forceoffice2010"))
                    {
                        mode = 0;
                    }
                    if (args[i].ToLower().Equals("/forceoffice2013"))
                    {
                        mode = 1;
                    }
                }
            }

            if (args.Length == 0)
            {
                Console.WriteLine("Aucun fichier n'a été spécifié, utilisation de " + defaultPath);
            }

            modificateur.init(mode);
            modificateur.readData(filePath);
            if (modificateur.canGoOn)
            {
                // This runs before remove as well, so removing from a missing file first writes a
                // new file and then strips its tabs.
                modificateur.createIfNeed();
                if (remove)
                {
                    modificateur.remove();
                    return;
                }
                modificateur.update();
            }
        }
    }
}

// A caller's part: browses the Library of the content file given as the first argument, keeping
// favorites, history and saved searches in the storage folder given as the second.
using System;
using System.IO;
using ATL;
using CCServerProxies.Security;
using NativeInterop;

internal static unsafe class Program
{
    private static void Main(string[] args)
    {
        var user = new SecurityContext { UserName = Environment.UserName };
        Directory.CreateDirectory(args[1]);
        CContext* library = Module1.CreateContext(BrowsingStructureType.Library, args[0], args[1], "en", user);
        Block24_03 ids = default;
        Module1.GetRootItems(library, &ids);
        foreach (string root in Module1.Strings(&ids, 24))
        {
            CBrowseId folder = default;
            Module1.SetText(&folder, root);
            Block24_03 families = default;
            Module1.GetFolderContents(library, &folder, &families);
            Console.WriteLine($"{root}: {string.Join(", ", Module1.Strings(&families, 24))}");
            foreach (string family in Module1.Strings(&families, 24))
            {
                CBrowseId item = default;
                am path = default;
                Module1.SetText(&item, family);
                Module1.GetCategoryTree(library, &item, ECategoryTreeType.Name, &path);
                Console.WriteLine($"  {family} in {Module1.Str(&path)}");
            }
        }
    }
}

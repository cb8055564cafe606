// A caller's part: browses the Library of the content file given as the first argument, keeping
// saved searches, history and favorites in the storage folder given as the second.
using System;
using System.IO;
using ATL;
using CCServerProxies.Security;
using NativeInterop;
using static Module1;

internal static unsafe class Program
{
    private static CContext* Open(BrowsingStructureType type, string[] args)
    {
        return CreateContext(type, args[0], args[1], "en", new SecurityContext { UserName = Environment.UserName });
    }

    private static void Main(string[] args)
    {
        Directory.CreateDirectory(args[1]);
        CContext* library = Open(BrowsingStructureType.Library, args);
        Block24_03 ids = default;
        GetRootItems(library, &ids);
        foreach (string root in Strings(&ids, 24))
        {
            CBrowseId folder = default;
            SetText(&folder, root);
            Block24_03 families = default;
            GetFolderContents(library, &folder, &families);
            Console.WriteLine($"{root}: {string.Join(", ", Strings(&families, 24))}");
        }

        // Saves a search for what the Doors category holds, and runs it.
        CContext* search = Open(BrowsingStructureType.Search, args);
        CUserSearchData doors = default;
        SetText(&doors, "Doors");
        byte* criterion = (byte*)VecAdd((long*)&doors + 1, 16);
        SetText(criterion, "Parent");
        SetText(criterion + 8, "Doors");
        Console.WriteLine($"save search: {SaveSearch(search, &doors)}");
        GetRootItems(search, &ids);
        foreach (string id in Strings(&ids, 24))
        {
            CBrowseId saved = default;
            Block24_03 found = default;
            SetText(&saved, id);
            GetFolderContents(search, &saved, &found);
            Console.WriteLine($"search {id}: {string.Join(", ", Strings(&found, 24))}");
        }

        GetRootItems(Open(BrowsingStructureType.History, args), &ids);
        Console.WriteLine($"history: {string.Join(", ", Strings(&ids, 24))}");

        // Makes the Doors category a favorite and lists the favorites by name.
        CContext* favorites = Open(BrowsingStructureType.Favorites, args);
        Block24_03 link = default;
        am top = default;
        bool refresh;
        SetText(VecAdd(&link, 24), "Doors");
        ApplyFavoriteOperation(favorites, &link, &top, EFavoriteOperation.Add, &refresh);
        GetRootItems(favorites, &ids);
        foreach (string id in Strings(&ids, 24))
        {
            CBrowseId favorite = default;
            am name = default;
            SetText(&favorite, id);
            GetBrowseIdName(favorites, &favorite, &name);
            Console.WriteLine($"favorite {id}: {Str(&name)}");
        }
    }
}

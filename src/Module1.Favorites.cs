/*
 * Keeps favorites as a flat list of records, each naming its parent favorite, in a JSON store
 * reached through a GCHandle in the CFavoritesData block. gbk allocates the store, gbo points it
 * at Favorites.json in the storage folder and gbp loads it, and they must run in that order before
 * anything else. The read functions list root favorites, a favorite's children, names and
 * properties, taking every property except Name from the linked Library entry. gcc adds or renames
 * favorites and gdb removes them together with everything beneath; both write the file on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ATL;
using NativeInterop;

// A favorite: its own id, its parent favorite's id ("" at the root), its name and the linked
// Library id; it is a folder when it links a category.
internal record Favorite(string Id, string Parent, string Name, string Link, bool Folder);

internal partial class Module1
{
    // A CFavoritesData block holds a GCHandle to the favorites in its first 8 bytes.
    private static unsafe Store<Favorite> Favorites(CFavoritesData* data)
    {
        return Managed<Store<Favorite>>(data);
    }

    private static unsafe Favorite FavoriteById(CFavoritesData* data, string id)
    {
        return Favorites(data).Items.Find(f => f.Id == id);
    }

    // Name from the favorite, the other properties from the linked Library entry.
    private static unsafe string[] FavoriteValues(CContext* pCtx, string id, string[] names)
    {
        // A missing favorite or a missing linked Library entry gives null, which makes Values
        // return E_FAIL.
        Favorite favorite = FavoriteById(fsn(fyp(pCtx)), id);
        string[] linked = favorite == null ? null : LibraryValues(pCtx, favorite.Link, names);
        // Only the Name slot is replaced: names {Name, Kind} give {the favorite's name, the linked
        // entry's Kind}.
        return linked?.Select((value, i) => names[i] == "Name" ? favorite.Name : value).ToArray();
    }

    // The favorites under the folder, all of them or only those that are not folders.
    private static unsafe int Under(CFavoritesData* data, CBrowseId* folder, bool folders, Block24_03* res)
    {
        string id = Str(folder);
        // The folder must itself be a favorite; gcc gives favorites GUID ids, so the root "" fails
        // here and root favorites are listed by gbu instead.
        if (FavoriteById(data, id) == null)
        {
            return E_FAIL;
        }
        return Fill(res, Favorites(data).Items.Where(f => f.Parent == id && (folders || !f.Folder)).Select(f => f.Id));
    }

    /// <summary>
    /// Favorites reads this handle, so this must run before any other call on the block.
    /// </summary>
    internal static unsafe CFavoritesData* gbk(CFavoritesData* self)
    {
        *(long*)self = (long)(IntPtr)GCHandle.Alloc(new Store<Favorite>());
        return self;
    }

    internal static unsafe void gbo(CFavoritesData* self, am* strStoragePath)
    {
        Favorites(self).Path = Path.Combine(Str(strStoragePath), "Favorites.json");
    }

    internal static unsafe void gbp(CFavoritesData* self)
    {
        Favorites(self).Load();
    }

    internal static unsafe int gbu(CFavoritesData* self, CContext* pCtx, Block24_03* res)
    {
        // Root favorites are those whose Parent is empty.
        return Fill(res, Favorites(self).Items.Where(f => f.Parent == "").Select(f => f.Id));
    }

    internal static unsafe int gbv(CFavoritesData* self, CContext* pCtx, CBrowseId* folder, Block24_03* res)
    {
        // false keeps only favorites that are not folders; gbz passes true to list folders too.
        return Under(self, folder, false, res);
    }

    internal static unsafe int gbz(CFavoritesData* self, CContext* pCtx, CBrowseId* folder, Block24_03* res)
    {
        return Under(self, folder, true, res);
    }

    internal static unsafe int gbw(CFavoritesData* self, CContext* pCtx, Block24_03* ids, Block24_07* props, Block24_06* res)
    {
        return Values(pCtx, ids, props, res, &FavoriteValues);
    }

    internal static unsafe int gbx(CFavoritesData* self, CContext* pCtx, Block24_03* ids, Block24_07* props, Block24_06* res)
    {
        return gbw(self, pCtx, ids, props, res);
    }

    internal static unsafe int gcl(CFavoritesData* self, CContext* pCtx, CBrowseId* folder, CBrowseId* res)
    {
        // Resolves a favorite to the Library id it links to.
        Favorite favorite = FavoriteById(self, Str(folder));
        if (favorite == null)
        {
            return E_FAIL;
        }
        SetText(res, favorite.Link);
        return 0;
    }

    internal static unsafe int gdc(CFavoritesData* self, CBrowseId* brId, am* res)
    {
        Favorite favorite = FavoriteById(self, Str(brId));
        if (favorite == null)
        {
            return E_FAIL;
        }
        SetText(res, favorite.Name);
        return 0;
    }

    // Add: each Library id becomes a favorite under the favorite whose id is the text (the root
    // when empty). Rename: the one favorite is named the text.
    internal static unsafe int gcc(CFavoritesData* self, CContext* pCtx, Block24_03* brIds, am* strItems, EFavoriteOperation eFavOpt, bool* bNeedRefresh)
    {
        Store<Favorite> store = Favorites(self);
        string text = Str(strItems);
        List<string> ids = Strings(brIds, 24);
        bool changed = false;
        if (eFavOpt == EFavoriteOperation.Add)
        {
            // A non-empty parent text must name an existing favorite, otherwise nothing is added.
            if (text != "" && FavoriteById(self, text) == null)
            {
                return E_FAIL;
            }
            foreach (string id in ids)
            {
                // Kind and Name are read from the Library; an unknown id returns E_FAIL at once,
                // before the file is saved.
                string[] entry = LibraryValues(pCtx, id, new[] { "Kind", "Name" });
                if (entry == null)
                {
                    return E_FAIL;
                }
                // Each new favorite gets a fresh GUID in "N" format (32 hex digits) as its id and
                // is a folder only when its Kind is Category.
                store.Items.Add(new Favorite(Guid.NewGuid().ToString("N"), text, entry[1], id, entry[0] == "Category"));
                changed = true;
            }
        }
        else
        {
            // Any operation other than Add renames, using only the first id; an empty id list
            // finds no favorite and fails.
            int index = store.Items.FindIndex(f => f.Id == ids.FirstOrDefault());
            if (index < 0)
            {
                return E_FAIL;
            }
            // Renaming to the current name leaves bNeedRefresh false and skips the save.
            if (store.Items[index].Name != text)
            {
                store.Items[index] = store.Items[index] with { Name = text };
                changed = true;
            }
        }
        *bNeedRefresh = changed;
        if (changed)
        {
            store.Save();
        }
        return 0;
    }

    // Removes the favorites and what sits under them, and saves.
    internal static unsafe int gdb(CFavoritesData* self, CContext* pCtx, Block24_03* brIds)
    {
        Store<Favorite> store = Favorites(self);
        var gone = new HashSet<string>(Strings(brIds, 24));
        // Every id must be a favorite, or nothing at all is removed.
        if (gone.Any(id => FavoriteById(self, id) == null))
        {
            return E_FAIL;
        }
        int count;
        // Grows the set to a fixed point. For a chain A > B > C starting from {A}, pass one adds
        // B, pass two adds C, and pass three adds nothing and stops.
        do
        {
            count = gone.Count;
            // ToList finishes the query before UnionWith changes gone, because the Where filter
            // enumerates gone while it runs.
            gone.UnionWith(store.Items.Where(f => gone.Contains(f.Parent)).Select(f => f.Id).ToList());
        }
        while (gone.Count > count);
        store.Items.RemoveAll(f => gone.Contains(f.Id));
        store.Save();
        return 0;
    }
}

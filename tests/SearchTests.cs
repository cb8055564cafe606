/// <summary>
/// Exercises searching through one folder-backed content store, both as one-off queries and as
/// saved searches that persist across contexts. Each use of Ctx builds a new search context on the
/// same folder, so a search saved through one context must be visible, renamable and deletable
/// through the next. Save stores a named search and reports the new search's id. The saved ids are
/// then browsed like folders: their contents, children, item parents and family lookups. The error
/// cases cover empty queries, unknown ids, and search calls made on a Library context created
/// without a folder.
/// </summary>
public unsafe class SearchTests
{
    private readonly string folder = Folder();

    private CContext* Ctx => Context(Search, folder);

    // SaveSearch's answer and the last root item of the context.
    private static (int, string) Save(CContext* ctx, string name, params string[] criteria)
    {
        CUserSearchData search = default;
        SetText(&search, name);
        *(CSearchQueryData*)((long*)&search + 1) = Query(criteria);
        int hr = SaveSearch(ctx, &search);
        Block24_03 ids = default;
        GetRootItems(ctx, &ids);
        return (hr, List(ids).LastOrDefault());
    }

    [Fact]
    public void SearchItemsFindsTheMatchingEntries()
    {
        CSearchQueryData query = Query(["Library=Architecture"], "Kind=Family", "Width");
        Block24_03 res = default;
        Assert.Equal(0, SearchItems(Ctx, &query, &res));
        // Only the two doors match, in this order.
        Assert.Equal(["SingleDoor", "SlidingDoor"], List(res));
    }

    [Fact]
    public void SavedSearchesAreRenamedAndDeletedAcrossContexts()
    {
        (int hr, string id) = Save(Ctx, "Doors", "Library=Architecture");
        Assert.Equal(0, hr);
        // A second save under an existing name fails even though its criteria differ.
        Assert.Equal(E_FAIL, Save(Ctx, "Doors", "Kind=Family").Item1);
        Block24_03 res = default;
        fixed (char* p = id, name = "Mine")
        {
            Assert.Equal(0, RenameSearch(Ctx, p, name));
            Assert.Equal(["Mine", "Architecture"], Values(&GetFoldersProperties, Ctx, [id], "Name", "Library"));
            // A Library context over the same folder lists the search saved through a search
            // context.
            GetSearchesList(Context(Library, folder), &res);
            Assert.Equal([id], List(res));
            Assert.Equal(0, DeleteSearch(Ctx, p));
            // Once deleted, the id can be neither deleted nor renamed again.
            Assert.Equal(E_FAIL, DeleteSearch(Ctx, p));
            Assert.Equal(E_FAIL, RenameSearch(Ctx, p, name));
        }
        GetRootItems(Ctx, &res);
        // With its only search deleted, the context has no root items left.
        Assert.Empty(List(res));
    }

    [Fact]
    public void BrowsesWhatASavedSearchFinds()
    {
        CBrowseId search = Id(Save(Ctx, "Architecture", "Library=Architecture").Item2);
        CBrowseId beam = Id("SteelBeam"), door = Id("SingleDoor"), found = default;
        Block24_03 res = default;
        GetFolderContents(Ctx, &search, &res);
        Assert.Equal(["SingleDoor", "SlidingDoor"], List(res));
        GetFolderChildren(Ctx, &search, &res);
        // Browsing the saved search as a folder yields these three child folders.
        Assert.Equal(["Doors", "InteriorDoors", "Windows"], List(res));
        Assert.Equal(["900"], Values(&GetItemsProperties, Ctx, ["SingleDoor"], "Width"));
        GetItemParents(Ctx, &door, &res);
        // The door's only parent is the saved search's own id, because the search matches it; the
        // beam matches nothing, so it has no parents.
        Assert.Equal([Str(&search)], List(res));
        GetItemParents(Ctx, &beam, &res);
        Assert.Empty(List(res));
        Assert.Equal(0, GetFamilyByInternalName(Ctx, (am*)&door, &found));
        // The lookup passes the browse id itself as the internal name, so it succeeds for the
        // matched door and fails for the beam.
        Assert.Equal(E_FAIL, GetFamilyByInternalName(Ctx, (am*)&beam, &found));
    }

    [Fact]
    public void ErrorPaths()
    {
        CContext* library = Context(Library);
        CSearchQueryData empty = Query([]);
        CBrowseId unknown = Id("Nothing");
        Block24_03 res = default;
        // An empty query is rejected as an invalid argument, while an unknown id fails with
        // E_FAIL.
        Assert.Equal(E_INVALIDARG, SearchItems(Ctx, &empty, &res));
        Assert.Equal(E_FAIL, GetFolderItems(Ctx, &unknown, &res));
        // The Library context rejects every search operation as an invalid argument, even with
        // null ids and names.
        Assert.Equal(E_INVALIDARG, SearchItems(library, &empty, &res));
        Assert.Equal(E_INVALIDARG, Save(library, "Any", "Kind=Family").Item1);
        Assert.Equal(E_INVALIDARG, DeleteSearch(library, null));
        Assert.Equal(E_INVALIDARG, RenameSearch(library, null, null));
    }
}

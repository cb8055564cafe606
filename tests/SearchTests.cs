public unsafe class SearchTests
{
    private readonly string folder = Folder();

    private CContext* Ctx => Context(Search, folder);

    private static CUserSearchData Saved(string name, params string[] criteria)
    {
        CUserSearchData search = default;
        SetText(&search, name);
        *(CSearchQueryData*)((long*)&search + 1) = Query(criteria);
        return search;
    }

    private string Save(string name, params string[] criteria)
    {
        CUserSearchData search = Saved(name, criteria);
        Assert.Equal(0, SaveSearch(Ctx, &search));
        Block24_03 ids = default;
        GetRootItems(Ctx, &ids);
        return List(ids)[^1];
    }

    [Fact]
    public void SearchItemsFindsTheMatchingEntries()
    {
        CSearchQueryData query = Query(["Library=Architecture"], "Kind=Family", "Width");
        Block24_03 res = default;
        Assert.Equal(0, SearchItems(Ctx, &query, &res));
        Assert.Equal(["SingleDoor", "SlidingDoor"], List(res));
    }

    [Fact]
    public void SavedSearchesAreRenamedAndDeletedAcrossContexts()
    {
        string id = Save("Doors", "Library=Architecture");
        CUserSearchData again = Saved("Doors", "Kind=Family");
        Assert.Equal(E_FAIL, SaveSearch(Ctx, &again));
        Block24_03 res = default;
        fixed (char* p = id, name = "Mine")
        {
            Assert.Equal(0, RenameSearch(Ctx, p, name));
            Assert.Equal(["Mine", "Architecture"], Values(&GetFoldersProperties, Ctx, [id], "Name", "Library"));
            GetSearchesList(Context(Library, folder), &res);
            Assert.Equal([id], List(res));
            Assert.Equal(0, DeleteSearch(Ctx, p));
            Assert.Equal(E_FAIL, DeleteSearch(Ctx, p));
            Assert.Equal(E_FAIL, RenameSearch(Ctx, p, name));
        }
        GetRootItems(Ctx, &res);
        Assert.Empty(List(res));
    }

    [Fact]
    public void BrowsesWhatASavedSearchFinds()
    {
        CBrowseId search = Id(Save("Architecture", "Library=Architecture"));
        CBrowseId beam = Id("SteelBeam"), door = Id("SingleDoor"), found = default;
        Block24_03 res = default;
        GetFolderContents(Ctx, &search, &res);
        Assert.Equal(["SingleDoor", "SlidingDoor"], List(res));
        GetFolderChildren(Ctx, &search, &res);
        Assert.Equal(["Doors", "InteriorDoors", "Windows"], List(res));
        Assert.Equal(["900"], Values(&GetItemsProperties, Ctx, ["SingleDoor"], "Width"));
        GetItemParents(Ctx, &door, &res);
        Assert.Equal([Str(&search)], List(res));
        GetItemParents(Ctx, &beam, &res);
        Assert.Empty(List(res));
        Assert.Equal(0, GetFamilyByInternalName(Ctx, (am*)&door, &found));
        Assert.Equal(E_FAIL, GetFamilyByInternalName(Ctx, (am*)&beam, &found));
    }

    [Fact]
    public void ErrorPaths()
    {
        CContext* library = Context(Library);
        CSearchQueryData empty = Query([]);
        CUserSearchData search = Saved("Any", "Kind=Family");
        CBrowseId unknown = Id("Nothing");
        Block24_03 res = default;
        Assert.Equal(E_INVALIDARG, SearchItems(Ctx, &empty, &res));
        Assert.Equal(E_FAIL, GetFolderItems(Ctx, &unknown, &res));
        Assert.Equal(E_INVALIDARG, SearchItems(library, &empty, &res));
        Assert.Equal(E_INVALIDARG, SaveSearch(library, &search));
        Assert.Equal(E_INVALIDARG, DeleteSearch(library, null));
        Assert.Equal(E_INVALIDARG, RenameSearch(library, null, null));
    }
}

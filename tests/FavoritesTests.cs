/// <summary>
/// Drives the favorites entry points through Apply and the browsing calls. Every read of Ctx makes
/// a fresh Favorites context over the same temporary folder, so whatever one call stores must reach
/// the next context through that folder. The main test adds a root favorite linked to the Doors
/// category, adds items into it, then browses, renames and removes it; ErrorPaths checks the
/// failure answers.
/// </summary>
public unsafe class FavoritesTests
{
    private readonly string folder = Folder();

    private CContext* Ctx => Context(Favorites, folder);

    // ApplyFavoriteOperation's answer and refresh flag.
    private (int, bool) Apply(EFavoriteOperation operation, string text, params string[] ids)
    {
        Block24_03 list = Ids(ids);
        am items = default;
        SetText(&items, text);
        bool refresh = false;
        // The flag starts false, so a call that never sets it reads as no refresh.
        return (ApplyFavoriteOperation(Ctx, &list, &items, operation, &refresh), refresh);
    }

    [Fact]
    public void FavoritesAreAddedRenamedBrowsedAndRemovedAcrossContexts()
    {
        Block24_03 res = default;
        Assert.Equal((0, true), Apply(EFavoriteOperation.Add, "", "Doors"));
        GetRootItems(Ctx, &res);
        string doors = List(res)[0];
        CBrowseId folderId = Id(doors), link = default;
        Apply(EFavoriteOperation.Add, doors, "SingleDoor", "InteriorDoors");
        GetFolderChildren(Ctx, &folderId, &res);
        Assert.Equal(2, List(res).Count);
        GetFolderContents(Ctx, &folderId, &res);
        CBrowseId family = Id(Assert.Single(List(res)));
        Assert.Equal(["Single door", "900"], Values(&GetItemsProperties, Ctx, [Str(&family)], "Name", "Width"));
        Assert.Equal((0, true), Apply(EFavoriteOperation.Rename, "Mine", doors));
        // Renaming to the name the favorite already has succeeds but asks for no refresh.
        Assert.Equal((0, false), Apply(EFavoriteOperation.Rename, "Mine", doors));
        Assert.Equal(["Mine", "Width;Height"], Values(&GetFoldersProperties, Ctx, [doors], "Name", "Parameters"));
        Assert.Equal(0, GetFolderLinkedBrowseId(Ctx, &folderId, &link));
        Assert.Equal("Doors", Str(&link));
        am name = default;
        GetBrowseIdName(Ctx, &folderId, &name);
        Assert.Equal("Mine", Str(&name));
        Block24_03 removed = Ids(doors);
        Assert.Equal(0, RemoveFavorites(Ctx, &removed));
        // Removing the folder also drops the family that was added inside it.
        Assert.Equal(E_FAIL, GetBrowseIdName(Ctx, &family, &name));
        GetRootItems(Ctx, &res);
        Assert.Empty(List(res));
    }

    [Fact]
    public void ErrorPaths()
    {
        Block24_03 unknown = Ids("Nothing"), res = default;
        Assert.Equal(E_FAIL, Apply(EFavoriteOperation.Rename, "Mine", "Nothing").Item1);
        Assert.Equal(E_FAIL, Apply(EFavoriteOperation.Add, "Nothing", "Doors").Item1);
        Assert.Equal(E_FAIL, Apply(EFavoriteOperation.Add, "", "Nothing").Item1);
        Assert.Equal((0, false), Apply(EFavoriteOperation.Add, ""));
        Assert.Equal(E_FAIL, RemoveFavorites(Ctx, &unknown));
        // Passes the vector's first element as the id, and the Favorites context answers
        // E_INVALIDARG rather than E_FAIL.
        Assert.Equal(E_INVALIDARG, GetItemParents(Ctx, (CBrowseId*)*(long*)&unknown, &res));
    }
}

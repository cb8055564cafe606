public unsafe class FavoritesTests
{
    private readonly string folder = Folder();

    private CContext* Ctx => Context(Favorites, folder);

    private int Apply(EFavoriteOperation operation, string text, out bool refresh, params string[] ids)
    {
        Block24_03 list = Ids(ids);
        am items = default;
        SetText(&items, text);
        bool changed = false;
        int hr = ApplyFavoriteOperation(Ctx, &list, &items, operation, &changed);
        refresh = changed;
        return hr;
    }

    [Fact]
    public void FavoritesAreAddedRenamedBrowsedAndRemovedAcrossContexts()
    {
        Block24_03 res = default;
        Assert.Equal(0, Apply(EFavoriteOperation.Add, "", out bool refresh, "Doors"));
        Assert.True(refresh);
        GetRootItems(Ctx, &res);
        string doors = List(res)[0];
        CBrowseId folderId = Id(doors), link = default;
        Apply(EFavoriteOperation.Add, doors, out _, "SingleDoor", "InteriorDoors");
        GetFolderChildren(Ctx, &folderId, &res);
        Assert.Equal(2, List(res).Count);
        GetFolderContents(Ctx, &folderId, &res);
        CBrowseId family = Id(Assert.Single(List(res)));
        Assert.Equal(["Single door", "900"], Values(&GetItemsProperties, Ctx, [Str(&family)], "Name", "Width"));
        Assert.Equal(0, Apply(EFavoriteOperation.Rename, "Mine", out refresh, doors));
        Assert.True(refresh);
        Apply(EFavoriteOperation.Rename, "Mine", out refresh, doors);
        Assert.False(refresh);
        Assert.Equal(["Mine", "Width;Height"], Values(&GetFoldersProperties, Ctx, [doors], "Name", "Parameters"));
        Assert.Equal(0, GetFolderLinkedBrowseId(Ctx, &folderId, &link));
        Assert.Equal("Doors", Str(&link));
        Block24_03 removed = Ids(doors);
        Assert.Equal(0, RemoveFavorites(Ctx, &removed));
        am name = default;
        Assert.Equal(E_FAIL, GetBrowseIdName(Ctx, &family, &name));
        GetRootItems(Ctx, &res);
        Assert.Empty(List(res));
    }

    [Fact]
    public void ErrorPaths()
    {
        Block24_03 unknown = Ids("Nothing"), res = default;
        Assert.Equal(E_FAIL, Apply(EFavoriteOperation.Rename, "Mine", out _, "Nothing"));
        Assert.Equal(E_FAIL, Apply(EFavoriteOperation.Add, "Nothing", out _, "Doors"));
        Assert.Equal(E_FAIL, Apply(EFavoriteOperation.Add, "", out _, "Nothing"));
        Assert.Equal(0, Apply(EFavoriteOperation.Add, "", out bool refresh));
        Assert.False(refresh);
        Assert.Equal(E_FAIL, RemoveFavorites(Ctx, &unknown));
        Assert.Equal(E_INVALIDARG, GetItemParents(Ctx, (CBrowseId*)*(long*)&unknown, &res));
    }
}

/// <summary>
/// Tests the History context over a temporary folder. Before each test the constructor writes
/// History.txt there, with each line a tab-separated date and family id. The days become the root
/// folders, newest first, and each day's families become its children in file order. A removal is
/// checked through a new context.
/// </summary>
public unsafe class HistoryTests
{
    private readonly string folder = Folder();

    private CContext* Ctx => Context(History, folder);

    public HistoryTests()
    {
        File.WriteAllText(Path.Combine(folder, "History.txt"), "2026-12-01\tSingleDoor\n2026-12-03\tSteelBeam\n2026-12-03\tSlidingDoor\n");
    }

    [Fact]
    public void BrowsesTheDaysAndTheirFamilies()
    {
        CBrowseId day = Id("2026-12-03"), door = Id("SingleDoor"), found = default;
        Block24_03 res = default;
        GetRootItems(Ctx, &res);
        Assert.Equal(["2026-12-03", "2026-12-01"], List(res));
        GetFolderChildren(Ctx, &day, &res);
        Assert.Equal(["SteelBeam", "SlidingDoor"], List(res));
        Assert.Equal(0, GetFolderItems(Ctx, &day, &res));
        // A day's families come back as children, and GetFolderItems succeeds with none.
        Assert.Empty(List(res));
        Assert.Equal(["2026-12-03", "2"], Values(&GetFoldersProperties, Ctx, ["2026-12-03"], "Name", "Count"));
        // An item has no Count, so that value reads empty.
        Assert.Equal(["Steel beam", ""], Values(&GetItemsProperties, Ctx, ["SteelBeam"], "Name", "Count"));
        Assert.Equal(0, GetBrowseIdByInternalName(Ctx, (am*)&door, &found));
        GetItemParents(Ctx, &door, &res);
        Assert.Equal(["2026-12-01"], List(res));
    }

    [Fact]
    public void RemovedItemIsGoneForANewContext()
    {
        CBrowseId day = Id("2026-12-03");
        Block24_03 res = default;
        fixed (char* id = "SteelBeam")
        {
            Assert.Equal(0, RemoveHistoryItem(Ctx, id));
            Assert.Equal(E_FAIL, RemoveHistoryItem(Ctx, id));
            Assert.Equal(E_INVALIDARG, RemoveHistoryItem(Context(Library, folder), id));
        }
        GetFolderChildren(Ctx, &day, &res);
        Assert.Equal(["SlidingDoor"], List(res));
    }
}

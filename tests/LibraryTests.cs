/// <summary>
/// Tests the Library context, made fresh for each test on content.tsv in English, through its
/// browsing, property, lookup, category-tree, link-name and filter entry points. Each case pins the
/// exact ids or values answered for the Doors, Windows and Beams categories and their families.
/// ErrorPaths pins the E_INVALIDARG and E_FAIL answers.
/// </summary>
public unsafe class LibraryTests
{
    private readonly CContext* ctx = Context(Library);

    private List<string> Browse(delegate*<CContext*, CBrowseId*, Block24_03*, int> call, string id)
    {
        CBrowseId folder = Id(id);
        Block24_03 res = default;
        Assert.Equal(0, call(ctx, &folder, &res));
        return List(res);
    }

    [Fact]
    public void BrowsesCategoriesAndFamilies()
    {
        Block24_03 res = default;
        GetRootItems(ctx, &res);
        Assert.Equal(["Doors", "Windows", "Beams"], List(res));
        // Doors holds SingleDoor directly and SlidingDoor only under InteriorDoors. Items give the
        // direct families, contents add those of subfolders, children give the subfolders, and
        // GetChildrenOfBrowseId gives the subfolders and then the families.
        Assert.Equal(["SingleDoor"], Browse(&GetFolderItems, "Doors"));
        Assert.Equal(["SingleDoor", "SlidingDoor"], Browse(&GetFolderContents, "Doors"));
        Assert.Equal(["InteriorDoors"], Browse(&GetFolderChildren, "Doors"));
        Assert.Equal(["InteriorDoors", "SingleDoor"], Browse(&GetChildrenOfBrowseId, "Doors"));
    }

    [Fact]
    public void ChildrenWithParametersFillOneOrEveryParameter()
    {
        CBrowseId doors = Id("Doors");
        Block24_03 res = default;
        GetChildrenWithParameters(ctx, &doors, &res, false);
        Assert.Equal(["SingleDoor", "SlidingDoor"], List(res));
        GetChildrenWithParameters(ctx, &doors, &res, true);
        Assert.Equal(["SingleDoor"], List(res));
    }

    [Fact]
    public void ItemParentsAreNearestFirst()
    {
        // SlidingDoor sits in InteriorDoors, which sits in Doors, so the list climbs from the
        // nearest category.
        Assert.Equal(["InteriorDoors", "Doors"], Browse(&GetItemParents, "SlidingDoor"));
    }

    [Fact]
    public void PropertiesComeFromTheServer()
    {
        string[] ids = ["Doors", "SteelBeam"];
        // Values come per id, then per property: Doors has no Height, so its second value is
        // empty.
        Assert.Equal(["Doors", "", "Steel beam", "300"], Values(&GetFoldersProperties, ctx, ids, "Name", "Height"));
        Assert.Equal(["Steel"], Values(&GetItemsProperties, ctx, ["SteelBeam"], "Material"));
        Assert.Equal(["Beams"], Values(&GetBrowseIdsProperties, ctx, ["SteelBeam"], "Parent"));
        am name = default;
        SetText(&name, "SlidingDoor");
        Block24_07 all = default;
        Assert.Equal(0, GetCategoryProperties(ctx, &name, &all));
        Assert.Equal(["InternalName", "Kind", "Parent", "Library", "Name", "DerivedFrom", "Material", "Width"], Strings(&all, 16));
        // Offset 8 of each 16-byte PropertyData is its value, so the seventh element, Material,
        // reads Glass.
        Assert.Equal("Glass", Strings(&all, 16, 8)[6]);
    }

    [Fact]
    public void LooksUpByInternalName()
    {
        CBrowseId name = Id("InteriorDoors"), doors = Id("Doors"), res = default;
        Assert.Equal(0, GetBrowseIdByInternalName(ctx, (am*)&name, &res));
        Assert.Equal(0, GetCategoryByInternalName(ctx, (am*)&name, &doors, &res));
        Assert.Equal("InteriorDoors", Str(&res));
        // InteriorDoors is a category, so a family lookup by that name fails.
        Assert.Equal(E_FAIL, GetFamilyByInternalName(ctx, (am*)&name, &res));
        SetText(&name, "Beams");
        // Beams, a root category, is not found under Doors.
        Assert.Equal(E_FAIL, GetCategoryByInternalName(ctx, (am*)&name, &doors, &res));
        SetText(&name, "SteelBeam");
        Assert.Equal(0, GetFamilyByInternalName(ctx, (am*)&name, &res));
    }

    [Fact]
    public void CategoryTreeByNameOrInternalName()
    {
        CBrowseId sliding = Id("SlidingDoor");
        am res = default;
        GetCategoryTree(ctx, &sliding, ECategoryTreeType.InternalName, &res);
        Assert.Equal("Doors\\InteriorDoors", Str(&res));
        GetCategoryTree(Context(Library, lang: "fr"), &sliding, ECategoryTreeType.Name, &res);
        // With lang fr, Doors has a French name while InteriorDoors falls back to its plain name,
        // and the family itself is not part of the path.
        Assert.Equal("Portes\\Interior doors", Str(&res));
    }

    [Fact]
    public void FamilyLinkNamesNameTheBaseFamily()
    {
        am library = default, family = default;
        DerivedFamilyLinkNames names = default;
        SetText(&library, "Architecture");
        SetText(&family, "SlidingDoor");
        Assert.Equal(0, GetDerivedFamilyLinkNames(ctx, &library, &family, &names));
        // SlidingDoor derives from the family named Single door, and the library name passes
        // through unchanged.
        Assert.Equal(["Architecture", "Single door"], new[] { Str(&names), Str((am*)&names + 1) });
        SetText(&family, "SingleDoor");
        Assert.Equal(E_FAIL, GetFamilyLinkNames(ctx, &library, &family, &names));
        Assert.Equal(E_INVALIDARG, GetDerivedFamilyLinkNames(null, &library, &family, &names));
    }

    [Fact]
    public void FilterNarrowsLibraryAndBrowseStructureIsCleared()
    {
        Block24_03 res = default;
        // Text written at the filter pointer narrows the root categories, so Structure keeps only
        // Beams.
        SetText(GetFilterStruct(ctx), "Structure");
        GetRootItems(ctx, &res);
        Assert.Equal(["Beams"], List(res));
        sw* browse = GetBrowsingStructure(ctx);
        ClearBrowseStructure(browse);
        Assert.Equal(0, *(long*)browse);
    }

    [Fact]
    public void ErrorPaths()
    {
        Block24_03 res = default;
        CBrowseId unknown = Id("Nothing"), found = default;
        am empty = default;
        Assert.Equal(E_INVALIDARG, GetRootItems(null, &res));
        Assert.Equal(E_INVALIDARG, GetBrowseIdByInternalName(ctx, &empty, &found));
        Assert.Equal(E_FAIL, GetFolderItems(ctx, &unknown, &res));
        Assert.Equal(E_FAIL, GetItemParents(ctx, &unknown, &res));
        Block24_03 ids = Ids("Nothing");
        Block24_07 props = Props("Name");
        Block24_06 values = default;
        Assert.Equal(E_FAIL, GetItemsProperties(ctx, &ids, &props, &values));
        // A Search context answers E_INVALIDARG for this call before any lookup of the unknown id.
        Assert.Equal(E_INVALIDARG, GetChildrenWithParameters(Context(Search), &unknown, &res, false));
    }
}

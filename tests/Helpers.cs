/// <summary>
/// Builds the native inputs the tests hand to the module's entry points and reads the answers back.
/// Context opens a context of a given kind on content.tsv beside the test binaries, with a security
/// context for user test. Ids and Props fill vectors element by element through VecAdd and SetText.
/// Values runs an entry point that takes ids and property names and asserts that it succeeds.
/// </summary>
internal static unsafe class T
{
    internal static CContext* Context(BrowsingStructureType type, string folder = null, string lang = "en")
    {
        return CreateContext(type, Path.Combine(AppContext.BaseDirectory, "content.tsv"), folder ?? Folder(), lang,
            new CCServerProxies.Security.SecurityContext { UserName = "test" });
    }

    internal static string Folder()
    {
        // Each call makes a new temporary directory, so tests that share state across contexts
        // keep one folder in a field.
        return Directory.CreateTempSubdirectory().FullName;
    }

    internal static CBrowseId Id(string id)
    {
        CBrowseId result = default;
        SetText(&result, id);
        return result;
    }

    internal static Block24_03 Ids(params string[] ids)
    {
        Block24_03 result = default;
        foreach (string id in ids)
        {
            SetText(VecAdd(&result, 24), id);
        }
        return result;
    }

    // A PropertyData vector of "name=value" pairs; a name alone has an empty value.
    internal static Block24_07 Props(params string[] pairs)
    {
        Block24_07 result = default;
        foreach (string[] pair in pairs.Select(p => p.Split('=')))
        {
            byte* property = (byte*)VecAdd(&result, 16);
            SetText(property, pair[0]);
            // For "a=b=c" the split gives three parts, and only "b" becomes the value.
            SetText(property + 8, pair.ElementAtOrDefault(1));
        }
        return result;
    }

    internal static CSearchQueryData Query(string[] criteria, params string[] returns)
    {
        CSearchQueryData query = default;
        *(Block24_07*)&query = Props(criteria);
        *((Block24_07*)&query + 1) = Props(returns);
        return query;
    }

    internal static List<string> List(Block24_03 ids)
    {
        return Strings(&ids, 24);
    }

    // The values of the ids' properties, as the entry point answers them.
    internal static List<string> Values(delegate*<CContext*, Block24_03*, Block24_07*, Block24_06*, int> call, CContext* ctx, string[] ids, params string[] props)
    {
        Block24_03 list = Ids(ids);
        Block24_07 names = Props(props);
        Block24_06 res = default;
        Assert.Equal(0, call(ctx, &list, &names, &res));
        return Strings(&res, 24, 16);
    }
}

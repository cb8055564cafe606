/*
 * Checks the typed table, query handle and security handle helpers along with small character
 * helpers. A family table built for a named family reports which columns it has, their data types
 * and their evaluated values. Changing a column's type alters whether it can still be evaluated.
 * The content query and security handles are checked from creation through use to release.
 */
using JALRANIX_CMAPI.DataTypes;

public unsafe class TableAndHandleTests
{
    [Fact]
    public void FamilyTableColumnsAreTypedAndEvaluated()
    {
        am name = default;
        SetText(&name, "SingleDoor");
        CEncapFamilyTable* table = CreateFamilyTable(Context(Library), &name);
        // Reuses the same name struct to hold a column name the table lacks.
        SetText(&name, "Nothing");
        CTableEvaluator.EvaluateResult result = default;
        fixed (char* width = "Width", material = "Material", kind = "Kind")
        {
            Assert.True(HasColumn(table, width));
            Assert.False(HasColumn(table, material));
            Assert.False(HasColumnByName(table, &name));
            Assert.Equal(ColumnDataType.Double, GetColumnDataType(table, width));
            Assert.True(TryEvaluateColumn(table, width, &result));
            // A Double column's value is read from the first bytes of the result.
            Assert.Equal(900.0, *(double*)&result);
            Assert.True(TryEvaluateColumn(table, kind, &result));
            // A text value is read from the slot just past the first am-sized field of the result.
            Assert.Equal("Family", Str((am*)&result + 1));
            SetColumnDataType(table, kind, ColumnDataType.Double);
            // Once the text column is declared Double, evaluating it returns false.
            Assert.False(TryEvaluateColumn(table, kind, &result));
        }
    }

    [Fact]
    public void ContentQueryHandleCarriesTheQueryUntilFreed()
    {
        CSearchQueryData query = Query(["Kind=Family"], "Width=900", "Height");
        am lang = default;
        SetText(&lang, "fr");
        var handle = (ContentQueryHandle*)CreateContentQueryHandle(&query, &lang);
        var content = GetContentQuery(handle);
        // The extra constraint comes before the one given in the list.
        Assert.Equal(["Width=900", "Kind=Family"], content.constraintFields.Select(c => c.name + "=" + c.value));
        // InternalName is put ahead of the requested return fields.
        Assert.Equal(["InternalName", "Width", "Height"], content.returnFields.Select(r => r.name));
        Assert.Equal("fr", content.lang);
        FreeContentQueryHandle(handle);
        // A freed handle no longer yields its query and throws instead.
        Assert.Throws<InvalidOperationException>(() => GetContentQuery(handle));
    }

    [Fact]
    public void SecurityHandleIsRetargetedAndFreed()
    {
        long slot;
        // The local long serves as the handle's storage, and freeing the handle zeroes it.
        var handle = AllocSecurityHandle((SecurityHandle*)&slot);
        Assert.Null(GetSecurityContext(handle));
        var user = new CCServerProxies.Security.SecurityContext();
        Assert.Same(user, GetSecurityContext(SetSecurityContext(handle, user)));
        FreeSecurityHandle(handle);
        Assert.Equal(0, slot);
    }

    [Fact]
    public void CharacterHelpers()
    {
        am text = default;
        SetText(&text, "a");
        Assert.True(EqualsChar(&text, 'a'));
        SetText(&text, "ab");
        Assert.False(EqualsChar(&text, 'a'));
        // Redirects standard input so the next read returns 'x'.
        Console.SetIn(new StringReader("x"));
        Assert.Equal('x', ReadNextChar());
    }
}

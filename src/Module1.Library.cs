/*
 * Answers Library browse requests by querying the content server through the ContentServiceProxy
 * held in the context. Every entry is a row with fields such as InternalName, Kind and Parent;
 * categories form a tree through Parent, with an empty Parent at the roots, and families sit
 * beneath categories. Helpers build constraint queries, walk Parent links to collect ancestors and
 * recurse into sub-categories. The exported functions fill result vectors with ids, or return
 * E_FAIL when an id is unknown or not of the required kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ATL;
using CCServerProxies;
using NativeInterop;

internal partial class Module1
{
    // The fields every entry has; properties beyond them are the Parameters of its categories.
    private static readonly string[] EntryFields = { "InternalName", "Kind", "Parent", "Library", "Name", "DerivedFrom", "Parameters" };

    // Sends the query to the content server with the context's language and security context.
    private static unsafe string[][] Run(CContext* pCtx, ContentQuery query)
    {
        ContentServiceProxy proxy = Managed<ContentServiceProxy>(fsc(fyp(pCtx)));
        // The security context and language are read from offsets 56 and 48 of the context block
        // on every call, so each query carries the current values.
        proxy.SecurityContextValue = GetSecurityContext((SecurityHandle*)((long*)pCtx + 7));
        query.lang = Str((long*)pCtx + 6);
        return proxy.Query(query);
    }

    // The rows, as the values of the returns, whose fields equal the (name, value) pairs of where;
    // a library name set in the filter narrows them to that library.
    private static unsafe string[][] Query(CContext* pCtx, string[] returns, params string[] where)
    {
        var constraints = new List<QueryConstraint>();
        // where holds alternating names and values and needs an even length: {"Kind", "Family",
        // "Parent", "Doors"} gives two constraints.
        for (int i = 0; i < where.Length; i += 2)
        {
            constraints.Add(new QueryConstraint { name = where[i], value = where[i + 1] });
        }
        FilterStruct* filter = fsd(fyp(pCtx));
        // The filter starts with a text; when it is not empty, every query is limited to that
        // library.
        if (!IsEmpty((ed*)filter))
        {
            constraints.Add(new QueryConstraint { name = "Library", value = Str(filter) });
        }
        return Run(pCtx, new ContentQuery
        {
            constraintFields = constraints.ToArray(),
            returnFields = returns.Select(name => new QueryReturn { name = name }).ToArray(),
        });
    }

    private static unsafe List<string> Names(CContext* pCtx, params string[] where)
    {
        return Query(pCtx, new[] { "InternalName" }, where).Select(row => row[0]).ToList();
    }

    // The field of the entry, or null when there is no such entry.
    private static unsafe string Field(CContext* pCtx, string id, string field)
    {
        return LibraryValues(pCtx, id, new[] { field })?[0];
    }

    private static unsafe string[] LibraryValues(CContext* pCtx, string id, string[] fields)
    {
        // Null when no row has the id; when several rows match, only the first is used.
        return Query(pCtx, fields, "InternalName", id).FirstOrDefault();
    }

    // The categories above the entry, nearest first, or null when there is no such entry.
    private static unsafe List<string> Ancestors(CContext* pCtx, string id)
    {
        // A null Parent means the entry itself does not exist, while an empty Parent means it is a
        // root.
        string parent = Field(pCtx, id, "Parent");
        if (parent == null)
        {
            return null;
        }
        var ancestors = new List<string>();
        // Each step is one query. For a family under Doors, which sits under the root Openings,
        // the result is {Doors, Openings}.
        for (; !string.IsNullOrEmpty(parent); parent = Field(pCtx, parent, "Parent"))
        {
            ancestors.Add(parent);
        }
        return ancestors;
    }

    // The entries of the kind in the category; deep adds those of every sub-category.
    private static unsafe List<string> Under(CContext* pCtx, string category, string kind, bool deep)
    {
        // Depth first: the category's own entries come before those of each sub-category, and each
        // category visited costs two queries.
        List<string> ids = Names(pCtx, "Kind", kind, "Parent", category);
        if (deep)
        {
            foreach (string sub in Names(pCtx, "Kind", "Category", "Parent", category))
            {
                ids.AddRange(Under(pCtx, sub, kind, true));
            }
        }
        return ids;
    }

    private static unsafe bool IsCategory(CContext* pCtx, string id)
    {
        return Field(pCtx, id, "Kind") == "Category";
    }

    // Sets the id when the entry exists and is of the kind (any kind when null).
    private static unsafe int Find(CContext* pCtx, string id, string kind, CBrowseId* res)
    {
        string found = Field(pCtx, id, "Kind");
        // A missing entry and an entry of the wrong kind both return E_FAIL and leave res unset.
        if (found == null || (kind != null && found != kind))
        {
            return E_FAIL;
        }
        SetText(res, id);
        return 0;
    }

    internal static unsafe int ftx(CContext* pCtx, Block24_03* res)
    {
        // Root categories are those whose Parent is empty.
        return Fill(res, Names(pCtx, "Kind", "Category", "Parent", ""));
    }

    internal static unsafe int fty(CContext* pCtx, CBrowseId* folderId, bool all, Block24_03* res)
    {
        string id = Str(folderId);
        // all lists families through every sub-category; without it, only the category's direct
        // families are listed.
        return IsCategory(pCtx, id) ? Fill(res, Under(pCtx, id, "Family", all)) : E_FAIL;
    }

    internal static unsafe int ftz(CContext* pCtx, CBrowseId* folderId, Block24_03* res)
    {
        string id = Str(folderId);
        return IsCategory(pCtx, id) ? Fill(res, Under(pCtx, id, "Category", false)) : E_FAIL;
    }

    internal static unsafe int fuo(CContext* pCtx, CBrowseId* brId, Block24_03* res)
    {
        string id = Str(brId);
        // Lists everything whose Parent is the category, families and sub-categories alike.
        return IsCategory(pCtx, id) ? Fill(res, Names(pCtx, "Parent", id)) : E_FAIL;
    }

    // The families under the category that fill one of its Parameters, or every one with all.
    internal static unsafe int fun(CContext* pCtx, CBrowseId* brId, Block24_03* res, bool all)
    {
        string id = Str(brId);
        if (!IsCategory(pCtx, id))
        {
            return E_FAIL;
        }
        // IsCategory has already confirmed the entry, so Parameters is not null here. With no
        // parameters, Any is false and All is true for every family, so all=false yields nothing
        // and all=true yields every family.
        string[] parameters = Field(pCtx, id, "Parameters").Split(';', StringSplitOptions.RemoveEmptyEntries);
        return Fill(res, Under(pCtx, id, "Family", true).Where(family =>
        {
            // One query per family anywhere below the category.
            string[] values = LibraryValues(pCtx, family, parameters);
            return all ? values.All(v => v != "") : values.Any(v => v != "");
        }));
    }

    internal static unsafe int fue(CContext* pCtx, CBrowseId* brId, Block24_03* res)
    {
        List<string> ancestors = Ancestors(pCtx, Str(brId));
        return ancestors == null ? E_FAIL : Fill(res, ancestors);
    }

    internal static unsafe int fuh(CContext* pCtx, am* internalName, CBrowseId* res)
    {
        return Find(pCtx, Str(internalName), null, res);
    }

    internal static unsafe int fuj(CContext* pCtx, am* internalName, CBrowseId* res)
    {
        return Find(pCtx, Str(internalName), "Family", res);
    }

    internal static unsafe int fuk(CContext* pCtx, am* internalName, CBrowseId* within, CBrowseId* res)
    {
        string id = Str(internalName);
        List<string> ancestors = Ancestors(pCtx, id);
        // within must be among the entry's ancestors, and the entry itself must then be a
        // category.
        if (ancestors == null || !ancestors.Contains(Str(within)))
        {
            return E_FAIL;
        }
        return Find(pCtx, id, "Category", res);
    }

    internal static unsafe int fub(CContext* pCtx, Block24_03* ids, Block24_07* props, Block24_06* res)
    {
        return Values(pCtx, ids, props, res, &LibraryValues);
    }

    internal static unsafe int fud(CContext* pCtx, Block24_03* ids, Block24_07* props, Block24_06* res)
    {
        return fub(pCtx, ids, props, res);
    }

    internal static unsafe int fup(CContext* pCtx, Block24_03* ids, Block24_07* props, Block24_06* res)
    {
        return fub(pCtx, ids, props, res);
    }

    // Every property the entry fills, as PropertyData {name, value}.
    internal static unsafe int fyy(CContext* pCtx, am* name, Block24_07* res)
    {
        string id = Str(name);
        List<string> ancestors = Ancestors(pCtx, id);
        if (ancestors == null)
        {
            return E_FAIL;
        }
        // The fields are the fixed EntryFields followed by the Parameters of the entry and of each
        // of its ancestors, with duplicates dropped. A category Doors with Parameters
        // "Width;Height" adds Width and Height after Parameters.
        string[] fields = EntryFields.Concat(ancestors.Prepend(id)
            .SelectMany(a => Field(pCtx, a, "Parameters").Split(';', StringSplitOptions.RemoveEmptyEntries)))
            .Distinct().ToArray();
        string[] values = LibraryValues(pCtx, id, fields);
        // res is cleared first, and only fields whose value is not empty are added to it.
        VecClear(res, 16, 2);
        for (int i = 0; i < fields.Length; i++)
        {
            if (values[i] != "")
            {
                byte* property = (byte*)VecAdd(res, 16);
                SetText(property, fields[i]);
                SetText(property + 8, values[i]);
            }
        }
        return 0;
    }

    // The entry's category path from the root, joined with '\'.
    internal static unsafe int fuq(CContext* pCtx, CBrowseId* familyBrId, ECategoryTreeType treeType, am* res)
    {
        List<string> ancestors = Ancestors(pCtx, Str(familyBrId));
        if (ancestors == null)
        {
            return E_FAIL;
        }
        // Ancestors come nearest first, so reversing puts the root first, as in Openings\Doors;
        // the entry itself is not part of the path.
        ancestors.Reverse();
        // With ECategoryTreeType.Name each step costs one more query to fetch that category's
        // Name; otherwise ids are joined.
        SetText(res, string.Join("\\", ancestors.Select(a => treeType == ECategoryTreeType.Name ? Field(pCtx, a, "Name") : a)));
        return 0;
    }

    // The library and name of the family that the library's family derives from.
    internal static unsafe int fur(CContext* pCtx, am* libraryName, am* familyID, DerivedFamilyLinkNames* dfln)
    {
        if (pCtx == null)
        {
            return E_INVALIDARG;
        }
        // The family must match the id, the library and Kind Family; its DerivedFrom value is then
        // looked up as an InternalName.
        string[][] family = Query(pCtx, new[] { "DerivedFrom" }, "InternalName", Str(familyID), "Library", Str(libraryName), "Kind", "Family");
        string[] parent = family.Length == 0 ? null : LibraryValues(pCtx, family[0][0], new[] { "Library", "Name" });
        if (parent == null)
        {
            return E_FAIL;
        }
        // Library goes into the first text of dfln and Name into the second.
        SetText(dfln, parent[0]);
        SetText((am*)dfln + 1, parent[1]);
        return 0;
    }

    internal static unsafe int fug(CContext* pCtx, Block24_03* res)
    {
        // Lists the ids of the saved searches, in stored order.
        return Fill(res, Searches(pCtx).Items.Select(s => s.Id));
    }
}

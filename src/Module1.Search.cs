/*
 * Stores saved searches, each a name plus criteria and return pairs, in a JSON store reached
 * through a GCHandle in the context, and answers the search browse structure from it. A saved
 * search runs by flattening its criteria, and every return that carries a value, into name/value
 * constraints for the Library query code, optionally narrowed by Kind. gjg runs a query passed
 * directly as native query data through a content-query handle. gpk, gjk and gjl add, delete and
 * rename saved searches, and each writes the file after a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ATL;
using CCServerProxies;
using NativeInterop;

// A saved search: its criteria and returns as {name, value} pairs.
internal record SavedSearch(string Id, string Name, string[][] Criteria, string[][] Returns);

internal partial class Module1
{
    private static unsafe Store<SavedSearch> Searches(CContext* pCtx)
    {
        return Managed<Store<SavedSearch>>(fsm(fyp(pCtx)));
    }

    private static unsafe SavedSearch SearchById(CContext* pCtx, string id)
    {
        return Searches(pCtx).Items.Find(s => s.Id == id);
    }

    private static unsafe string[][] Pairs(void* vector)
    {
        // Pairs each element's text at byte 0 with its text at byte 8, giving {name, value} arrays
        // such as {Parent, Doors}.
        return Strings(vector, 16).Zip(Strings(vector, 16, 8), (name, value) => new[] { name, value }).ToArray();
    }

    // The entries of the kind (any kind when null) that the saved search finds.
    private static unsafe List<string> Found(CContext* pCtx, SavedSearch search, string kind)
    {
        // Criterion {Parent, Doors} with kind Family flattens to {Parent, Doors, Kind, Family};
        // returns with an empty value add nothing.
        var where = search.Criteria.Concat(search.Returns.Where(r => r[1] != "")).SelectMany(pair => pair).ToList();
        if (kind != null)
        {
            where.AddRange(new[] { "Kind", kind });
        }
        return Names(pCtx, where.ToArray());
    }

    private static unsafe string[] SearchValues(CContext* pCtx, string id, string[] names)
    {
        SavedSearch search = SearchById(pCtx, id);
        // Name comes from the search itself; any other property is the value of the first
        // criterion with that name, or "" when there is none.
        return search == null ? null : names.Select(n => n == "Name" ? search.Name : search.Criteria.FirstOrDefault(c => c[0] == n)?[1] ?? "").ToArray();
    }

    internal static unsafe void ConvertConstraints(CSearchQueryData* pQuery, List<QueryConstraint> constraints)
    {
        foreach (string[] criterion in Pairs(pQuery))
        {
            constraints.Add(new QueryConstraint { name = criterion[0], value = criterion[1] });
        }
    }

    // InternalName first, then one return per requested return; one that carries a value also
    // constrains.
    internal static unsafe void ConvertReturns(CSearchQueryData* pQuery, List<QueryReturn> returns, List<QueryConstraint> constraints)
    {
        returns.Add(new QueryReturn { name = "InternalName" });
        // The returns vector sits right after the criteria vector in the query data.
        foreach (string[] ret in Pairs((Block24_07*)pQuery + 1))
        {
            returns.Add(new QueryReturn { name = ret[0] });
            if (ret[1] != "")
            {
                constraints.Add(new QueryConstraint { name = ret[0], value = ret[1] });
            }
        }
    }

    internal static unsafe int gjg(CContext* pCtx, CSearchQueryData* pQuery, Block24_03* res)
    {
        // The handle is built from the query data and the context's language, and the finally
        // block destroys it on every path.
        void* handle = CreateContentQueryHandle(pQuery, (am*)((long*)pCtx + 6));
        try
        {
            ContentQuery query = GetContentQuery((ContentQueryHandle*)handle);
            // A query with no constraint array is rejected with E_INVALIDARG instead of being
            // sent.
            if (query.constraintFields == null)
            {
                return E_INVALIDARG;
            }
            // Field 0 of each row is taken as the result id.
            return Fill(res, Run(pCtx, query).Select(row => row[0]));
        }
        finally
        {
            DestroyContentQueryHandle(handle);
        }
    }

    // Adds the search and saves; a name already saved fails unless overwrite.
    internal static unsafe int gpk(CSavedSearchesData* data, CUserSearchData* search, bool overwrite)
    {
        Store<SavedSearch> store = Managed<Store<SavedSearch>>(data);
        string name = Str(search);
        // Searches are matched by name, not id; overwriting keeps the existing id, so browse ids
        // for that search stay the same.
        int index = store.Items.FindIndex(s => s.Name == name);
        if (index >= 0 && !overwrite)
        {
            return E_FAIL;
        }
        // The criteria vector starts 8 bytes into the search data, after its name text, and the
        // returns vector follows it.
        var query = (Block24_07*)((long*)search + 1);
        var saved = new SavedSearch(index >= 0 ? store.Items[index].Id : Guid.NewGuid().ToString("N"), name, Pairs(query), Pairs(query + 1));
        if (index >= 0)
        {
            store.Items[index] = saved;
        }
        else
        {
            store.Items.Add(saved);
        }
        store.Save();
        return 0;
    }

    internal static unsafe int gjk(CContext* pCtx, char* strSearchId)
    {
        Store<SavedSearch> store = Searches(pCtx);
        string id = new string(strSearchId);
        // An unknown id returns E_FAIL without writing the file.
        if (store.Items.RemoveAll(s => s.Id == id) == 0)
        {
            return E_FAIL;
        }
        store.Save();
        return 0;
    }

    internal static unsafe int gjl(CContext* pCtx, char* strSearchId, char* newName)
    {
        Store<SavedSearch> store = Searches(pCtx);
        string id = new string(strSearchId);
        int index = store.Items.FindIndex(s => s.Id == id);
        if (index < 0)
        {
            return E_FAIL;
        }
        // Renaming does not check names for duplicates, unlike gpk.
        store.Items[index] = store.Items[index] with { Name = new string(newName) };
        store.Save();
        return 0;
    }

    internal static unsafe int giw(CContext* pCtx, Block24_03* res)
    {
        return fug(pCtx, res);
    }

    private static unsafe int FoundBy(CContext* pCtx, CBrowseId* search, string kind, Block24_03* res)
    {
        SavedSearch saved = SearchById(pCtx, Str(search));
        // A search id that is not saved returns E_FAIL; otherwise the search is run again on every
        // call.
        return saved == null ? E_FAIL : Fill(res, Found(pCtx, saved, kind));
    }

    internal static unsafe int gix(CContext* pCtx, CBrowseId* search, Block24_03* res)
    {
        return FoundBy(pCtx, search, "Family", res);
    }

    internal static unsafe int giy(CContext* pCtx, CBrowseId* search, Block24_03* res)
    {
        return FoundBy(pCtx, search, "Category", res);
    }

    internal static unsafe int gjb(CContext* pCtx, Block24_03* ids, Block24_07* props, Block24_06* res)
    {
        return Values(pCtx, ids, props, res, &SearchValues);
    }

    internal static unsafe int gjc(CContext* pCtx, Block24_03* ids, Block24_07* props, Block24_06* res)
    {
        return fud(pCtx, ids, props, res);
    }

    internal static unsafe int gje(CContext* pCtx, CBrowseId* item, Block24_03* res)
    {
        string id = Str(item);
        // Runs every saved search to find those whose results include the item, which costs one
        // Library query per search.
        return Fill(res, Searches(pCtx).Items.Where(s => Found(pCtx, s, null).Contains(id)).Select(s => s.Id).ToList());
    }

    internal static unsafe int gjv(CContext* pCtx, am* internalName, CBrowseId* res)
    {
        string name = Str(internalName);
        // Succeeds when any saved search finds the family, and then sets res to the name itself.
        if (!Searches(pCtx).Items.Any(s => Found(pCtx, s, "Family").Contains(name)))
        {
            return E_FAIL;
        }
        SetText(res, name);
        return 0;
    }
}

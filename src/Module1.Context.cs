using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using ATL;
using CCServerProxies;
using NativeInterop;

// Managed state kept behind a GCHandle in a native block: a list saved as JSON in a file.
internal class Store<T>
{
    internal string Path;
    internal List<T> Items = new List<T>();

    internal void Load()
    {
        if (File.Exists(Path))
        {
            Items = JsonSerializer.Deserialize<List<T>>(File.ReadAllText(Path));
        }
    }

    internal void Save()
    {
        File.WriteAllText(Path, JsonSerializer.Serialize(Items));
    }
}

internal partial class Module1
{
    // -2147467259 is the HRESULT E_FAIL (0x80004005): a missing id or name.
    internal const int E_FAIL = -2147467259;

    // -2147024809 is the HRESULT E_INVALIDARG (0x80070057).
    internal const int E_INVALIDARG = -2147024809;

    // A CContext block holds, at these offsets: 0 the BrowsingStructureType, 8 the browse structure
    // (sw*), 16 the FilterStruct*, 24 the favorites, 32 the history, 40 the saved searches, 48 the
    // language (am), 56 the SecurityHandle.
    internal static unsafe CContext* CreateContext(BrowsingStructureType type, string url, string folder, string lang, CCServerProxies.Security.SecurityContext security)
    {
        long* ctx = (long*)@new(64);
        ctx[0] = (long)type;
        ctx[1] = NewHandle(new ContentServiceProxy { Url = url });
        ctx[2] = (long)@new(8);
        am storage = default;
        SetText(&storage, folder);
        ctx[3] = (long)CreateFavoritesData(&storage);
        Empty(&storage);
        var history = new HistoryData { Path = Path.Combine(folder, "History.txt") };
        history.Load();
        ctx[4] = NewHandle(history);
        var searches = new Store<SavedSearch> { Path = Path.Combine(folder, "SavedSearches.json") };
        searches.Load();
        ctx[5] = NewHandle(searches);
        SetText(ctx + 6, lang);
        SetSecurityContext(AllocSecurityHandle((SecurityHandle*)(ctx + 7)), security);
        return (CContext*)ctx;
    }

    // An 8-byte native block that holds a GCHandle to the state.
    private static unsafe long NewHandle(object state)
    {
        void* block = @new(8);
        *(long*)block = (long)(IntPtr)GCHandle.Alloc(state);
        return (long)block;
    }

    private static unsafe T Managed<T>(void* block)
    {
        return (T)((GCHandle)new IntPtr(*(long*)block)).Target;
    }

    internal static unsafe string Str(void* text)
    {
        return new string(GetString((ed*)text));
    }

    // The strings at the start of each element of a vector of elements of the given size.
    internal static unsafe List<string> Strings(void* vector, ulong size, int offset = 0)
    {
        var list = new List<string>();
        for (byte* e = *(byte**)vector; e < *((byte**)vector + 1); e += size)
        {
            list.Add(Str(e + offset));
        }
        return list;
    }

    private static unsafe int Fill(Block24_03* res, IEnumerable<string> ids)
    {
        fuv(res);
        foreach (string id in ids)
        {
            SetText(VecAdd(res, 24), id);
        }
        return 0;
    }

    // One ReturnValue {id, property, value} per id and requested property, in order; lookup gives
    // an id's values of the properties, or null when the id is unknown.
    private static unsafe int Values(CContext* pCtx, Block24_03* ids, Block24_07* props, Block24_06* res, delegate*<CContext*, string, string[], string[]> lookup)
    {
        fqo(res);
        string[] names = Strings(props, 16).ToArray();
        foreach (string id in Strings(ids, 24))
        {
            string[] values = lookup(pCtx, id, names);
            if (values == null)
            {
                return E_FAIL;
            }
            for (int i = 0; i < names.Length; i++)
            {
                byte* value = (byte*)VecAdd(res, 24);
                SetText(value, id);
                SetText(value + 8, names[i]);
                SetText(value + 16, values[i]);
            }
        }
        return 0;
    }

    internal static unsafe CContext* fyp(CContext* pCtx)
    {
        return pCtx;
    }

    internal static unsafe BrowsingStructureType fsj(CContext* data)
    {
        return (BrowsingStructureType)(*(long*)data);
    }

    internal static unsafe sw* fsc(CContext* data)
    {
        return ((sw**)data)[1];
    }

    internal static unsafe FilterStruct* fsd(CContext* data)
    {
        return ((FilterStruct**)data)[2];
    }

    internal static unsafe CFavoritesData* fsn(CContext* data)
    {
        return ((CFavoritesData**)data)[3];
    }

    internal static unsafe CHistoryData* fsk(CContext* data)
    {
        return ((CHistoryData**)data)[4];
    }

    internal static unsafe CSavedSearchesData* fsm(CContext* data)
    {
        return ((CSavedSearchesData**)data)[5];
    }

    internal static unsafe void fsv(sw* self)
    {
        ((GCHandle)new IntPtr(*(long*)self)).Free();
        *(long*)self = 0;
    }
}

/*
 * Thin native-interop helpers for a browsing layer. Small wrapper initializers write a single
 * pointer into the first 8 bytes of a block and return that block. Release and clear helpers
 * reinterpret their argument and forward it to one routine. Column helpers look up a column in a
 * family table by ID. Two handle types keep a managed ContentQuery or SecurityContext reachable
 * from native memory through a GCHandle stored as a long. Each browse entry point checks the
 * context, reads the browsing structure type through fsj(fyp(ctx)), and dispatches to the routine
 * for that type, returning E_INVALIDARG for any type it doesn't list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using JALRANIX_CMAPI;
using ATL;
using CCServerProxies;
using NativeInterop;

internal partial class Module1
{
    /// <summary>
    /// The same address is passed twice under two pointer types, so evb gets the list header both
    /// as the container layout and as its node view.
    /// </summary>
    internal static unsafe void ResetListHead(na* self)
    {
        evb((LayoutBlock16_94*)self, (nd*)self);
    }

    /// <summary>
    /// Only _Pnode is stored, in the 8-byte slot at self; _Plist is accepted but never written.
    /// Returning self lets the caller use the initialized block directly. InitNodeWrapper,
    /// InitPropertyList, InitBlockNode and the other Init* helpers below follow this same pattern.
    /// </summary>
    internal static unsafe LayoutBlock8_67* InitNodePointer(LayoutBlock8_67* self, NativeRecord105_40B* _Pnode, LayoutBlock16_94* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    /// <summary>
    /// This is a reinterpretation of the same address; nothing is copied or allocated.
    /// </summary>
    internal static unsafe nd* CastToListNode(na* self)
    {
        return (nd*)self;
    }

    /// <summary>
    /// ReleaseNodeHandle and ReleaseBucket both end in evn through the same nj cast, so the two
    /// layout types share one release routine.
    /// </summary>
    internal static unsafe void ReleaseNodeHandle(LayoutBlock16_3* self)
    {
        evn((nj*)self);
    }

    internal static unsafe void ReleaseBucket(LayoutBlock16_35* self)
    {
        evn((nj*)self);
    }

    /// <summary>
    /// Same two-view call pattern as ResetListHead, here with fah on the tree header.
    /// </summary>
    internal static unsafe void ResetTreeHead(oe* self)
    {
        fah((LayoutBlock16_104*)self, (ol*)self);
    }

    internal static unsafe void ResetFamilyMapping(CEncapFamilyMapping* self, CEncapFamilyColumn* pCol)
    {
    }

    /// <summary>
    /// DisposeHandle and ReleaseBufferHandle both forward to eqz through an mh cast.
    /// </summary>
    internal static unsafe void DisposeHandle(LayoutBlock16_30* self)
    {
        eqz((mh*)self);
    }

    internal static unsafe void ReleaseOperator(LayoutBlock16_45* self)
    {
        fay((oq*)self);
    }

    internal static unsafe void ReleaseBufferHandle(LayoutBlock16_62* self)
    {
        eqz((mh*)self);
    }

    /// <summary>
    /// The result is true only when the column is found and HasValue reports true for it.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasColumn(CEncapFamilyTable* self, char* colID)
    {
        CEncapFamilyColumn* column = FindColumn(self, colID);
        bool result = false;
        // A failed lookup yields false without calling HasValue.
        if (column != null)
        {
            result = HasValue(column);
        }
        return result;
    }

    /// <summary>
    /// The result of FindColumn goes straight to GetDataType, with no null test of the kind
    /// HasColumn makes, so an unknown colID reaches GetDataType as whatever FindColumn returned.
    /// </summary>
    internal static unsafe JALRANIX_CMAPI.DataTypes.ColumnDataType GetColumnDataType(CEncapFamilyTable* self, char* colID)
    {
        return GetDataType(FindColumn(self, colID));
    }

    /// <summary>
    /// The lookup result goes unchecked to SetDataType, in the same way as GetColumnDataType.
    /// </summary>
    internal static unsafe void SetColumnDataType(CEncapFamilyTable* self, char* colID, JALRANIX_CMAPI.DataTypes.ColumnDataType dataType)
    {
        SetDataType(FindColumn(self, colID), dataType);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TryEvaluateColumn(CEncapFamilyTable* self, char* colID, CTableEvaluator.EvaluateResult* evalResult)
    {
        // The evaluation result is written through evalResult by Evaluate, and its return value
        // becomes this method's result.
        return Evaluate(FindColumn(self, colID), evalResult);
    }

    /// <summary>
    /// The string object is turned into a character pointer with GetString before the lookup. The
    /// found-and-has-value decision is then left to FoundWithValue, where HasColumn makes the null
    /// test inline.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasColumnByName(CEncapFamilyTable* self, am* strColID)
    {
        return FoundWithValue(FindColumn(self, GetString((ed*)strColID)));
    }

    internal static unsafe void ClearStorage(Block24_09* self)
    {
        ffu(self);
    }

    /// <summary>
    /// The byte count is _Count * 8 because each element is a column pointer. For example, 5
    /// columns release 40 bytes. The self allocator is not used.
    /// </summary>
    internal static unsafe void DeallocateColumnArray(pe* self, CEncapFamilyColumn** _Ptr, ulong _Count)
    {
        delete(_Ptr, _Count * 8);
    }

    internal static unsafe void DestroyColumnRange(CEncapFamilyColumn** _First, CEncapFamilyColumn** _Last, pe* _Al)
    {
    }

    internal static unsafe void ResetStreamBase(pl* self)
    {
        fit((LayoutBlock16_107*)self, (px*)self);
    }

    internal static unsafe void ReleaseStreamHandle(pm* self)
    {
        fif(self);
    }

    /// <summary>
    /// ReleaseQueue only delegates to FreeBuffer, which holds the actual teardown order.
    /// </summary>
    internal static unsafe void ReleaseQueue(js* self)
    {
        FreeBuffer(self);
    }

    /// <summary>
    /// The &amp;&amp; short-circuits, so GetAt(…, 0) runs only when the length is exactly 1, and an
    /// empty string returns false without being indexed. For example, "a" against 'a' is true,
    /// while "ab" fails at the length check.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool EqualsChar(am* str1, [MarshalAs(UnmanagedType.U2)] char ch2)
    {
        return GetLength((ed*)str1) == 1 && GetAt((ed*)str1, 0) == ch2;
    }

    /// <summary>
    /// The first 8 bytes of self hold a pointer to a 24-byte head block. fiu receives that pointer
    /// while the block is still allocated, and only afterwards is the block deleted with its
    /// 24-byte size. Reversing the two lines would give fiu freed memory.
    /// </summary>
    internal static unsafe void FreeBuffer(js* self)
    {
        fiu((kn*)self, *(long*)self);
        delete((void*)*(long*)self, 24);
    }

    internal static unsafe void ReleaseLockHandle(lc* self)
    {
        fjg((le*)self);
    }

    internal static unsafe void ReleaseIterator(LayoutBlock16_48* self)
    {
        fjf((qa*)self);
    }

    /// <summary>
    /// Same header-as-two-views call pattern, here with dht.
    /// </summary>
    internal static unsafe void ClearSimpleCache(SimpleCache* self)
    {
        dht((LayoutBlock16_97*)self, (bj*)self);
    }

    internal static unsafe void ClearLocalizedCache(LocalizedCache* self)
    {
        flh((LayoutBlock16_101*)self, (qo*)self);
    }

    internal static unsafe void ReleaseQueueNode(LayoutBlock16_42* self)
    {
        flx((qt*)self);
    }

    internal static unsafe void ReleaseTreeNodeRoot(ra* self)
    {
        fnp((LayoutBlock16_99*)self, (rv*)self);
    }

    internal static unsafe void ReleaseTreeLeaf(rb* self)
    {
        fnm((LayoutBlock16_106*)self, (ru*)self);
    }

    internal static unsafe void ReleaseTreeSentinel(rc* self)
    {
        fnj((LayoutBlock16_122*)self, (rt*)self);
    }

    /// <summary>
    /// The handle is treated as a string object and emptied in place.
    /// </summary>
    internal static unsafe void ClearStringHandle(rf* self)
    {
        Empty((am*)self);
    }

    internal static unsafe LayoutBlock8_72* InitNodeWrapper(LayoutBlock8_72* self, NativeRecord110_48B* _Pnode, LayoutBlock16_99* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    /// <summary>
    /// ReleaseMapHandle and ReleaseMapNode both end in foi through an sg cast.
    /// </summary>
    internal static unsafe void ReleaseMapHandle(LayoutBlock16_31* self)
    {
        foi((sg*)self);
    }

    internal static unsafe void ReleaseSetHandle(LayoutBlock16_40* self)
    {
        fog((sb*)self);
    }

    internal static unsafe void ReleaseSetNode(LayoutBlock16_47* self)
    {
        foh((se*)self);
    }

    internal static unsafe void ReleaseMapNode(LayoutBlock16_63* self)
    {
        foi((sg*)self);
    }

    internal static unsafe void ClearFindProp(FindProp* self)
    {
        Empty((am*)self);
    }

    /// <summary>
    /// Builds a managed ContentQuery from native query data and returns an 8-byte native block
    /// holding a GCHandle to it. That handle keeps the query alive until DestroyContentQueryHandle
    /// frees it. GetContentQuery reads the object back through the same slot.
    /// </summary>
    internal static unsafe void* CreateContentQueryHandle(CSearchQueryData* pQuery, am* strLang)
    {
        ContentQuery contentQuery = new ContentQuery();
        bool flag = false;
        List<QueryConstraint> list = new List<QueryConstraint>();
        List<QueryReturn> list2 = new List<QueryReturn>();

        // ConvertReturns receives both lists, so it can add constraints as well as returns.
        // ConvertConstraints then appends to the same constraint list. Because of this ordering,
        // the constraints from the returns pass come first.
        ConvertReturns(pQuery, list2, list);
        ConvertConstraints(pQuery, list);

        // Each array field is assigned only when its list is non-empty; otherwise it keeps the
        // value the ContentQuery constructor gave it.
        if (list.Count > 0)
        {
            contentQuery.constraintFields = list.ToArray();
        }
        if (list2.Count > 0)
        {
            contentQuery.returnFields = list2.ToArray();
        }

        contentQuery.lang = new string(GetString((ed*)strLang));
        // Eight bytes hold exactly one GCHandle converted to a long.
        ContentQueryHandle* handle = (ContentQueryHandle*)@new(8);
        ContentQueryHandle* result;
        // flag becomes true on both normal paths before the try ends. The finally block therefore
        // deletes the native block only when GCHandle.Alloc or the store throws, which avoids
        // leaking the 8 bytes on that exception.
        try
        {
            if (handle != null)
            {
                *(long*)handle = (long)(IntPtr)GCHandle.Alloc(contentQuery);
                result = handle;
                flag = true;
            }
            else
            {
                flag = true;
                // If the native allocation returned null, no GCHandle is created and the caller
                // gets null.
                result = null;
            }
        }
        finally
        {
            if (!flag)
            {
                delete(handle);
            }
        }
        return result;
    }

    /// <summary>
    /// A null pointer is ignored. The GCHandle is freed before the block is deleted, because
    /// freeing the handle reads its value from that block.
    /// </summary>
    internal static unsafe void DestroyContentQueryHandle(void* pQuery)
    {
        if (pQuery != null)
        {
            FreeContentQueryHandle((ContentQueryHandle*)pQuery);
            delete(pQuery);
        }
    }

    [SecuritySafeCritical]
    internal static unsafe ContentQuery GetContentQuery(ContentQueryHandle* self)
    {
        // The stored long is turned back into an IntPtr and then a GCHandle before Target is cast.
        // After FreeContentQueryHandle has zeroed the slot, this conversion from a zero IntPtr
        // throws InvalidOperationException instead of returning a stale object.
        return (ContentQuery)((GCHandle)new IntPtr(*(long*)self)).Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeContentQueryHandle(ContentQueryHandle* self)
    {
        ((GCHandle)new IntPtr(*(long*)self)).Free();
        *(long*)self = 0;
    }

    internal static unsafe so* InitPropertyList(so* self, PropertyData* _Parg, _Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal static unsafe LayoutBlock8_81* InitBlockNode(LayoutBlock8_81* self, NativeRecord123_56B* _Pnode, LayoutBlock16_112* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    /// <summary>
    /// Each ReturnValue occupies 24 bytes, so 3 values release 72 bytes.
    /// </summary>
    internal static unsafe void DeallocateReturnValues(ss* self, ReturnValue* _Ptr, ulong _Count)
    {
        delete(_Ptr, _Count * 24);
    }

    internal static unsafe void DestroyReturnValueRange(Block24_06* self, ReturnValue* first, ReturnValue* last)
    {
    }

    /// <summary>
    /// GetBrowsingStructure and GetFilterStruct both start from fyp(pCtx) and then select a
    /// different part of its result.
    /// </summary>
    internal static unsafe sw* GetBrowsingStructure(CContext* pCtx)
    {
        return fsc(fyp(pCtx));
    }

    internal static unsafe FilterStruct* GetFilterStruct(CContext* pCtx)
    {
        return fsd(fyp(pCtx));
    }

    [SecuritySafeCritical]
    internal static unsafe CCServerProxies.Security.SecurityContext GetSecurityContext(SecurityHandle* self)
    {
        // This reads the same way as GetContentQuery. Before SetSecurityContext is called, Target
        // is the null given at allocation.
        return (CCServerProxies.Security.SecurityContext)((GCHandle)new IntPtr(*(long*)self)).Target;
    }

    /// <summary>
    /// No handle is allocated here; the existing handle in the slot gets a new Target, so
    /// AllocSecurityHandle must run first. GCHandle is a struct, but setting Target acts on the
    /// underlying handle, so the change is visible through the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe SecurityHandle* SetSecurityContext(SecurityHandle* self, CCServerProxies.Security.SecurityContext t)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(long*)self);
        handle.Target = t;
        return self;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeSecurityHandle(SecurityHandle* self)
    {
        ((GCHandle)new IntPtr(*(long*)self)).Free();
        *(long*)self = 0;
    }

    /// <summary>
    /// Allocates a normal handle with a null target. The expected lifecycle is AllocSecurityHandle,
    /// then SetSecurityContext, then GetSecurityContext, and finally FreeSecurityHandle.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe SecurityHandle* AllocSecurityHandle(SecurityHandle* self)
    {
        *(long*)self = (long)(IntPtr)GCHandle.Alloc(null);
        return self;
    }

    internal static unsafe void ClearBrowseStructure(sw* self)
    {
        fsv(self);
    }

    internal static unsafe sx* InitTreeNodeHolder(sx* self, te* _Pnode, tf* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    internal static unsafe int GetBrowseIdName(CContext* pCtx, CBrowseId* brId, am* res)
    {
        return GetBrowseIdNameInternal(pCtx, brId, res);
    }

    /// <summary>
    /// ClearStringMap and ClearStringTree make the identical fvi call with the same casts.
    /// </summary>
    internal static unsafe void ClearStringMap(tn* self)
    {
        fvi((LayoutBlock16_110*)self, (ug*)self);
    }

    internal static unsafe void ClearReturnValues(Block24_06* self)
    {
        fvb(self);
    }

    internal static unsafe void ClearStringTree(tu* self)
    {
        fvi((LayoutBlock16_110*)self, (ug*)self);
    }

    internal static unsafe void ClearBrowseIdList(Block24_03* self)
    {
        fve(self);
    }

    internal static unsafe LayoutBlock8_133* InitBrowseIdVector(LayoutBlock8_133* self, CBrowseId* _Parg, _Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal static unsafe LayoutBlock8_80* InitBrowseIdNode(LayoutBlock8_80* self, NativeRecord121_48B* _Pnode, LayoutBlock16_110* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    /// <summary>
    /// Each CBrowseId takes 24 bytes, so 4 IDs release 96 bytes.
    /// </summary>
    internal static unsafe void DeallocateBrowseIds(ui* self, CBrowseId* _Ptr, ulong _Count)
    {
        delete(_Ptr, _Count * 24);
    }

    /// <summary>
    /// The allocator argument is not used; ftg works on the range from _Ptr up to last.
    /// DestroyBrowseIdBuffer repeats this same call.
    /// </summary>
    internal static unsafe void DestroyBrowseIdRange(ui* allocator, CBrowseId* _Ptr, CBrowseId* last)
    {
        ftg(_Ptr, last);
    }

    internal static unsafe void ReleaseFolderHandle(LayoutBlock16_53* self)
    {
        dkx((cl*)self);
    }

    internal static unsafe void ClearNameString(ts* self)
    {
        Empty((am*)self);
    }

    internal static unsafe int GetRootItems(CContext* pContext, Block24_03* res)
    {
        if (pContext == null)
        {
            // Every entry point in this file returns E_INVALIDARG for a null context and for a
            // browsing structure it doesn't handle.
            return E_INVALIDARG;
        }
        // Each of the four structure types goes to its own routine. Favorites is served by
        // GetRootBrowseItems in this file, which passes res to fuv before gbu fills it.
        switch (fsj(fyp(pContext)))
        {
            case BrowsingStructureType.Library:
                return ftx(pContext, res);
            case BrowsingStructureType.Search:
                return giw(pContext, res);
            case BrowsingStructureType.History:
                return GetHistoryDays(pContext, res);
            case BrowsingStructureType.Favorites:
                return GetRootBrowseItems(pContext, res);
            default:
                return E_INVALIDARG;
        }
    }

    internal static unsafe int GetFolderItems(CContext* pContext, CBrowseId* folderId, Block24_03* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        switch (fsj(fyp(pContext)))
        {
            case BrowsingStructureType.Library:
                // The false argument is what separates this call from GetFolderContents, which
                // passes true to the same fty routine.
                return fty(pContext, folderId, false, res);
            case BrowsingStructureType.Search:
                return gix(pContext, folderId, res);
            case BrowsingStructureType.History:
                // For History this returns 0 through GetFolderItemsFallback, which makes no
                // lookup.
                return GetFolderItemsFallback(pContext, folderId, res);
            case BrowsingStructureType.Favorites:
                return GetFolderBrowseItems(pContext, folderId, res);
            default:
                return E_INVALIDARG;
        }
    }

    /// <summary>
    /// Only Library differs from GetFolderItems, through the true flag given to fty. Every other
    /// type falls through to GetFolderItems, which checks the context and reads the type again. For
    /// example, a History context ends in GetFolderItemsFallback and returns 0.
    /// </summary>
    internal static unsafe int GetFolderContents(CContext* pContext, CBrowseId* folderId, Block24_03* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        if (fsj(fyp(pContext)) == BrowsingStructureType.Library)
        {
            return fty(pContext, folderId, true, res);
        }
        return GetFolderItems(pContext, folderId, res);
    }

    internal static unsafe int GetFolderChildren(CContext* pContext, CBrowseId* folderId, Block24_03* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        switch (fsj(fyp(pContext)))
        {
            case BrowsingStructureType.Library:
                return ftz(pContext, folderId, res);
            case BrowsingStructureType.Search:
                return giy(pContext, folderId, res);
            case BrowsingStructureType.History:
                return GetHistoryFamilies(pContext, folderId, res);
            case BrowsingStructureType.Favorites:
                // GetFolderBrowseItemsAll has no null test of its own; it relies on the check at
                // the top of this method.
                return GetFolderBrowseItemsAll(pContext, folderId, res);
            default:
                return E_INVALIDARG;
        }
    }

    internal static unsafe int GetFoldersProperties(CContext* pContext, Block24_03* foldersIDs, Block24_07* props, Block24_06* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        switch (fsj(fyp(pContext)))
        {
            case BrowsingStructureType.Library:
                return fub(pContext, foldersIDs, props, res);
            case BrowsingStructureType.Search:
                return gjb(pContext, foldersIDs, props, res);
            case BrowsingStructureType.History:
                return GetHistoryDaysProperties(pContext, foldersIDs, props, res);
            case BrowsingStructureType.Favorites:
                return GetFoldersPropertiesInternal(pContext, foldersIDs, props, res);
            default:
                return E_INVALIDARG;
        }
    }

    internal static unsafe int GetItemsProperties(CContext* pContext, Block24_03* itemsIDs, Block24_07* props, Block24_06* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        switch (fsj(fyp(pContext)))
        {
            // Library and History share fud for item properties. For folder properties, History
            // has its own routine (GetHistoryDaysProperties).
            case BrowsingStructureType.Library:
            case BrowsingStructureType.History:
                return fud(pContext, itemsIDs, props, res);
            case BrowsingStructureType.Search:
                return gjc(pContext, itemsIDs, props, res);
            case BrowsingStructureType.Favorites:
                return GetItemsPropertiesInternal(pContext, itemsIDs, props, res);
            default:
                return E_INVALIDARG;
        }
    }

    internal static unsafe int GetItemParents(CContext* pContext, CBrowseId* browseId, Block24_03* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        // Favorites has no case here, so a Favorites context gets E_INVALIDARG.
        switch (fsj(fyp(pContext)))
        {
            case BrowsingStructureType.Library:
                return fue(pContext, browseId, res);
            case BrowsingStructureType.Search:
                return gje(pContext, browseId, res);
            case BrowsingStructureType.History:
                return GetHistoryItemDays(pContext, browseId, res);
            default:
                return E_INVALIDARG;
        }
    }

    internal static unsafe int GetBrowseIdByInternalName(CContext* pContext, am* internalName, CBrowseId* res)
    {
        // The context is checked before internalName is passed to IsEmpty. Library and History then
        // share fuh.
        if (pContext == null || IsEmpty((ed*)internalName))
        {
            return E_INVALIDARG;
        }
        switch (fsj(fyp(pContext)))
        {
            case BrowsingStructureType.Library:
            case BrowsingStructureType.History:
                return fuh(pContext, internalName, res);
            default:
                return E_INVALIDARG;
        }
    }

    internal static unsafe int GetFamilyByInternalName(CContext* pContext, am* internalName, CBrowseId* res)
    {
        if (pContext == null || IsEmpty((ed*)internalName))
        {
            return E_INVALIDARG;
        }
        // Only Library and Search have a routine for family lookup; History and Favorites get
        // E_INVALIDARG.
        switch (fsj(fyp(pContext)))
        {
            case BrowsingStructureType.Library:
                return fuj(pContext, internalName, res);
            case BrowsingStructureType.Search:
                return gjv(pContext, internalName, res);
            default:
                return E_INVALIDARG;
        }
    }

    internal static unsafe int GetCategoryByInternalName(CContext* pContext, am* internalName, CBrowseId* browseId, CBrowseId* res)
    {
        if (pContext == null || IsEmpty((ed*)internalName))
        {
            return E_INVALIDARG;
        }
        // The default label is listed first, but C# matches by case value, so Library still
        // reaches fuk.
        switch (fsj(fyp(pContext)))
        {
            default:
                return E_INVALIDARG;
            case BrowsingStructureType.Library:
                return fuk(pContext, internalName, browseId, res);
        }
    }

    internal static unsafe int GetSearchesList(CContext* pContext, Block24_03* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        // Saved searches are listed only for a Library context.
        switch (fsj(fyp(pContext)))
        {
            case BrowsingStructureType.Library:
                return fug(pContext, res);
            default:
                return E_INVALIDARG;
        }
    }

    internal static unsafe int SearchItems(CContext* pContext, CSearchQueryData* pQuery, Block24_03* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        // Only a Search context can run a query; the query data is passed through unchanged.
        switch (fsj(fyp(pContext)))
        {
            default:
                return E_INVALIDARG;
            case BrowsingStructureType.Search:
                return gjg(pContext, pQuery, res);
        }
    }

    internal static unsafe int GetCategoryProperties(CContext* pContext, am* catParam, Block24_07* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        // fyp is called and its result is not used. fyy receives the context itself, so this
        // method has no per-type dispatch.
        fyp(pContext);
        return fyy(pContext, catParam, res);
    }

    internal static unsafe int RemoveHistoryItem(CContext* pContext, char* szItemId)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        // For History, RemoveHistoryEntry also requires fsk to return a history object before it
        // removes anything.
        switch (fsj(fyp(pContext)))
        {
            default:
                return E_INVALIDARG;
            case BrowsingStructureType.History:
                return RemoveHistoryEntry(pContext, szItemId);
        }
    }

    internal static unsafe int GetBrowseIdsProperties(CContext* pContext, Block24_03* brIds, Block24_07* props, Block24_06* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        switch (fsj(fyp(pContext)))
        {
            default:
                return E_INVALIDARG;
            case BrowsingStructureType.Library:
                return fup(pContext, brIds, props, res);
        }
    }

    internal static unsafe int SaveSearch(CContext* pContext, CUserSearchData* search)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        // SaveUserSearch repeats the context check and returns E_INVALIDARG if fsm yields no
        // saved-searches object.
        switch (fsj(fyp(pContext)))
        {
            default:
                return E_INVALIDARG;
            case BrowsingStructureType.Search:
                return SaveUserSearch(pContext, search);
        }
    }

    internal static unsafe int DeleteSearch(CContext* pContext, char* strSearchId)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        switch (fsj(fyp(pContext)))
        {
            default:
                return E_INVALIDARG;
            case BrowsingStructureType.Search:
                return gjk(pContext, strSearchId);
        }
    }

    internal static unsafe int RenameSearch(CContext* pContext, char* strSearchId, char* newName)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        switch (fsj(fyp(pContext)))
        {
            default:
                return E_INVALIDARG;
            case BrowsingStructureType.Search:
                return gjl(pContext, strSearchId, newName);
        }
    }

    internal static unsafe int GetChildrenWithParameters(CContext* pCtx, CBrowseId* brId, Block24_03* res, [MarshalAs(UnmanagedType.U1)] bool bAllCategoryParameters)
    {
        if (pCtx == null)
        {
            return E_INVALIDARG;
        }
        switch (fsj(fyp(pCtx)))
        {
            default:
                return E_INVALIDARG;
            case BrowsingStructureType.Library:
                // bAllCategoryParameters is forwarded to fun unchanged.
                return fun(pCtx, brId, res, bAllCategoryParameters);
        }
    }

    internal static unsafe int GetChildrenOfBrowseId(CContext* pCtx, CBrowseId* brId, Block24_03* res)
    {
        if (pCtx == null)
        {
            return E_INVALIDARG;
        }
        switch (fsj(fyp(pCtx)))
        {
            default:
                return E_INVALIDARG;
            case BrowsingStructureType.Library:
                return fuo(pCtx, brId, res);
        }
    }

    internal static unsafe int RemoveFavorites(CContext* pCtx, Block24_03* brIds)
    {
        if (pCtx == null)
        {
            return E_INVALIDARG;
        }
        switch (fsj(fyp(pCtx)))
        {
            default:
                return E_INVALIDARG;
            case BrowsingStructureType.Favorites:
                // A Favorites context goes to RemoveFavoriteIds, which uses the object fsn
                // returns.
                return RemoveFavoriteIds(pCtx, brIds);
        }
    }

    internal static unsafe int GetCategoryTree(CContext* pCtx, CBrowseId* familyBrId, ECategoryTreeType treeType, am* res)
    {
        if (pCtx == null)
        {
            return E_INVALIDARG;
        }
        switch (fsj(fyp(pCtx)))
        {
            default:
                return E_INVALIDARG;
            case BrowsingStructureType.Library:
                return fuq(pCtx, familyBrId, treeType, res);
        }
    }

    internal static unsafe void ClearRefHandle(ur* self)
    {
        fyc((us*)self);
    }

    [return: MarshalAs(UnmanagedType.U2)]
    internal static unsafe char ReadNextChar()
    {
        // GetCharQueue is called once for the check and again for the read; when HasChar is false,
        // ReadInputChar supplies the character instead.
        if (HasChar(GetCharQueue()))
        {
            // The queue pointer is fetched again and cast to us for TakeChar.
            return TakeChar((us*)GetCharQueue());
        }
        return ReadInputChar();
    }

    internal static unsafe void ReleaseCharQueue(us* self)
    {
        fyc(self);
    }

    internal static unsafe void DestroyBrowseIdBuffer(ui* allocator, CBrowseId* _Ptr, CBrowseId* last)
    {
        ftg(_Ptr, last);
    }

    /// <summary>
    /// fzp's result is written into caller-supplied storage at result, and that storage is
    /// returned.
    /// </summary>
    internal static unsafe NativeRecord099_8B* LookupKeyValue(vf* self, NativeRecord099_8B* result, CBrowseIdBaseImpl** _Keyval)
    {
        *(long*)result = (long)fzp(self, _Keyval);
        return result;
    }

    internal static unsafe va* InitReturnValueVector(va* self, ReturnValue* _Parg, _Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal static unsafe vb* InitBaseImplVector(vb* self, CBrowseIdBaseImpl** _Parg, _Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal static unsafe LayoutBlock8_87* InitVectorNode(LayoutBlock8_87* self, NativeRecord129_48B* _Pnode, LayoutBlock16_118* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    /// <summary>
    /// Forwards to fzu through a vr cast.
    /// </summary>
    internal static unsafe void DisposeVectorHandle(vp* self)
    {
        fzu((vr*)self);
    }

    internal static unsafe void ReleaseVectorNode(LayoutBlock16_27* self)
    {
        // ReleaseVectorNode and ReleaseVectorHeader both end in gao through a vz cast.
        gao((vz*)self);
    }

    internal static unsafe void ReleaseVectorTree(LayoutBlock16_51* self)
    {
        gan((vx*)self);
    }

    internal static unsafe void ReleaseVectorHeader(LayoutBlock16_59* self)
    {
        gao((vz*)self);
    }

    /// <summary>
    /// The Favorites routines from here on work on the object fsn(fyp(pContext)) returns. The root
    /// listing passes res to fuv before gbu adds to it.
    /// </summary>
    internal static unsafe int GetRootBrowseItems(CContext* pContext, Block24_03* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        fuv(res);
        return gbu(fsn(fyp(pContext)), pContext, res);
    }

    internal static unsafe int GetFolderBrowseItems(CContext* pContext, CBrowseId* folderBrowseId, Block24_03* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        // Unlike the root and all-items variants, res is not passed to fuv here, so its
        // preparation is left to gbv.
        return gbv(fsn(fyp(pContext)), pContext, folderBrowseId, res);
    }

    /// <summary>
    /// There is no null check in this method. The GetFolderChildren dispatcher, which is its caller
    /// in this file, performs that check first.
    /// </summary>
    internal static unsafe int GetFolderBrowseItemsAll(CContext* pContext, CBrowseId* folderBrowseId, Block24_03* res)
    {
        fuv(res);
        return gbz(fsn(fyp(pContext)), pContext, folderBrowseId, res);
    }

    internal static unsafe int GetFoldersPropertiesInternal(CContext* pContext, Block24_03* foldersBrowseIds, Block24_07* props, Block24_06* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        // res goes to fqo before gbw fills it; the items variant below does the same before gbx.
        fqo(res);
        return gbw(fsn(fyp(pContext)), pContext, foldersBrowseIds, props, res);
    }

    internal static unsafe int GetItemsPropertiesInternal(CContext* pContext, Block24_03* itemsIDs, Block24_07* props, Block24_06* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        fqo(res);
        return gbx(fsn(fyp(pContext)), pContext, itemsIDs, props, res);
    }

    internal static unsafe int GetFolderLinkedBrowseId(CContext* pContext, CBrowseId* folderBrowseId, CBrowseId* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        return gcl(fsn(fyp(pContext)), pContext, folderBrowseId, res);
    }

    internal static unsafe int ApplyFavoriteOperation(CContext* pContext, Block24_03* brIds, am* strItems, EFavoriteOperation eFavOpt, bool* bNeedRefresh)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        // bNeedRefresh is forwarded to gcc, which decides what is written through it.
        return gcc(fsn(fyp(pContext)), pContext, brIds, strItems, eFavOpt, bNeedRefresh);
    }

    internal static unsafe int RemoveFavoriteIds(CContext* pContext, Block24_03* brIds)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        return gdb(fsn(fyp(pContext)), pContext, brIds);
    }

    internal static unsafe int GetBrowseIdNameInternal(CContext* pCtx, CBrowseId* brId, am* res)
    {
        if (pCtx == null)
        {
            return E_INVALIDARG;
        }
        return gdc(fsn(fyp(pCtx)), brId, res);
    }

    internal static unsafe void ReleaseFavoriteNodes(wp* self)
    {
        gez((LayoutBlock16_116*)self, (xi*)self);
    }

    /// <summary>
    /// Allocates 224 bytes and constructs the favorites data in place with gbk. Afterwards it
    /// applies the storage path with gbo and then calls gbp, in that order.
    /// </summary>
    internal static unsafe CFavoritesData* CreateFavoritesData(am* strStoragePath)
    {
        CFavoritesData* result;
        CFavoritesData* ptr = (CFavoritesData*)@new(224);
        bool flag = false;
        try
        {
            if (ptr != null)
            {
                result = gbk(ptr);
                flag = true;
            }
            else
            {
                flag = true;
                result = null;
            }
        }
        finally
        {
            // flag is set on both normal paths, so the memory is deleted only when gbk throws.
            if (!flag)
            {
                delete(ptr);
            }
        }
        gbo(result, strStoragePath);
        gbp(result);
        return result;
    }

    internal static unsafe void ReleaseFavoritesHandle(wr* self)
    {
        gep((LayoutBlock16_102*)self, (xg*)self);
    }

    internal static unsafe void ClearModifierList(wu* self)
    {
        gds(self);
    }

    internal static unsafe void ReleaseFavoriteTreeHandle(wx* self)
    {
        gep((LayoutBlock16_102*)self, (xg*)self);
    }

    internal static unsafe void ClearModifierVector(Block24_10* self)
    {
        gdw(self);
    }

    internal static unsafe LayoutBlock8_75* InitModifierNode(LayoutBlock8_75* self, NativeRecord113_56B* _Pnode, LayoutBlock16_102* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    internal static unsafe wj* InitModifierVector(wj* self, CFavoritesData.Modifier* _Parg, _Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal static unsafe LayoutBlock8_85* InitModifierTree(LayoutBlock8_85* self, NativeRecord127_64B* _Pnode, LayoutBlock16_116* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    /// <summary>
    /// Each Modifier takes 64 bytes, so 4 modifiers release 256 bytes.
    /// </summary>
    internal static unsafe void DeallocateModifiers(xh* self, CFavoritesData.Modifier* _Ptr, ulong _Count)
    {
        delete(_Ptr, _Count * 64);
    }

    internal static unsafe void ReleaseModifierBuffer(xn* self)
    {
        // The first 8 bytes of self hold a pointer to the modifier vector; when that pointer is
        // null, gdw is not called.
        Block24_10* buffer = *(Block24_10**)self;
        if (buffer != null)
        {
            gdw(buffer);
        }
    }

    internal static unsafe void ReserveModifiers(Block24_10* self, ulong _Newcapacity)
    {
        // 288230376151711743 is 2^58 − 1, the largest count whose byte size at 64 bytes per
        // Modifier (as DeallocateModifiers computes it) stays below 2^64. A count of 2^58 × 64
        // would wrap to 0. Larger requests reach gfm before gfn is called.
        if (_Newcapacity > 288230376151711743)
        {
            gfm();
        }
        gfn(self, _Newcapacity);
    }

    internal static unsafe void DestroyModifierRange(Block24_10* self, CFavoritesData.Modifier* first, CFavoritesData.Modifier* last)
    {
    }

    internal static unsafe void ReleaseHashNode(LayoutBlock16_43* self)
    {
        ghn((xx*)self);
    }

    internal static unsafe void ReleaseHashTable(LayoutBlock16_57* self)
    {
        gho((xz*)self);
    }

    /// <summary>
    /// Passes res to fuv and reports success (0) without querying anything.
    /// </summary>
    internal static unsafe int GetFolderItemsFallback(CContext* pContext, CBrowseId* folderBrowseId, Block24_03* res)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        fuv(res);
        return 0;
    }

    internal static unsafe int RemoveHistoryEntry(CContext* pContext, char* szItemId)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        // History removal needs both a valid context and a history object from fsk; either one
        // missing gives E_INVALIDARG.
        CHistoryData* history = fsk(fyp(pContext));
        if (history == null)
        {
            return E_INVALIDARG;
        }
        return RemoveFromHistory(history, szItemId);
    }

    internal static unsafe int GetDerivedFamilyLinkNames(CContext* pCtx, am* libraryName, am* familyID, DerivedFamilyLinkNames* dfln)
    {
        // GetDerivedFamilyLinkNames and GetFamilyLinkNames make the identical fur call and do no
        // context check of their own.
        return fur(pCtx, libraryName, familyID, dfln);
    }

    internal static unsafe void ReleaseTreeHandle(yi* self)
    {
        gkt((LayoutBlock16_115*)self, (zp*)self);
    }

    internal static unsafe void ReleaseTreeHandle2(yj* self)
    {
        gkr((LayoutBlock16_100*)self, (zn*)self);
    }

    internal static unsafe int SaveUserSearch(CContext* pContext, CUserSearchData* search)
    {
        if (pContext == null)
        {
            return E_INVALIDARG;
        }
        // A missing saved-searches object gives E_INVALIDARG before gpk runs. The false third
        // argument is fixed for every save made through this path.
        CSavedSearchesData* savedSearches = fsm(fyp(pContext));
        if (savedSearches == null)
        {
            return E_INVALIDARG;
        }
        return gpk(savedSearches, search, false);
    }

    internal static unsafe void ClearLibraryName(yk* self)
    {
        Empty((am*)self);
    }

    internal static unsafe void ClearFamilyName(yl* self)
    {
        Empty((am*)self);
    }

    internal static unsafe int GetFamilyLinkNames(CContext* pCtx, am* libraryName, am* familyID, DerivedFamilyLinkNames* dfln)
    {
        return fur(pCtx, libraryName, familyID, dfln);
    }

    /// <summary>
    /// ReleaseSearchList only delegates to ReleaseSearchBuffer.
    /// </summary>
    internal static unsafe void ReleaseSearchList(uz* self)
    {
        ReleaseSearchBuffer(self);
    }

    internal static unsafe void ReleaseSearchHandle(Block24_08* self)
    {
        gkj(self);
    }

    internal static unsafe void ReleaseNodeTree(yz* self)
    {
        gkt((LayoutBlock16_115*)self, (zp*)self);
    }

    internal static unsafe yq* InitSearchVector(yq* self, ap** _Parg, _Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal static unsafe zk* InitSearchTree(zk* self, vn* _Pnode, zd* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    internal static unsafe void ReleaseSearchBuffer(uz* self)
    {
        // As in FreeBuffer, gkw gets the head pointer stored in the first 8 bytes before that
        // 24-byte head block is deleted.
        gkw((vq*)self, *(long*)self);
        delete((void*)*(long*)self, 24);
    }
}

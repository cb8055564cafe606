// Native types the module works on. Most are opaque: code only passes pointers to them. A layout
// with a size is given only where code allocates, declares or indexes the type.
using System.Runtime.InteropServices;
using static System.Runtime.InteropServices.LayoutKind;

namespace NativeInterop;

/// <summary>
/// Each context is made for one of these kinds. Some entry points answer E_INVALIDARG for a context
/// of another kind: RemoveHistoryItem does so on a Library context, and GetChildrenWithParameters
/// on a Search one. The members take the values 0 to 3 in the order written.
/// </summary>
internal enum BrowsingStructureType { Library, Search, History, Favorites }
/// <summary>
/// Chooses the segments that GetCategoryTree joins with backslashes. InternalName gives internal
/// names, as in Doors\InteriorDoors. Name gives display names in the context's language, as in
/// Portes\Interior doors for French, where a category with no French name keeps its plain one.
/// </summary>
internal enum ECategoryTreeType { Name, InternalName }
/// <summary>
/// For Add, the text is the id of the favorite folder to add into, or empty to add at the root. For
/// Rename, the text is the new name, and renaming to the current name reports no refresh.
/// </summary>
internal enum EFavoriteOperation { Add, Rename }

// Vectors {first, last, end}: of CBrowseId, ReturnValue, PropertyData, pointers, column
// pointers and CFavoritesData.Modifier.
[StructLayout(Sequential, Size = 24)] internal struct Block24_03 { }
/// <summary>
/// Its elements are 24-byte ReturnValue records. Clearing it frees all three strings of each
/// element, not only the first as for CBrowseId.
/// </summary>
[StructLayout(Sequential, Size = 24)] internal struct Block24_06 { }
/// <summary>
/// Holds both property-name lists and the name and value pairs that GetCategoryProperties answers,
/// read at offsets 0 and 8 of each 16-byte element.
/// </summary>
[StructLayout(Sequential, Size = 24)] internal struct Block24_07 { }
/// <summary>
/// Its elements are 8 bytes, and freeing it releases the buffer without freeing any string in them.
/// </summary>
[StructLayout(Sequential, Size = 24)] internal struct Block24_08 { }
/// <summary>
/// Also 8-byte elements, and freeing it releases only the buffer.
/// </summary>
[StructLayout(Sequential, Size = 24)] internal struct Block24_09 { }
/// <summary>
/// Holds 64-byte CFavoritesData.Modifier elements: reserving 3 gives a 192-byte buffer, and freeing
/// it frees no string.
/// </summary>
[StructLayout(Sequential, Size = 24)] internal struct Block24_10 { }
// The first 8 bytes are an am with the id.
[StructLayout(Sequential, Size = 24)] internal struct CBrowseId { }
// {id, property, value}, three am.
[StructLayout(Sequential, Size = 24)] internal struct ReturnValue { }
// {name, value}, two am.
[StructLayout(Sequential, Size = 16)] internal struct PropertyData { }
// Two PropertyData vectors: criteria, then returns.
[StructLayout(Sequential, Size = 48)] internal struct CSearchQueryData { }
// {name am, CSearchQueryData}.
[StructLayout(Sequential, Size = 56)] internal struct CUserSearchData { }
// {library am, family am}.
[StructLayout(Sequential, Size = 16)] internal struct DerivedFamilyLinkNames { }

[StructLayout(Sequential, Size = 224)]
internal struct CFavoritesData
{
    [StructLayout(Sequential, Size = 64)] internal struct Modifier { }
}

/// <summary>
/// Declares no size of its own and only scopes the nested result layout.
/// </summary>
internal struct CTableEvaluator
{
    // {number double, text am}.
    [StructLayout(Sequential, Size = 16)] internal struct EvaluateResult { }
}

/// <summary>
/// Keys in the lists that LookupKeyValue searches are pointers to this type, matched by address
/// value, so the tests can pass plain numbers such as 9 as keys.
/// </summary>
internal struct CBrowseIdBaseImpl { }
/// <summary>
/// Made by CreateContext. GetRootItems and GetDerivedFamilyLinkNames answer E_INVALIDARG for a null
/// one.
/// </summary>
internal struct CContext { }
internal struct CEncapFamilyColumn { }
internal struct CEncapFamilyMapping { }
internal struct CEncapFamilyTable { }
internal struct CHistoryData { }
internal struct CSavedSearchesData { }
internal struct ContentQueryHandle { }
internal struct FilterStruct { }
internal struct FindProp { }
internal struct LayoutBlock16_100 { }
internal struct LayoutBlock16_101 { }
internal struct LayoutBlock16_102 { }
internal struct LayoutBlock16_104 { }
internal struct LayoutBlock16_106 { }
internal struct LayoutBlock16_107 { }
internal struct LayoutBlock16_110 { }
internal struct LayoutBlock16_112 { }
internal struct LayoutBlock16_115 { }
internal struct LayoutBlock16_116 { }
internal struct LayoutBlock16_118 { }
internal struct LayoutBlock16_122 { }
internal struct LayoutBlock16_27 { }
/// <summary>
/// ReleaseNodeHandle frees the pointer held in its first 8 bytes and then zeroes them.
/// </summary>
internal struct LayoutBlock16_3 { }
internal struct LayoutBlock16_30 { }
internal struct LayoutBlock16_31 { }
internal struct LayoutBlock16_35 { }
internal struct LayoutBlock16_40 { }
internal struct LayoutBlock16_42 { }
internal struct LayoutBlock16_43 { }
internal struct LayoutBlock16_45 { }
internal struct LayoutBlock16_47 { }
internal struct LayoutBlock16_48 { }
internal struct LayoutBlock16_51 { }
internal struct LayoutBlock16_53 { }
internal struct LayoutBlock16_57 { }
internal struct LayoutBlock16_59 { }
internal struct LayoutBlock16_62 { }
internal struct LayoutBlock16_63 { }
internal struct LayoutBlock16_94 { }
internal struct LayoutBlock16_97 { }
internal struct LayoutBlock16_99 { }
internal struct LayoutBlock8_133 { }
/// <summary>
/// InitNodePointer stores the address of its list argument in this 8-byte slot and returns the
/// slot.
/// </summary>
internal struct LayoutBlock8_67 { }
internal struct LayoutBlock8_72 { }
internal struct LayoutBlock8_75 { }
internal struct LayoutBlock8_80 { }
internal struct LayoutBlock8_81 { }
internal struct LayoutBlock8_85 { }
internal struct LayoutBlock8_87 { }
internal struct LocalizedCache { }
/// <summary>
/// LookupKeyValue writes the matching node here, or the list's head when no key matches.
/// </summary>
internal struct NativeRecord099_8B { }
internal struct NativeRecord105_40B { }
internal struct NativeRecord110_48B { }
internal struct NativeRecord113_56B { }
internal struct NativeRecord121_48B { }
internal struct NativeRecord123_56B { }
internal struct NativeRecord127_64B { }
internal struct NativeRecord129_48B { }
internal struct SecurityHandle { }
internal struct SimpleCache { }
internal struct _Container_base0 { }
internal struct ap { }
internal struct bj { }
internal struct cl { }
internal struct js { }
internal struct kn { }
internal struct lc { }
internal struct le { }
internal struct mh { }
internal struct na { }
internal struct nd { }
internal struct nj { }
internal struct oe { }
internal struct ol { }
internal struct oq { }
internal struct pe { }
internal struct pl { }
internal struct pm { }
internal struct px { }
internal struct qa { }
internal struct qo { }
internal struct qt { }
internal struct ra { }
internal struct rb { }
internal struct rc { }
internal struct rf { }
internal struct rt { }
internal struct ru { }
internal struct rv { }
internal struct sb { }
internal struct se { }
internal struct sg { }
internal struct so { }
internal struct ss { }
internal struct sw { }
internal struct sx { }
internal struct te { }
internal struct tf { }
internal struct tn { }
internal struct ts { }
internal struct tu { }
internal struct ug { }
internal struct ui { }
internal struct ur { }
internal struct us { }
internal struct uz { }
internal struct va { }
internal struct vb { }
internal struct vf { }
internal struct vn { }
internal struct vp { }
internal struct vq { }
internal struct vr { }
internal struct vx { }
internal struct vz { }
internal struct wj { }
internal struct wp { }
internal struct wr { }
internal struct wu { }
internal struct wx { }
internal struct xg { }
internal struct xh { }
internal struct xi { }
internal struct xn { }
internal struct xx { }
internal struct xz { }
internal struct yi { }
internal struct yj { }
internal struct yk { }
internal struct yl { }
internal struct yq { }
internal struct yz { }
internal struct zd { }
internal struct zk { }
internal struct zn { }
internal struct zp { }

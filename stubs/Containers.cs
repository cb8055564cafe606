// Stand-in for the C++ standard library's containers, on the native heap.
// A vector is {first, last, end}; its elements own the wide strings (am) at their start, which are
// freed with them. A list, and a tree here too, is 16 bytes {head, size} whose head is a heap
// sentinel node; a node is {next, prev, value...} and the nodes form a ring through the head.
using System;
using ATL;
using NativeInterop;

internal partial class Module1
{
    // Appends a zeroed element, growing the buffer when it is full.
    internal static unsafe void* VecAdd(void* self, ulong size)
    {
        long* v = (long*)self;
        if (v[1] == v[2])
        {
            VecReserve(self, size, v[1] == v[0] ? 4 : (ulong)(v[1] - v[0]) / size * 2);
        }
        void* slot = (void*)v[1];
        v[1] += (long)size;
        return slot;
    }

    private static unsafe void VecReserve(void* self, ulong size, ulong capacity)
    {
        long* v = (long*)self;
        long used = v[1] - v[0];
        byte* buffer = (byte*)@new(capacity * size);
        Buffer.MemoryCopy((void*)v[0], buffer, (long)(capacity * size), used);
        delete((void*)v[0]);
        v[0] = (long)buffer;
        v[1] = (long)buffer + used;
        v[2] = (long)buffer + (long)(capacity * size);
    }

    private static unsafe void Destroy(byte* first, byte* last, ulong size, int strings)
    {
        for (byte* e = first; e < last; e += size)
        {
            for (int i = 0; i < strings; i++)
            {
                Empty((am*)(e + i * 8));
            }
        }
    }

    private static unsafe void VecClear(void* self, ulong size, int strings)
    {
        long* v = (long*)self;
        Destroy((byte*)v[0], (byte*)v[1], size, strings);
        v[1] = v[0];
    }

    private static unsafe void VecFree(void* self, ulong size, int strings)
    {
        VecClear(self, size, strings);
        delete((void*)*(long*)self);
        new Span<long>(self, 3).Clear();
    }

    private static unsafe void FreeNodes(void* self, bool withHead)
    {
        byte* head = *(byte**)self;
        if (head != null)
        {
            for (byte* node = *(byte**)head; node != head;)
            {
                byte* next = *(byte**)node;
                delete(node);
                node = next;
            }
            if (withHead)
            {
                delete(head);
                *(long*)self = 0;
            }
        }
        ((long*)self)[1] = 0;
    }

    private static unsafe void Release(void* self)
    {
        delete(*(void**)self);
        *(long*)self = 0;
    }

    // The node whose key (its first value, at offset 16) equals *key, else the head.
    internal static unsafe void* fzp(vf* self, CBrowseIdBaseImpl** key)
    {
        byte* head = *(byte**)self;
        byte* node = *(byte**)head;
        while (node != head && *(long*)(node + 16) != (long)*key)
        {
            node = *(byte**)node;
        }
        return node;
    }

    /// <summary>
    /// Throws InvalidOperationException in this stub, where the C++ library's length check throws
    /// std::length_error.
    /// </summary>
    internal static void gfm()
    {
        throw new InvalidOperationException("vector too long");
    }

    internal static unsafe void fuv(Block24_03* self) => VecClear(self, 24, 1);
    internal static unsafe void fqo(Block24_06* self) => VecClear(self, 24, 3);
    internal static unsafe void ftg(CBrowseId* first, CBrowseId* last) => Destroy((byte*)first, (byte*)last, 24, 1);
    internal static unsafe void fve(Block24_03* self) => VecFree(self, 24, 1);
    internal static unsafe void fvb(Block24_06* self) => VecFree(self, 24, 3);
    internal static unsafe void gdw(Block24_10* self) => VecFree(self, 64, 0);
    internal static unsafe void ffu(Block24_09* self) => VecFree(self, 8, 0);
    internal static unsafe void gkj(Block24_08* self) => VecFree(self, 8, 0);
    internal static unsafe void gfn(Block24_10* self, ulong capacity) => VecReserve(self, 64, capacity);
    internal static unsafe void evb(LayoutBlock16_94* self, nd* head) => FreeNodes(self, true);
    internal static unsafe void fah(LayoutBlock16_104* self, ol* head) => FreeNodes(self, true);
    internal static unsafe void fit(LayoutBlock16_107* self, px* head) => FreeNodes(self, true);
    internal static unsafe void dht(LayoutBlock16_97* self, bj* head) => FreeNodes(self, true);
    internal static unsafe void flh(LayoutBlock16_101* self, qo* head) => FreeNodes(self, true);
    internal static unsafe void fnp(LayoutBlock16_99* self, rv* head) => FreeNodes(self, true);
    internal static unsafe void fnm(LayoutBlock16_106* self, ru* head) => FreeNodes(self, true);
    internal static unsafe void fnj(LayoutBlock16_122* self, rt* head) => FreeNodes(self, true);
    internal static unsafe void fvi(LayoutBlock16_110* self, ug* head) => FreeNodes(self, true);
    internal static unsafe void gez(LayoutBlock16_116* self, xi* head) => FreeNodes(self, true);
    internal static unsafe void gep(LayoutBlock16_102* self, xg* head) => FreeNodes(self, true);
    internal static unsafe void gkt(LayoutBlock16_115* self, zp* head) => FreeNodes(self, true);
    internal static unsafe void gkr(LayoutBlock16_100* self, zn* head) => FreeNodes(self, true);
    internal static unsafe void fiu(kn* self, long head) => FreeNodes(self, false);
    internal static unsafe void gkw(vq* self, long head) => FreeNodes(self, false);
    internal static unsafe void evn(nj* self) => Release(self);
    internal static unsafe void eqz(mh* self) => Release(self);
    internal static unsafe void fay(oq* self) => Release(self);
    internal static unsafe void fif(pm* self) => Release(self);
    internal static unsafe void fjg(le* self) => Release(self);
    internal static unsafe void fjf(qa* self) => Release(self);
    internal static unsafe void flx(qt* self) => Release(self);
    internal static unsafe void foi(sg* self) => Release(self);
    internal static unsafe void fog(sb* self) => Release(self);
    internal static unsafe void foh(se* self) => Release(self);
    internal static unsafe void dkx(cl* self) => Release(self);
    internal static unsafe void fyc(us* self) => Release(self);
    internal static unsafe void fzu(vr* self) => Release(self);
    internal static unsafe void gao(vz* self) => Release(self);
    internal static unsafe void gan(vx* self) => Release(self);
    internal static unsafe void gds(wu* self) => Release(self);
    internal static unsafe void ghn(xx* self) => Release(self);
    internal static unsafe void gho(xz* self) => Release(self);
}

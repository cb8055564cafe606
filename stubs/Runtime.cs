// Stand-in for the C++ runtime's new/delete and ATL's wide string, on the native heap.
using System;
using System.Runtime.InteropServices;
using ATL;

namespace ATL
{
    // Pointer to NUL-terminated UTF-16 text, null when empty; ed is the same object seen as its base.
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct am { }
    internal struct ed { }
}

internal partial class Module1
{
    internal static unsafe void* @new(ulong size)
    {
        return NativeMemory.AllocZeroed((nuint)size);
    }

    internal static unsafe void delete(void* p)
    {
        NativeMemory.Free(p);
    }

    internal static unsafe void dln(void* p, ulong size)
    {
        NativeMemory.Free(p);
    }

    internal static unsafe char* hey(ed* self)
    {
        return *(char**)self;
    }

    internal static unsafe int hfv(ed* self)
    {
        return new string(hey(self)).Length;
    }

    internal static unsafe char hfq(ed* self, int index)
    {
        return hey(self)[index];
    }

    internal static unsafe bool hfn(ed* self)
    {
        return hey(self) == null;
    }

    internal static unsafe void hfa(am* self)
    {
        delete(*(void**)self);
        *(long*)self = 0;
    }

    // Frees the old text and copies the new one (null or "" leaves it empty).
    internal static unsafe void SetText(void* self, string text)
    {
        hfa((am*)self);
        if (!string.IsNullOrEmpty(text))
        {
            char* copy = (char*)@new((ulong)(text.Length + 1) * 2);
            text.AsSpan().CopyTo(new Span<char>(copy, text.Length));
            *(long*)self = (long)copy;
        }
    }
}

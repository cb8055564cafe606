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

    internal static unsafe void delete(void* p, ulong size)
    {
        NativeMemory.Free(p);
    }

    internal static unsafe char* GetString(ed* self)
    {
        return *(char**)self;
    }

    internal static unsafe int GetLength(ed* self)
    {
        return new string(GetString(self)).Length;
    }

    internal static unsafe char GetAt(ed* self, int index)
    {
        return GetString(self)[index];
    }

    internal static unsafe bool IsEmpty(ed* self)
    {
        return GetString(self) == null;
    }

    internal static unsafe void Empty(am* self)
    {
        delete(*(void**)self);
        *(long*)self = 0;
    }

    // Frees the old text and copies the new one (null or "" leaves it empty).
    internal static unsafe void SetText(void* self, string text)
    {
        Empty((am*)self);
        if (!string.IsNullOrEmpty(text))
        {
            char* copy = (char*)@new((ulong)(text.Length + 1) * 2);
            text.AsSpan().CopyTo(new Span<char>(copy, text.Length));
            *(long*)self = (long)copy;
        }
    }
}

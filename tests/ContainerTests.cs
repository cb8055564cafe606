// The module's native helpers on containers laid out as the stand-ins lay them.
public unsafe class ContainerTests
{
    // A list {head, size} whose heap head and nodes {next, prev, key} the test links.
    private static long* LinkedList(params long[] keys)
    {
        long* list = (long*)@new(16), head = (long*)@new(24);
        // The head's next and prev both point to the head itself, which is the ring of an empty
        // list.
        head[0] = head[1] = list[0] = (long)head;
        foreach (long key in keys)
        {
            long* node = (long*)@new(24);
            // Each node goes in after the old tail and before the head. In the assignment below,
            // the left side takes the old tail's address before head[1] moves to the node, so keys
            // 7, 9 link as head, 7, 9, head.
            node[0] = (long)head;
            node[1] = head[1];
            node[2] = key;
            *(long*)head[1] = head[1] = (long)node;
        }
        list[1] = keys.Length;
        return list;
    }

    [Fact]
    public void VectorsTheModuleFilledAreClearedAndFreed()
    {
        CContext* ctx = Context(Library);
        Block24_03 ids = default;
        GetRootItems(ctx, &ids);
        CBrowseId* first = *(CBrowseId**)&ids;
        // Empties only the first id's string and leaves three elements, so the first one reads as
        // empty.
        DestroyBrowseIdRange(null, first, first + 1);
        Assert.Equal(["", "Windows", "Beams"], List(ids));
        ClearBrowseIdList(&ids);
        // Clearing the list also frees its buffer, since all three words are zero afterwards.
        Assert.Equal(new long[3], new Span<long>(&ids, 3).ToArray());
    }

    [Fact]
    public void ReserveModifiersSizesTheBufferOrThrows()
    {
        Block24_10 modifiers = default;
        long* v = (long*)&modifiers;
        ReserveModifiers(&modifiers, 3);
        Assert.Equal(192, v[2] - v[0]);
        // 2^58 elements of 64 bytes need 2^64 bytes, one past the range of ulong, and the call
        // must throw.
        Assert.Throws<InvalidOperationException>(() => ReserveModifiers((Block24_10*)v, 288230376151711744));
        ClearModifierVector(&modifiers);
        Assert.Equal(0, v[2]);
    }

    [Fact]
    public void ListsAndTreesAreLookedUpAndReleased()
    {
        long* map = LinkedList(7, 9);
        long found, key = 9, slot;
        LookupKeyValue((vf*)map, (NativeRecord099_8B*)&found, (CBrowseIdBaseImpl**)&key);
        Assert.Equal(9, ((long*)found)[2]);
        key = 8;
        LookupKeyValue((vf*)map, (NativeRecord099_8B*)&found, (CBrowseIdBaseImpl**)&key);
        // A key that matches no node yields the head.
        Assert.Equal(map[0], found);
        ResetListHead((na*)map);
        Assert.Equal([0, 0], new Span<long>(map, 2).ToArray());
        long* queue = LinkedList(1, 2);
        FreeBuffer((js*)queue);
        Assert.Equal(0, queue[1]);
        map[0] = (long)@new(8);
        ReleaseNodeHandle((LayoutBlock16_3*)map);
        Assert.Equal(0, map[0]);
        Assert.True(&slot == (long*)InitNodePointer((LayoutBlock8_67*)&slot, (NativeRecord105_40B*)map, null));
        Assert.Equal((long)map, slot);
    }
}

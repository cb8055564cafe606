/*
 * Holds a lazily created queue of pending characters as a native circular doubly linked list with
 * a sentinel head node, and reads further characters from the console.
 */
using System;
using NativeInterop;

internal partial class Module1
{
    // The pending-character queue: a list {head, size} of nodes {next, prev, char}.
    private static unsafe ur* pendingChars;

    internal static unsafe ur* GetCharQueue()
    {
        if (pendingChars == null)
        {
            // The 24-byte sentinel's next and prev both point to itself, which is how the list
            // reads as empty.
            long* head = (long*)@new(24);
            head[0] = head[1] = (long)head;
            pendingChars = (ur*)@new(16);
            *(long**)pendingChars = head;
        }
        return pendingChars;
    }

    internal static unsafe bool HasChar(ur* queue)
    {
        return ((long*)queue)[1] != 0;
    }

    // Takes the first character off the queue.
    internal static unsafe char TakeChar(us* queue)
    {
        // Call only when HasChar reports a pending character; this unlinks the node after the
        // sentinel and frees it.
        long* head = *(long**)queue;
        long* node = (long*)head[0];
        head[0] = node[0];
        ((long*)node[0])[1] = (long)head;
        ((long*)queue)[1]--;
        char ch = *(char*)(node + 2);
        delete(node);
        return ch;
    }

    internal static char ReadInputChar()
    {
        return (char)Console.Read();
    }
}

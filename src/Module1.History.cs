/*
 * Keeps the history of used families as tab-separated lines of a text file, loaded into a list of
 * {day, internal name} arrays reached through a GCHandle in the context. The browse functions
 * treat days as folders: distinct days newest first, the families used on a day, the days a family
 * was used, and a day's Name and Count. RemoveFromHistory drops every entry of one family and
 * rewrites the file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NativeInterop;

// The families used, as lines "yyyy-MM-dd<TAB>InternalName" of a file.
internal class HistoryData
{
    internal string Path;
    internal List<string[]> Entries = new List<string[]>();

    internal void Load()
    {
        if (File.Exists(Path))
        {
            // Blank lines are skipped; each other line splits on tabs, so field 0 is the day and
            // field 1 the family.
            Entries = File.ReadAllLines(Path).Where(line => line != "").Select(line => line.Split('\t')).ToList();
        }
    }

    internal void Save()
    {
        File.WriteAllLines(Path, Entries.Select(entry => string.Join('\t', entry)));
    }
}

internal partial class Module1
{
    private static unsafe List<string[]> History(CContext* pCtx)
    {
        return Managed<HistoryData>(fsk(fyp(pCtx))).Entries;
    }

    // A day's Name (the date) and Count.
    private static unsafe string[] DayValues(CContext* pCtx, string day, string[] names)
    {
        int count = History(pCtx).Count(e => e[0] == day);
        // A day with three entries gives Name = the day and Count = "3"; any other property gives
        // "", and an unknown day gives null, so Values fails.
        return count == 0 ? null : names.Select(n => n == "Name" ? day : n == "Count" ? count.ToString() : "").ToArray();
    }

    internal static unsafe int GetHistoryDays(CContext* pCtx, Block24_03* res)
    {
        // The days sort as strings, which for yyyy-MM-dd is date order, newest first.
        return Fill(res, History(pCtx).Select(e => e[0]).Distinct().OrderByDescending(day => day));
    }

    internal static unsafe int GetHistoryFamilies(CContext* pCtx, CBrowseId* day, Block24_03* res)
    {
        string id = Str(day);
        // Duplicates are kept, so a family used twice on the day is listed twice.
        List<string> families = History(pCtx).Where(e => e[0] == id).Select(e => e[1]).ToList();
        return families.Count == 0 ? E_FAIL : Fill(res, families);
    }

    internal static unsafe int GetHistoryDaysProperties(CContext* pCtx, Block24_03* ids, Block24_07* props, Block24_06* res)
    {
        return Values(pCtx, ids, props, res, &DayValues);
    }

    internal static unsafe int GetHistoryItemDays(CContext* pCtx, CBrowseId* item, Block24_03* res)
    {
        string id = Str(item);
        List<string> days = History(pCtx).Where(e => e[1] == id).Select(e => e[0]).Distinct().ToList();
        return days.Count == 0 ? E_FAIL : Fill(res, days);
    }

    // Removes the item's entries and saves.
    internal static unsafe int RemoveFromHistory(CHistoryData* history, char* szItemId)
    {
        HistoryData data = Managed<HistoryData>(history);
        string id = new string(szItemId);
        // An item with no entries returns E_FAIL and leaves the file untouched.
        if (data.Entries.RemoveAll(e => e[1] == id) == 0)
        {
            return E_FAIL;
        }
        data.Save();
        return 0;
    }
}

/*
 * Builds a family's column table from the properties fyy reports, one column per filled property,
 * and lets callers find a column by id, read or set its data type and parse its text. A column
 * becomes Double when its text parses as an invariant-culture floating-point number and String
 * otherwise. Evaluate writes a number into the result's first 8 bytes or the text into its second
 * slot.
 */
using System.Globalization;
using ATL;
using JALRANIX_CMAPI.DataTypes;
using NativeInterop;

internal partial class Module1
{
    // A CEncapFamilyTable is a vector of CEncapFamilyColumn pointers; a column is {id am, text am,
    // ColumnDataType at 16}.
    internal static unsafe CEncapFamilyTable* CreateFamilyTable(CContext* pCtx, am* family)
    {
        Block24_07 properties = default;
        // An unknown family returns null before any table is allocated.
        if (fyy(pCtx, family, &properties) != 0)
        {
            return null;
        }
        var table = (CEncapFamilyTable*)@new(24);
        var names = Strings(&properties, 16);
        var texts = Strings(&properties, 16, 8);
        // names and texts come from the same vector, so index i pairs a property with its value;
        // text "2.5" gives a Double column, "Oak" a String one.
        for (int i = 0; i < names.Count; i++)
        {
            byte* column = (byte*)@new(24);
            SetText(column, names[i]);
            SetText(column + 8, texts[i]);
            *(ColumnDataType*)(column + 16) = double.TryParse(texts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? ColumnDataType.Double : ColumnDataType.String;
            *(byte**)VecAdd(table, 8) = column;
        }
        // The property vector is freed once its strings have been read into the columns.
        VecFree(&properties, 16, 2);
        return table;
    }

    internal static unsafe CEncapFamilyColumn* FindColumn(CEncapFamilyTable* self, char* colID)
    {
        string id = new string(colID);
        // A linear scan comparing each column's id, its first text, with colID; null when nothing
        // matches.
        for (var column = *(CEncapFamilyColumn***)self; column < ((CEncapFamilyColumn***)self)[1]; column++)
        {
            if (Str(*column) == id)
            {
                return *column;
            }
        }
        return null;
    }

    internal static unsafe bool HasValue(CEncapFamilyColumn* column)
    {
        return !IsEmpty((ed*)((am*)column + 1));
    }

    internal static unsafe bool FoundWithValue(CEncapFamilyColumn* column)
    {
        return column != null && HasValue(column);
    }

    internal static unsafe ColumnDataType GetDataType(CEncapFamilyColumn* column)
    {
        return *(ColumnDataType*)((byte*)column + 16);
    }

    internal static unsafe void SetDataType(CEncapFamilyColumn* column, ColumnDataType dataType)
    {
        *(ColumnDataType*)((byte*)column + 16) = dataType;
    }

    // Parses the column's text as its data type into {number, text}; false when it does not parse.
    internal static unsafe bool Evaluate(CEncapFamilyColumn* column, CTableEvaluator.EvaluateResult* result)
    {
        string text = Str((am*)column + 1);
        if (GetDataType(column) == ColumnDataType.String)
        {
            SetText((am*)result + 1, text);
            return true;
        }
        // On a failed parse TryParse leaves 0 in the result's number and this returns false.
        return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out *(double*)result);
    }
}

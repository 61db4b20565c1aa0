// Stand-in for the maker's progress-message module (FM_) and date module (DA_): the progress
// window's state is kept in fields, where the host and the tests can read it.
using System.Collections.Generic;

internal static unsafe partial class Module1
{
    internal static uint progressPercent;
    internal static bool progressVisible;
    internal static readonly SortedDictionary<uint, string> progressLines = new();

    /// <summary>
    /// Set only by the host's or a test's own call: the progress window's button was pressed.
    /// </summary>
    internal static bool progressButtonPressed;

    internal static void FM_sett_forlopp(uint percent)
    {
        progressPercent = percent;
        progressVisible = true;
    }

    internal static uint FM_knapp_tryckt() => progressButtonPressed ? 1u : 0u;

    internal static void FM_modifiera_meddelande(uint line, sbyte* text)
    {
        progressLines[line] = new string(text);
        progressVisible = true;
    }

    internal static void FM_sleck_meddelande()
    {
        progressVisible = false;
        progressLines.Clear();
    }

    internal static ushort DA_nesta_period(ushort p) => (ushort)(p + 1);
}

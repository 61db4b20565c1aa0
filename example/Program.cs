/*
 * Runs the module as a console demo. An import-error record reports progress, and its embedded
 * result dialog gets a message, a window, two comment rows and a resize. The results are printed,
 * and then the import is finished and destructed. An upload sequence then reports progress and an
 * activity line, and its cancel state follows the shared progressButtonPressed flag.
 */
using System;
using System.Runtime.InteropServices;
using static Module1;

/// <summary>
/// Does the host program's part: an import run with its result dialog, then an upload step.
/// </summary>
internal static unsafe class Example
{
    static sbyte* Text(string text) => (sbyte*)Marshal.StringToHGlobalAnsi(text);

    static void PrintProgress() =>
        Console.WriteLine($"progress: {progressPercent}%, shown: {progressVisible}, lines: [{string.Join(" | ", progressLines)}]");

    static void Main()
    {
        var import = (CDraravoImportfel*)NativeMemory.AllocZeroed((nuint)sizeof(CDraravoImportfel));
        // The repeated 10 is not reported again; only a changed value reaches the progress fields.
        foreach (var progress in new[] { 10, 10, 60 }) SetProgress(import, progress);
        var dialog = &import->cImportResultat;
        var message = new CString { m_pszData = Text("Import finished with 2 comments") };
        SetMeddelande(dialog, &message);
        CreateDialogWindow((CDialog*)dialog, IDD_IMPORTRESULTAT, 100, 50,
            (delegate*<CWnd*, CDataExchange*, void>)(delegate*<CImportResultat*, CDataExchange*, void>)&DoDataExchange,
            (delegate*<CWnd*, AFX_MSGMAP*>)(delegate*<CImportResultat*, AFX_MSGMAP*>)&GetMessageMap);
        OnInitDialog(dialog);
        InsertItem(dialog, 1, Text("Account 1930 has no opening balance"), 1);
        InsertItem(dialog, 2, Text("Voucher 17 was skipped"), 2);
        // Message 5 reaches OnSize. Because << binds before |, the low word carries 400 and the
        // high word carries 260.
        SendMessage(dialog->m_hWnd, 5, 0, 400 | 260 << 16);

        var list = WindowOf(dialog->m_Kommenteringslista.m_hWnd);
        Console.WriteLine($"caption: {WindowOf(dialog->m_hWnd).text}");
        Console.WriteLine($"column width: {list.columnWidths[0]}");
        foreach (var (text, image) in list.items) Console.WriteLine($"item: {text} (icon {image})");
        // AllocZeroed left m_Konfidentiell false, so this control prints as disabled.
        Console.WriteLine($"control 1011 enabled: {WindowOf(dialog->m_MappenTyp.m_hWnd).enabled}");
        var r = dialog->m_rectList;
        Console.WriteLine($"list rectangle: {r.left}, {r.top}, {r.right}, {r.bottom}");
        PrintProgress();
        Finish(import, true);
        PrintProgress();
        Destruct(import);

        var upload = new CUploadDialogsekvens();
        SetProgress(&upload, 40, 1, 3);
        var activity = new CString { m_pszData = Text("Sending file 2 of 3") };
        SetActivity(&upload, &activity);
        PrintProgress();
        Console.WriteLine($"cancel pressed: {IsCancelPressed(&upload)}");
        progressButtonPressed = true;
        Console.WriteLine($"cancel pressed: {IsCancelPressed(&upload)}");
    }
}

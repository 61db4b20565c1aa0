using System.Runtime.InteropServices;

/// <summary>
/// The import result dialog. Its first field is the CDialog layout, so the object can be read as
/// a CWnd or a CDialog.
/// </summary>
internal unsafe struct CImportResultat
{
    internal HWND__* m_hWnd;
    internal CString m_meddelande;
    internal CListCtrl m_Kommenteringslista;
    internal CButton m_Uppratta;
    internal CButton m_MappenTyp;
    internal CStatic m_Label;
    internal int m_nIntialIconIndex;
    internal tagRECT m_rectClient, m_rectCurrent, m_rectList, m_rectExportPath, m_rectMapType;
    internal bool m_Konfidentiell;
}

internal static unsafe partial class Module1
{
    /// <summary>
    /// The dialog's template: its width and height, then each control's id and its rectangle
    /// (left, top, right, bottom) inside the dialog.
    /// </summary>
    internal static readonly int[] IDD_IMPORTRESULTAT =
    {
        400, 260,
        1007, 10, 10, 390, 200,
        1, 310, 220, 390, 245,
        1011, 10, 220, 200, 240,
        65535, 10, 245, 200, 258,
    };

    static AFX_MSGMAP* importResultatMessageMap;

    internal static AFX_MSGMAP* GetThisMessageMap()
    {
        if (importResultatMessageMap == null)
        {
            var entries = (AFX_MSGMAP_ENTRY*)NativeMemory.AllocZeroed(2, (nuint)sizeof(AFX_MSGMAP_ENTRY));
            entries[0].nMessage = 5;
            entries[0].pfn = (delegate*<CImportResultat*, uint, int, int, void>)&OnSize;
            var map = (AFX_MSGMAP*)NativeMemory.AllocZeroed((nuint)sizeof(AFX_MSGMAP));
            map->lpEntries = entries;
            importResultatMessageMap = map;
        }
        return importResultatMessageMap;
    }

    internal static void Destruct(CImportResultat* self) => Destruct(&self->m_meddelande);

    internal static void AddListColumn(CImportResultat* self) =>
        InsertColumn(&self->m_Kommenteringslista, 0, self->m_rectList.right - self->m_rectList.left);

    internal static void AddInitialComment(CImportResultat* self) =>
        InsertItem(self, 0, GetString((CSimpleString*)&self->m_meddelande), self->m_nIntialIconIndex);
}

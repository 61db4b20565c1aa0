// Stand-in for the window manager and MFC's window classes, a plain model in which nothing is
// drawn: windows with a screen rectangle, a parent, an id, a text, an enabled flag and, for a list
// control, items and columns. Creating a dialog from its template and sending it a message are the
// host program's part.
using System.Collections.Generic;

internal unsafe struct CWnd { internal HWND__* m_hWnd; }

internal unsafe struct CDialog { internal HWND__* m_hWnd; }

internal unsafe struct CListCtrl { internal HWND__* m_hWnd; }

internal unsafe struct CButton { internal HWND__* m_hWnd; }

internal unsafe struct CStatic { internal HWND__* m_hWnd; }

internal unsafe struct CDataExchange
{
    internal CWnd* m_pDlgWnd;
    internal int m_bSaveAndValidate;
}

internal unsafe struct AFX_MSGMAP { internal AFX_MSGMAP_ENTRY* lpEntries; }

/// <summary>
/// One message and its handler; the map ends with an entry whose nMessage is 0.
/// </summary>
internal unsafe struct AFX_MSGMAP_ENTRY
{
    internal uint nMessage;
    internal void* pfn;
}

internal sealed unsafe class Window
{
    internal tagRECT rect;
    internal Window parent;
    internal int id;
    internal string text = "";
    internal bool enabled = true;
    internal CWnd* wnd;
    internal readonly List<(string text, int image)> items = new();
    internal readonly List<int> columnWidths = new();
    internal delegate*<CWnd*, CDataExchange*, void> doDataExchange;
    internal delegate*<CWnd*, AFX_MSGMAP*> getMessageMap;
}

internal static unsafe partial class Module1
{
    static readonly List<Window> windows = new();

    internal static Window WindowOf(HWND__* hWnd) => windows[(int)hWnd - 1];

    static HWND__* AddWindow(Window window)
    {
        windows.Add(window);
        return (HWND__*)windows.Count;
    }

    static Window ChildOf(HWND__* hWnd, int id) => windows.Find(w => w.parent == WindowOf(hWnd) && w.id == id);

    /// <summary>
    /// Creates the dialog at (x, y) from its template, one child window a control, and keeps the
    /// class's DoDataExchange and GetMessageMap.
    /// </summary>
    internal static HWND__* CreateDialogWindow(CDialog* dialog, int[] template, int x, int y,
        delegate*<CWnd*, CDataExchange*, void> doDataExchange, delegate*<CWnd*, AFX_MSGMAP*> getMessageMap)
    {
        var window = new Window { rect = new tagRECT { left = x, top = y, right = x + template[0], bottom = y + template[1] },
            wnd = (CWnd*)dialog, doDataExchange = doDataExchange, getMessageMap = getMessageMap };
        dialog->m_hWnd = AddWindow(window);
        for (var i = 2; i < template.Length; i += 5)
            AddWindow(new Window { parent = window, id = template[i], rect = new tagRECT { left = x + template[i + 1],
                top = y + template[i + 2], right = x + template[i + 3], bottom = y + template[i + 4] } });
        return dialog->m_hWnd;
    }

    /// <summary>
    /// Calls the message's entry in the window's message map; WM_SIZE takes its width and height
    /// from the low and high words of lParam.
    /// </summary>
    internal static void SendMessage(HWND__* hWnd, uint message, uint wParam, int lParam)
    {
        var window = WindowOf(hWnd);
        for (var entry = window.getMessageMap(window.wnd)->lpEntries; entry->nMessage != 0; ++entry)
        {
            if (entry->nMessage == message)
                ((delegate*<CWnd*, uint, int, int, void>)entry->pfn)(window.wnd, wParam, lParam & 0xFFFF, lParam >> 16 & 0xFFFF);
        }
    }

    /// <summary>
    /// Loads the controls through the dialog's DoDataExchange.
    /// </summary>
    internal static int OnInitDialog(CDialog* self)
    {
        var dx = new CDataExchange { m_pDlgWnd = (CWnd*)self, m_bSaveAndValidate = 0 };
        WindowOf(self->m_hWnd).doDataExchange((CWnd*)self, &dx);
        return 1;
    }

    internal static void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl)
    {
        var child = ChildOf(pDX->m_pDlgWnd->m_hWnd, nIDC);
        child.wnd = rControl;
        rControl->m_hWnd = (HWND__*)(windows.IndexOf(child) + 1);
    }

    internal static void GetClientRect(HWND__* hWnd, tagRECT* lpRect)
    {
        var rect = WindowOf(hWnd).rect;
        *lpRect = new tagRECT { right = rect.right - rect.left, bottom = rect.bottom - rect.top };
    }

    internal static void GetWindowRect(HWND__* hWnd, tagRECT* lpRect) => *lpRect = WindowOf(hWnd).rect;

    internal static void ScreenToClient(CWnd* self, tagRECT* lpRect)
    {
        var rect = WindowOf(self->m_hWnd).rect;
        lpRect->left -= rect.left;
        lpRect->right -= rect.left;
        lpRect->top -= rect.top;
        lpRect->bottom -= rect.top;
    }

    internal static void SetWindowText(CWnd* self, sbyte* lpszString) => WindowOf(self->m_hWnd).text = new string(lpszString);

    /// <summary>
    /// The CWnd bound to the child, or null if there is no such child.
    /// </summary>
    internal static CWnd* GetDlgItem(CWnd* self, int nID)
    {
        var child = ChildOf(self->m_hWnd, nID);
        return child == null ? null : child.wnd;
    }

    internal static void EnableWindow(CWnd* self, int bEnable) => WindowOf(self->m_hWnd).enabled = bEnable != 0;

    /// <summary>
    /// The window manager has nothing to do for the message.
    /// </summary>
    internal static void Default(CWnd* self) { }

    /// <summary>
    /// Inserts at nItem, or at the end when nItem is past it, and returns the index.
    /// </summary>
    internal static int InsertItem(CListCtrl* self, uint nMask, int nItem, sbyte* lpszItem, uint nState, uint nStateMask, int nImage, nint lParam)
    {
        var items = WindowOf(self->m_hWnd).items;
        var index = System.Math.Min(nItem, items.Count);
        items.Insert(index, (new string(lpszItem), nImage));
        return index;
    }

    internal static void InsertColumn(CListCtrl* self, int nCol, int nWidth) => WindowOf(self->m_hWnd).columnWidths.Insert(nCol, nWidth);
}

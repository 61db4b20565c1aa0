using System;
using System.IO;
using System.Runtime.InteropServices;
using ATL;
using Gdiplus;
using Xunit;
using static Module1;

// One class, so that tests sharing the progress window, the module state or the current directory
// run one at a time.
public unsafe class Module1Tests
{
    /// <summary>
    /// Laid out as GDI+'s GdiplusStartupInput, with GdiplusVersion 1.
    /// </summary>
    struct GdiplusStartupInput
    {
        public uint GdiplusVersion;
        public nint DebugEventCallback;
        public int SuppressBackgroundThread, SuppressExternalCodecs;
    }

    [DllImport("gdiplus")]
    static extern int GdiplusStartup(out nuint token, GdiplusStartupInput* input, void* output);

    [DllImport("gdiplus")]
    static extern Status GdipCreateStringFormat(int flags, ushort language, GpStringFormat** format);

    static nuint StartGdiplus()
    {
        var input = new GdiplusStartupInput { GdiplusVersion = 1 };
        GdiplusStartup(out var token, &input, null);
        return token;
    }

    static cd Text(string text) => new cd { m_pszData = (sbyte*)Marshal.StringToHGlobalAnsi(text) };

    static string Read(cd* text) => new string(dqn((dq*)text));

    /// <summary>
    /// Zeroed, so the message and the window handles start null. ckh runs before the window exists
    /// and ckz after it, and ckz must return 0.
    /// </summary>
    static CImportResultat* OpenImportResult(string message, bool konfidentiell)
    {
        var dialog = (CImportResultat*)NativeMemory.AllocZeroed((nuint)sizeof(CImportResultat));
        dialog->m_Konfidentiell = konfidentiell;
        var text = Text(message);
        ckh(dialog, &text);
        CreateDialogWindow((CDialog*)dialog, IDD_IMPORTRESULTAT, 100, 50,
            (delegate*<CWnd*, CDataExchange*, void>)(delegate*<CImportResultat*, CDataExchange*, void>)&ckw,
            (delegate*<CWnd*, AFX_MSGMAP*>)(delegate*<CImportResultat*, AFX_MSGMAP*>)&ckx);
        Assert.Equal(0, ckz(dialog));
        return dialog;
    }

    [Fact]
    public void RegistryKeyMovesDetachesAndAttaches()
    {
        // The handles are arbitrary values that are only compared, never opened.
        var source = new CRegKey { m_hKey = (HKEY__*)0x10, m_samWOW64 = 0x100, m_pTM = (CAtlTransactionManager*)0x20 };
        var key = new CRegKey();
        ccs(&key, &source);
        Assert.True(key.m_hKey == (HKEY__*)0x10 && key.m_samWOW64 == 0x100 && key.m_pTM == (CAtlTransactionManager*)0x20);
        Assert.True(source.m_hKey == null && source.m_samWOW64 == 0 && source.m_pTM == null);
        Assert.True(cct(&key) == (HKEY__*)0x10 && key.m_hKey == null && key.m_pTM == null);
        ccu(&key, (HKEY__*)0x30);
        Assert.True(key.m_hKey == (HKEY__*)0x30);
    }

    [Fact]
    public void WindowModuleInitializesOnlyWithItsSize()
    {
        // -2147024809 is 0x80070057, E_INVALIDARG. A null module and a cbSize of 40 are both
        // refused, and a refusal leaves m_pCreateWndList alone.
        Assert.Equal(-2147024809, ccw(null));
        var module = new _ATL_WIN_MODULE70 { cbSize = 40, m_pCreateWndList = (void*)1 };
        Assert.Equal(-2147024809, ccw(&module));
        Assert.True(module.m_pCreateWndList != null);
        module.cbSize = 44;
        Assert.Equal(0, ccw(&module));
        Assert.True(module.m_pCreateWndList == null);
        EnterCriticalSection(&module.m_csWindowCreate);
        LeaveCriticalSection(&module.m_csWindowCreate);
    }

    [Fact]
    public void StringManagersAreTheOnesMadeOnce()
    {
        var initializer = new ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer();
        Assert.True(cdi(&initializer) == &initializer && cdj(&initializer) == &initializer);
        var manager = ccz();
        cdk();
        Assert.True(ccz() == manager && cde((CAtlStringMgr*)manager) == manager);
        Assert.True(ckf() == AfxGetStringManager() && ckf() != null);
    }

    [Fact]
    public void GdiplusValuesCopyAndStringFormatClones()
    {
        SizeF sizeF = new() { Width = 1.5f, Height = 2.5f }, sizeFCopy;
        Size size = new() { Width = 3, Height = 4 }, sizeCopy;
        PointF pointF = new() { X = 5.5f, Y = 6.5f }, pointFCopy;
        Point point = new() { X = 7, Y = 8 }, pointCopy;
        Assert.Equal(sizeF, *cdp(&sizeFCopy, &sizeF));
        Assert.Equal(size, *cdq(&sizeCopy, &size));
        Assert.Equal(pointF, *cdr(&pointFCopy, &pointF));
        Assert.Equal(point, *cds(&pointCopy, &point));
        // GDI+ must be started before a string format can be created.
        StartGdiplus();
        var source = new StringFormat();
        Assert.Equal(Status.Ok, GdipCreateStringFormat(0, 0, &source.nativeFormat));
        var copy = new StringFormat();
        cdt(&copy, &source);
        Assert.Equal(Status.Ok, copy.lastError);
        Assert.True(copy.nativeFormat != null && copy.nativeFormat != source.nativeFormat);
    }

    [Fact]
    public void GdiplusErrorsAreKept()
    {
        var empty = new StringFormat();
        var copy = new StringFormat();
        // Cloning a null format fails; the copy keeps the error and no format.
        cdt(&copy, &empty);
        Assert.NotEqual(Status.Ok, copy.lastError);
        Assert.True(copy.nativeFormat == null);
        var path = new GraphicsPath();
        cdv(&path, (GpPath*)0x40);
        Assert.True(path.nativePath == (GpPath*)0x40);
        // cdw returns its argument but stores only a failure: after 2 and then Ok, lastResult
        // stays 2.
        Assert.Equal((Status)2, cdw(&path, (Status)2));
        Assert.Equal(Status.Ok, cdw(&path, Status.Ok));
        Assert.Equal((Status)2, path.lastResult);
    }

    [Fact]
    public void CImageShutsGdiplusDownOnceAndDeletesCachedDCs()
    {
        var initializer = new ATL.ATLImplementationDetails.CImageStaticInitializer();
        Assert.True(ceb(&initializer) == &initializer);
        cec();
        var gdiplus = cdx();
        Assert.Equal(0u, gdiplus->m_dwLastError);
        gdiplus->m_dwToken = StartGdiplus();
        Assert.NotEqual(0u, gdiplus->m_dwToken);
        cef(gdiplus);
        Assert.Equal(0u, gdiplus->m_dwToken);
        cee(gdiplus);
        var cache = cdy();
        Assert.True(cache->m_apDC[0] == null && cache->m_apDC[3] == null);
        cache->m_apDC[2] = (HDC__*)NativeMemory.Alloc(16);
        ceh(cache);
        // ceh leaves the slot holding its pointer, so the test clears it by hand to leave the
        // shared cache empty.
        Assert.True(cache->m_apDC[2] != null);
        cache->m_apDC[2] = null;
    }

    [Fact]
    public void VariantCopiesAndComErrorsThrow()
    {
        var source = new _variant_t { vt = 3, value = 42 };
        var copy = new _variant_t();
        cer(&copy, &source);
        Assert.Equal(3, copy.vt);
        Assert.Equal(42ul, copy.value);
        source.vt = 8;
        _variant_t* to = &copy, from = &source;
        // vt 8 is outside the types the VariantCopy stub copies, so cer throws with its HRESULT.
        Assert.Equal(unchecked((int)0x80020008), Assert.Throws<COMException>(() => cer(to, from)).ErrorCode);
        // 0 is success and does not throw; a negative HRESULT is thrown as the ErrorCode.
        cen(0);
        Assert.Equal(-5, Assert.Throws<COMException>(() => cen(-5)).ErrorCode);
    }

    [Fact]
    public void ExceptionPointersShareOneCountAndIteratorsCopyTheProxy()
    {
        // Count and data come from NativeMemory because the last destroy frees both through free.
        var count = (int*)NativeMemory.Alloc(4);
        *count = 1;
        var first = new std.exception_ptr { _Data1 = NativeMemory.Alloc(8), _Data2 = count };
        var second = new std.exception_ptr();
        Assert.True(cew(&second, &first) == &second && second._Data1 == first._Data1);
        Assert.Equal(2, *count);
        cev(&second);
        Assert.Equal(1, *count);
        cev(&first);
        var chained = new std._Iterator_base12();
        var right = new std._Iterator_base12 { _Myproxy = (void*)0x50, _Mynextiter = &chained };
        var made = new std._Iterator_base12 { _Mynextiter = &right };
        cex(&made, &right);
        // Copy construction takes the proxy but not the chain; the assignment below keeps the
        // target's own chain.
        Assert.True(made._Myproxy == (void*)0x50 && made._Mynextiter == null);
        var assigned = new std._Iterator_base12 { _Mynextiter = &chained };
        cey(&assigned, &right);
        Assert.True(assigned._Myproxy == (void*)0x50 && assigned._Mynextiter == &chained);
        var jv = new std.jv();
        var logger = new IBlockLogger();
        Assert.True(cfg(&jv, null) == &jv && cfi(&logger, null) == &logger && dzo(&logger, null) == &logger);
    }

    [Fact]
    public void TableRoutinesGiveTheirDefaults()
    {
        var table = new CTabellRutiner();
        var t = &table;
        Assert.Equal(new[] { 1, 1, 50, 1, 1, 1 }, new int[] { cft(t), cfw(t, 0), cfy(t), cfz(t, 0), cga(t), cgc(t) });
        Assert.Equal(new int[10], new int[] { cgb(t), cgd(t), cge(t), cgg(t), cgh(t), cgi(t, 0), cgl(t, 0, 0), cgn(t, 0), cgz(t), chj(t) });
        Assert.True(cfx(t));
        Assert.All(new[] { cfn(t, 0), cfo(t), cfr(t, 0, 0, 0, null), cfu(t, 0), cgo(t, 0), cgq(t, 0), cgx(t) },
            status => Assert.Equal(TA_STATUS.TA_NO_ERROR, status));
        Assert.True(chl(t, null) == t);
    }

    [Fact]
    public void WordArrayIndexesAndReleases()
    {
        var array = new lc();
        chs(&array);
        array.m_pData = (ushort*)NativeMemory.Alloc(6);
        array.m_nSize = array.m_nMaxSize = 3;
        array.m_pData[2] = 77;
        Assert.Equal(3, chr(&array));
        Assert.Equal(77, *chp(&array, 2));
        var words = &array;
        // Index 3 equals m_nSize, so it is out of range like -1; bzo raises the code as an
        // ExternalException.
        Assert.Equal(unchecked((int)0xC000008C), Assert.Throws<ExternalException>(() => chp(words, 3)).ErrorCode);
        Assert.Throws<ExternalException>(() => chp(words, -1));
        cja(&array);
        Assert.True(array.m_pData == null && array.m_nSize == 0 && array.m_nMaxSize == 0);
        chq(&array);
    }

    [Fact]
    public void CheckedAddsRefuseOverflowAndAlignRoundsUp()
    {
        uint sum = 0;
        int signedSum = 0;
        Assert.Equal(0, cia(&sum, 1, 2));
        Assert.Equal(3u, sum);
        Assert.Equal(unchecked((int)0x80070216), cia(&sum, 0xFFFFFFF0, 0x20));
        // 0xFFFFFFF0 + 0xF is 0xFFFFFFFF, the largest uint, so it fits. Adding 0x10 overflows, and
        // the sum keeps 0xFFFFFFFF.
        Assert.Equal(0, ciy(&sum, 0xFFFFFFF0, 0xF));
        Assert.Equal(unchecked((int)0x80070216), ciy(&sum, 0xFFFFFFF0, 0x10));
        Assert.Equal(0xFFFFFFFFu, sum);
        Assert.Equal(0, ciz(&signedSum, 5, -7));
        Assert.Equal(-2, signedSum);
        // int.MaxValue + 1 overflows, and signedSum keeps -2.
        Assert.Equal(unchecked((int)0x80070216), ciz(&signedSum, int.MaxValue, 1));
        Assert.Equal(-2, signedSum);
        // cjb rounds up to a multiple of the alignment: 13 becomes 16, and 16 stays 16.
        Assert.Equal(16, cjb(13, 8));
        Assert.Equal(16, cjb(16, 8));
    }

    [Fact]
    public void TraceCategoriesAreThemselves()
    {
        lt first = new();
        mn middle = new();
        nl last = new();
        Assert.True(cib(&first, null) == &first && cil(&middle, null) == &middle && cix(&last, null) == &last);
    }

    [Fact]
    public void DwordListAppendsWalksAndClears()
    {
        ot source = new(), list = new();
        // Twelve values overflow the ten-node block, so a second block is made.
        for (var value = 1u; value <= 12; ++value) cje(&source, &value);
        cje(&list, &source);
        Assert.Equal(12, list.m_nCount);
        var position = cjl(&list);
        for (var value = 1u; value <= 12; ++value) Assert.Equal(value, *cjm(&list, &position));
        Assert.True(position == null);
        cjf(&list);
        Assert.True(list.m_nCount == 0 && list.m_pNodeHead == null && list.m_pBlocks == null && cjl(&list) == null);
        var target = &list;
        Assert.Throws<ArgumentException>(() => cje(target, (ot*)null));
    }

    [Fact]
    public void DwordArraySerializesThroughTheArchive()
    {
        var buffer = stackalloc byte[32];
        var array = new aad();
        clu(&array, 3, -1);
        array.m_pData[0] = 7;
        array.m_pData[2] = 0xDEADBEEF;
        // m_nMode 0 stores: a 4-byte count, then three 4-byte elements, 16 bytes in all.
        var store = new CArchive { m_lpBufCur = buffer, m_lpBufMax = buffer + 32 };
        clo(&array, &store);
        Assert.True(store.m_lpBufCur == buffer + 16);
        var loaded = new aad();
        // Bit 0 set loads. The buffer ends at the 16 bytes written, so the read fits exactly.
        var load = new CArchive { m_nMode = 1, m_lpBufCur = buffer, m_lpBufMax = buffer + 16 };
        clo(&loaded, &load);
        // Element 1 was never set and reads back 0, since clu zeroes new elements.
        Assert.Equal(new uint[] { 7, 0, 0xDEADBEEF }, new Span<uint>(loaded.m_pData, loaded.m_nSize).ToArray());
    }

    [Fact]
    public void ElementSerializationRefusesNullElementsAndShortReads()
    {
        var buffer = stackalloc byte[8];
        // Kept in native memory so the lambdas can capture a pointer; C# does not allow taking the
        // address of a captured local.
        var archive = (CArchive*)NativeMemory.AllocZeroed((nuint)sizeof(CArchive));
        *archive = new CArchive { m_nMode = 1, m_lpBufCur = buffer, m_lpBufMax = buffer + 8 };
        Assert.Throws<ArgumentException>(() => cjn(archive, null, 1));
        cjn(archive, null, 0);
        var elements = stackalloc uint[3];
        // Eight bytes hold only two of the three 4-byte elements, so the read ends short with
        // cause 3.
        Assert.Equal(3, Assert.Throws<CArchiveException>(() => cjn(archive, elements, 3)).m_cause);
    }

    [Fact]
    public void UploadReportsProgressMessageAndCancel()
    {
        var param = new UPLOAD_THREAD_PARAM();
        cjq(&param);
        cjr(&param);
        Assert.True(param.thisFTPparams.errorMsg.m_pszData == null);
        var upload = new CUploadDialogsekvens();
        cjz(&upload, 40, 1, 3);
        Assert.Equal(40u, progressPercent);
        var activity = Text("Sending file 2 of 3");
        ckb(&upload, &activity);
        Assert.Equal("Sending file 2 of 3", progressLines[1]);
        Assert.Equal("Sending file 2 of 3", Read(&upload.meddelande));
        Assert.False(cka(&upload));
        progressButtonPressed = true;
        Assert.True(cka(&upload));
        // The button flag is static and shared by every test, so it is reset.
        progressButtonPressed = false;
    }

    [Fact]
    public void SystemDataYearsFollowTheVersion()
    {
        var data = new SYSTEMDATA { ProgVersion = 2, YearChar = 24, PeriodChar = 7, LastYear = 2023 };
        // With ProgVersion 2, ckd gives YearChar and cke gives LastYear. With 5, ckd gives
        // LastYear and cke gives 0 until ProgVersionSingelperiod is set.
        Assert.Equal(24, ckd(&data));
        Assert.Equal(2023, cke(&data));
        data.ProgVersion = 5;
        Assert.Equal(2023, ckd(&data));
        Assert.Equal(0, cke(&data));
        data.ProgVersionSingelperiod = 3;
        Assert.Equal(8, cke(&data));
    }

    [Fact]
    public void ModuleStateHoldsAppAndResourceHandle()
    {
        var app = new CWinApp();
        AfxGetModuleState()->m_pCurrentWinApp = &app;
        Assert.True(AfxGetApp() == &app);
        // The app is a stack local; clearing it keeps the shared module state from pointing at a
        // dead frame.
        AfxGetModuleState()->m_pCurrentWinApp = null;
        AfxSetResourceHandle((HINSTANCE__*)0x60);
        Assert.True(AfxGetResourceHandle() == (HINSTANCE__*)0x60);
    }

    [Fact]
    public void CurrentDirectoryIsSetAndRead()
    {
        var before = Directory.GetCurrentDirectory();
        var folder = Directory.CreateTempSubdirectory().FullName;
        var path = Marshal.StringToHGlobalAnsi(folder);
        Assert.Equal(1, SetCurrentDirectory((sbyte*)path));
        var buffer = stackalloc sbyte[1024];
        // When the path fits, the length excludes the terminator. The comparison assumes an ASCII
        // path, since the stub writes UTF-8.
        Assert.Equal((uint)folder.Length, GetCurrentDirectory(1024, buffer));
        Assert.Equal(folder, new string(buffer));
        var missing = Marshal.StringToHGlobalAnsi(Path.Combine(folder, "missing"));
        Assert.Equal(0, SetCurrentDirectory((sbyte*)missing));
        Assert.Equal(3u, GetLastError());
        // The current directory is process-wide, so it is restored.
        Directory.SetCurrentDirectory(before);
    }

    [Fact]
    public void ImportResultDialogShowsMessageAndComments()
    {
        var dialog = OpenImportResult("Import finished", false);
        var map = ckx(dialog);
        Assert.True(map == cky() && map->lpEntries[0].nMessage == 5 && map->lpEntries[1].nMessage == 0);
        Assert.True(map->lpEntries[0].pfn == (void*)(delegate*<CImportResultat*, uint, int, int, void>)&cla);
        // Width 300, height 200; m_rectClient still reads 400 from the window, not from the
        // message.
        SendMessage(dialog->m_hWnd, 5, 0, 300 | 200 << 16);
        Assert.Equal("Import finished", WindowOf(dialog->m_hWnd).text);
        Assert.True(dialog->m_rectList.left == 10 && dialog->m_rectList.top == 10 && dialog->m_rectList.right == 390);
        Assert.Equal(400, dialog->m_rectClient.right);
        var list = WindowOf(dialog->m_Kommenteringslista.m_hWnd);
        Assert.Equal(380, Assert.Single(list.columnWidths));
        var first = Marshal.StringToHGlobalAnsi("first");
        var second = Marshal.StringToHGlobalAnsi("second");
        cle(dialog, 1, (sbyte*)first, 1);
        cle(dialog, 2, (sbyte*)second, 2);
        // The message is item 0 with icon 0, the zeroed m_nIntialIconIndex; cle places the others
        // at their indexes.
        Assert.Equal(new[] { ("Import finished", 0), ("first", 1), ("second", 2) }, list.items);
        Assert.False(WindowOf(dialog->m_MappenTyp.m_hWnd).enabled);
        ckv(dialog);
        Assert.True(dialog->m_meddelande.m_pszData == null);
    }

    [Fact]
    public void ConfidentialImportLeavesTheCheckBoxEnabled()
    {
        var dialog = OpenImportResult("Import finished", true);
        Assert.True(WindowOf(dialog->m_MappenTyp.m_hWnd).enabled);
    }

    [Fact]
    public void ImportProgressIsReportedOnceAndFinished()
    {
        var import = (CDraravoImportfel*)NativeMemory.AllocZeroed((nuint)sizeof(CDraravoImportfel));
        ckj(import, 10);
        Assert.Equal(10u, progressPercent);
        progressPercent = 0;
        ckj(import, 10);
        Assert.Equal(0u, progressPercent);
        ckj(import, 60);
        var text = Text("Reading");
        FM_modifiera_meddelande(1, text.m_pszData);
        // false hides the window and clears its lines but leaves the percentage at 60.
        ckk(import, false);
        Assert.Equal(60u, progressPercent);
        Assert.False(progressVisible);
        Assert.Empty(progressLines);
        ckk(import, true);
        Assert.Equal(100u, progressPercent);
        ckh(&import->cImportResultat, &text);
        ckq(import);
        Assert.True(import->cImportResultat.m_meddelande.m_pszData == null);
    }

    [Fact]
    public void ImportParametersAndRestoredTabInfoFreeTheirText()
    {
        var parameters = new IMPPAR { ArkivSokvag = Text("x") };
        Assert.True(ckn(&parameters) == &parameters && parameters.ArkivSokvag.m_pszData == null);
        parameters.ArkivSokvag = Text("/archive");
        cko(&parameters);
        Assert.True(parameters.ArkivSokvag.m_pszData == null);
        var tab = new CMFCRestoredTabInfo { m_strText = Text("Tab") };
        cji(&tab);
        Assert.True(tab.m_strText.m_pszData == null);
    }

    [Fact]
    public void CStringListEmptiesNodeByNode()
    {
        var block = (CPlex*)NativeMemory.AllocZeroed((nuint)(sizeof(CPlex) + 2 * sizeof(zs.CNode)));
        var nodes = (zs.CNode*)cdm(block);
        nodes[0] = new zs.CNode { pNext = &nodes[1], data = Text("a") };
        nodes[1] = new zs.CNode { pPrev = &nodes[0], data = Text("b") };
        var list = new zs { m_pNodeHead = &nodes[0], m_pNodeTail = &nodes[1], m_nCount = 2, m_pBlocks = block };
        // clh returns 0 for a list with nodes and 1 once it is empty.
        Assert.Equal(0, clh(&list));
        clt(&list, &nodes[1]);
        Assert.True(list.m_nCount == 1 && list.m_pNodeFree == &nodes[1] && nodes[1].data.m_pszData == null);
        clt(&list, &nodes[0]);
        Assert.True(list.m_pNodeHead == null && list.m_pNodeFree == null && list.m_pBlocks == null);
        Assert.Equal(1, clh(&list));
        cls(&list);
        var text = Text("c");
        Assert.True(clr(&text, 0) == &text && text.m_pszData == null);
    }

    [Fact]
    public void PlexDataStartsPastTheHeader()
    {
        var block = new CPlex();
        // The header is one pointer, 8 bytes in a 64-bit process.
        Assert.True(cdm(&block) == (byte*)&block + 8);
    }
}

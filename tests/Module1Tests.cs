/*
 * Checks the module's ATL, MFC, GDI+, COM and STL style helpers, and its own import and upload
 * code, through xUnit facts that work on raw pointers to zeroed or stack structs. Native text is
 * built with Marshal.StringToHGlobalAnsi and read back through GetString. GDI+ is started through
 * a direct gdiplus import before any call that needs a live native object. Some facts change
 * static state (the progress fields, the module state, the current directory) and put it back so
 * that later facts see the defaults.
 */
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

    /// <summary>
    /// The startup status is ignored; callers that need a running GDI+ check the token or a later
    /// GDI+ status instead.
    /// </summary>
    static nuint StartGdiplus()
    {
        var input = new GdiplusStartupInput { GdiplusVersion = 1 };
        GdiplusStartup(out var token, &input, null);
        return token;
    }

    static CString Text(string text) => new CString { m_pszData = (sbyte*)Marshal.StringToHGlobalAnsi(text) };

    static string ReadText(CString* text) => new string(GetString((CSimpleString*)text));

    /// <summary>
    /// Builds the result dialog the way the program does. It sets the confidential flag, stores the
    /// message, creates the window from IDD_IMPORTRESULTAT and requires OnInitDialog to return 0.
    /// </summary>
    static CImportResultat* OpenImportResult(string message, bool konfidentiell)
    {
        var dialog = (CImportResultat*)NativeMemory.AllocZeroed((nuint)sizeof(CImportResultat));
        dialog->m_Konfidentiell = konfidentiell;
        var text = Text(message);
        SetMeddelande(dialog, &text);
        // The handlers take CImportResultat*, so each function pointer is cast through its exact
        // type to the CWnd-based signature that CreateDialogWindow takes.
        CreateDialogWindow((CDialog*)dialog, IDD_IMPORTRESULTAT, 100, 50,
            (delegate*<CWnd*, CDataExchange*, void>)(delegate*<CImportResultat*, CDataExchange*, void>)&DoDataExchange,
            (delegate*<CWnd*, AFX_MSGMAP*>)(delegate*<CImportResultat*, AFX_MSGMAP*>)&GetMessageMap);
        Assert.Equal(0, OnInitDialog(dialog));
        return dialog;
    }

    [Fact]
    public void RegistryKeyMovesDetachesAndAttaches()
    {
        var source = new CRegKey { m_hKey = (HKEY__*)0x10, m_samWOW64 = 0x100, m_pTM = (CAtlTransactionManager*)0x20 };
        var key = new CRegKey();
        // Construct with a source key moves it: all three fields are taken over and the source is
        // zeroed, so only one key holds the handle.
        Construct(&key, &source);
        Assert.True(key.m_hKey == (HKEY__*)0x10 && key.m_samWOW64 == 0x100 && key.m_pTM == (CAtlTransactionManager*)0x20);
        Assert.True(source.m_hKey == null && source.m_samWOW64 == 0 && source.m_pTM == null);
        // Detach returns the handle and clears both m_hKey and m_pTM.
        Assert.True(Detach(&key) == (HKEY__*)0x10 && key.m_hKey == null && key.m_pTM == null);
        Attach(&key, (HKEY__*)0x30);
        Assert.True(key.m_hKey == (HKEY__*)0x30);
    }

    [Fact]
    public void WindowModuleInitializesOnlyWithItsSize()
    {
        // A null module and a cbSize of 40 give the same error code and leave m_pCreateWndList
        // untouched. Only 44 is accepted; it clears the list and initializes m_csWindowCreate so
        // that it can be entered and left.
        Assert.Equal(-2147024809, AtlWinModuleInit(null));
        var module = new _ATL_WIN_MODULE70 { cbSize = 40, m_pCreateWndList = (void*)1 };
        Assert.Equal(-2147024809, AtlWinModuleInit(&module));
        Assert.True(module.m_pCreateWndList != null);
        module.cbSize = 44;
        Assert.Equal(0, AtlWinModuleInit(&module));
        Assert.True(module.m_pCreateWndList == null);
        EnterCriticalSection(&module.m_csWindowCreate);
        LeaveCriticalSection(&module.m_csWindowCreate);
    }

    [Fact]
    public void StringManagersAreTheOnesMadeOnce()
    {
        var initializer = new ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer();
        Assert.True(Construct(&initializer) == &initializer && cdj(&initializer) == &initializer);
        var manager = GetInstance();
        // cdk runs between two GetInstance calls, and the manager stays the same object. Clone
        // also returns the manager itself rather than a copy.
        cdk();
        Assert.True(GetInstance() == manager && Clone((CAtlStringMgr*)manager) == manager);
        Assert.True(GetDefaultManager() == AfxGetStringManager() && GetDefaultManager() != null);
    }

    [Fact]
    public void GdiplusValuesCopyAndStringFormatClones()
    {
        SizeF sizeF = new() { Width = 1.5f, Height = 2.5f }, sizeFCopy;
        Size size = new() { Width = 3, Height = 4 }, sizeCopy;
        PointF pointF = new() { X = 5.5f, Y = 6.5f }, pointFCopy;
        Point point = new() { X = 7, Y = 8 }, pointCopy;
        // Each Construct overload copies the value and returns the destination, so dereferencing
        // the result compares the copy.
        Assert.Equal(sizeF, *Construct(&sizeFCopy, &sizeF));
        Assert.Equal(size, *Construct(&sizeCopy, &size));
        Assert.Equal(pointF, *Construct(&pointFCopy, &pointF));
        Assert.Equal(point, *Construct(&pointCopy, &point));
        // GDI+ must be running before GdipCreateStringFormat. Copying then clones the native
        // format into a new handle, with lastError Ok.
        StartGdiplus();
        var source = new StringFormat();
        Assert.Equal(Status.Ok, GdipCreateStringFormat(0, 0, &source.nativeFormat));
        var copy = new StringFormat();
        Construct(&copy, &source);
        Assert.Equal(Status.Ok, copy.lastError);
        Assert.True(copy.nativeFormat != null && copy.nativeFormat != source.nativeFormat);
    }

    [Fact]
    public void GdiplusErrorsAreKept()
    {
        var empty = new StringFormat();
        var copy = new StringFormat();
        // Copying a format that has no native handle records a failing status and leaves the copy
        // without a handle.
        Construct(&copy, &empty);
        Assert.NotEqual(Status.Ok, copy.lastError);
        Assert.True(copy.nativeFormat == null);
        var path = new GraphicsPath();
        SetNativePath(&path, (GpPath*)0x40);
        Assert.True(path.nativePath == (GpPath*)0x40);
        // SetStatus returns whatever it is given but records only failures: after (Status)2 and
        // then Ok, lastResult still holds 2.
        Assert.Equal((Status)2, SetStatus(&path, (Status)2));
        Assert.Equal(Status.Ok, SetStatus(&path, Status.Ok));
        Assert.Equal((Status)2, path.lastResult);
    }

    [Fact]
    public void CImageShutsGdiplusDownOnceAndDeletesCachedDCs()
    {
        var initializer = new ATL.ATLImplementationDetails.CImageStaticInitializer();
        Assert.True(Construct(&initializer) == &initializer);
        cec();
        var gdiplus = GetInitGDIPlusInstance();
        Assert.Equal(0u, gdiplus->m_dwLastError);
        gdiplus->m_dwToken = StartGdiplus();
        Assert.NotEqual(0u, gdiplus->m_dwToken);
        // ReleaseGDIPlus shuts down the session started above and sets the token back to 0.
        ReleaseGDIPlus(gdiplus);
        Assert.Equal(0u, gdiplus->m_dwToken);
        Destruct(gdiplus);
        var cache = GetCDCCacheInstance();
        Assert.True(cache->m_apDC[0] == null && cache->m_apDC[3] == null);
        cache->m_apDC[2] = (HDC__*)NativeMemory.Alloc(16);
        // Destruct leaves the slot's pointer value in place. The fact nulls slot 2 itself because
        // the cache is a lazily made static that later callers share.
        Destruct(cache);
        Assert.True(cache->m_apDC[2] != null);
        cache->m_apDC[2] = null;
    }

    [Fact]
    public void VariantCopiesAndComErrorsThrow()
    {
        var source = new _variant_t { vt = 3, value = 42 };
        var copy = new _variant_t();
        // With vt 3 the 64-bit value is copied as it is. Once vt is 8, the same copy throws a
        // COMException carrying 0x80020008.
        Construct(&copy, &source);
        Assert.Equal(3, copy.vt);
        Assert.Equal(42ul, copy.value);
        source.vt = 8;
        _variant_t* to = &copy, from = &source;
        Assert.Equal(unchecked((int)0x80020008), Assert.Throws<COMException>(() => Construct(to, from)).ErrorCode);
        // CheckError passes 0 silently and throws a negative value as a COMException with that
        // code.
        CheckError(0);
        Assert.Equal(-5, Assert.Throws<COMException>(() => CheckError(-5)).ErrorCode);
    }

    [Fact]
    public void ExceptionPointersShareOneCountAndIteratorsCopyTheProxy()
    {
        // _Data2 is the shared use count. Copying raises it from 1 to 2 and each Destruct lowers
        // it, so first is destructed last, with the count at 1.
        var count = (int*)NativeMemory.Alloc(4);
        *count = 1;
        var first = new std.exception_ptr { _Data1 = NativeMemory.Alloc(8), _Data2 = count };
        var second = new std.exception_ptr();
        Assert.True(Construct(&second, &first) == &second && second._Data1 == first._Data1);
        Assert.Equal(2, *count);
        Destruct(&second);
        Assert.Equal(1, *count);
        Destruct(&first);
        var chained = new std._Iterator_base12();
        var right = new std._Iterator_base12 { _Myproxy = (void*)0x50, _Mynextiter = &chained };
        var made = new std._Iterator_base12 { _Mynextiter = &right };
        // Copy construction takes the source's proxy but starts with an empty chain. Assignment
        // takes the proxy and keeps the target's existing _Mynextiter.
        Construct(&made, &right);
        Assert.True(made._Myproxy == (void*)0x50 && made._Mynextiter == null);
        var assigned = new std._Iterator_base12 { _Mynextiter = &chained };
        Assign(&assigned, &right);
        Assert.True(assigned._Myproxy == (void*)0x50 && assigned._Mynextiter == &chained);
        var jv = new std.jv();
        var logger = new IBlockLogger();
        Assert.True(Assign(&jv, null) == &jv && Assign(&logger, null) == &logger && dzo(&logger, null) == &logger);
    }

    [Fact]
    public void TableRoutinesGiveTheirDefaults()
    {
        var table = new CTabellRutiner();
        var t = &table;
        // These table routines return fixed values whatever their arguments: 1, except cfy's 50,
        // for the first group, 0 for the second, true from cfx and TA_NO_ERROR for the status
        // group.
        Assert.Equal(new[] { 1, 1, 50, 1, 1, 1 }, new int[] { cft(t), cfw(t, 0), cfy(t), cfz(t, 0), cga(t), cgc(t) });
        Assert.Equal(new int[10], new int[] { cgb(t), cgd(t), cge(t), cgg(t), cgh(t), cgi(t, 0), cgl(t, 0, 0), cgn(t, 0), cgz(t), chj(t) });
        Assert.True(cfx(t));
        Assert.All(new[] { cfn(t, 0), cfo(t), cfr(t, 0, 0, 0, null), cfu(t, 0), cgo(t, 0), cgq(t, 0), cgx(t) },
            status => Assert.Equal(TA_STATUS.TA_NO_ERROR, status));
        Assert.True(Assign(t, null) == t);
    }

    [Fact]
    public void WordArrayIndexesAndReleases()
    {
        var array = new CWordArray();
        Construct(&array);
        // Six bytes hold the three ushort elements, matching m_nSize and m_nMaxSize of 3.
        array.m_pData = (ushort*)NativeMemory.Alloc(6);
        array.m_nSize = array.m_nMaxSize = 3;
        array.m_pData[2] = 77;
        Assert.Equal(3, GetSize(&array));
        Assert.Equal(77, *ElementAt(&array, 2));
        // A local's address cannot be taken inside a lambda, so the pointer is taken first. Index
        // 3, one past the end, and index -1 both throw.
        var words = &array;
        Assert.Equal(unchecked((int)0xC000008C), Assert.Throws<ExternalException>(() => ElementAt(words, 3)).ErrorCode);
        Assert.Throws<ExternalException>(() => ElementAt(words, -1));
        // Destruct frees the data and zeroes size and capacity, so the RemoveAll that follows runs
        // on an empty array.
        Destruct(&array);
        Assert.True(array.m_pData == null && array.m_nSize == 0 && array.m_nMaxSize == 0);
        RemoveAll(&array);
    }

    [Fact]
    public void CheckedAddsRefuseOverflowAndAlignRoundsUp()
    {
        uint sum = 0;
        int signedSum = 0;
        Assert.Equal(0, AtlAdd(&sum, 1, 2));
        Assert.Equal(3u, sum);
        // Overflow is refused with 0x80070216 and the target is left as it was. 0xFFFFFFF0 + 0x20
        // wraps, so sum stays 3. ciy then accepts 0xFFFFFFF0 + 0xF = 0xFFFFFFFF exactly but
        // refuses one more.
        Assert.Equal(unchecked((int)0x80070216), AtlAdd(&sum, 0xFFFFFFF0, 0x20));
        Assert.Equal(0, ciy(&sum, 0xFFFFFFF0, 0xF));
        Assert.Equal(unchecked((int)0x80070216), ciy(&sum, 0xFFFFFFF0, 0x10));
        Assert.Equal(0xFFFFFFFFu, sum);
        Assert.Equal(0, AtlAdd(&signedSum, 5, -7));
        Assert.Equal(-2, signedSum);
        // The signed overload gives 5 + -7 = -2, then refuses int.MaxValue + 1 without touching
        // that -2.
        Assert.Equal(unchecked((int)0x80070216), AtlAdd(&signedSum, int.MaxValue, 1));
        Assert.Equal(-2, signedSum);
        // AtlAlignUp rounds up to the next multiple of 8: 13 becomes 16, and 16 is already aligned
        // and stays 16.
        Assert.Equal(16, AtlAlignUp(13, 8));
        Assert.Equal(16, AtlAlignUp(16, 8));
    }

    [Fact]
    public void TraceCategoriesAreThemselves()
    {
        lt first = new();
        mn middle = new();
        nl last = new();
        Assert.True(Construct(&first, null) == &first && Construct(&middle, null) == &middle && Construct(&last, null) == &last);
    }

    [Fact]
    public void DwordListAppendsWalksAndClears()
    {
        CDWordList source = new(), list = new();
        for (var value = 1u; value <= 12; ++value) AddTail(&source, &value);
        // AddTail with a list appends all 12 values of source in order. GetNext returns the
        // current value and moves the position on, which is null after the last value.
        AddTail(&list, &source);
        Assert.Equal(12, list.m_nCount);
        var position = GetHeadPosition(&list);
        for (var value = 1u; value <= 12; ++value) Assert.Equal(value, *GetNext(&list, &position));
        Assert.True(position == null);
        RemoveAll(&list);
        Assert.True(list.m_nCount == 0 && list.m_pNodeHead == null && list.m_pBlocks == null && GetHeadPosition(&list) == null);
        var target = &list;
        // A null source list is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => AddTail(target, (CDWordList*)null));
    }

    [Fact]
    public void DwordArraySerializesThroughTheArchive()
    {
        var buffer = stackalloc byte[32];
        var array = new CDWordArray();
        // SetSize makes three elements, and the unset middle one reads back as 0.
        SetSize(&array, 3, -1);
        array.m_pData[0] = 7;
        array.m_pData[2] = 0xDEADBEEF;
        var store = new CArchive { m_lpBufCur = buffer, m_lpBufMax = buffer + 32 };
        // Storing writes 16 bytes: 12 for the three elements and 4 ahead of them, from which the
        // load recovers the count. The load archive is bounded to exactly those 16 bytes.
        Serialize(&array, &store);
        Assert.True(store.m_lpBufCur == buffer + 16);
        var loaded = new CDWordArray();
        var load = new CArchive { m_nMode = 1, m_lpBufCur = buffer, m_lpBufMax = buffer + 16 };
        Serialize(&loaded, &load);
        Assert.Equal(new uint[] { 7, 0, 0xDEADBEEF }, new Span<uint>(loaded.m_pData, loaded.m_nSize).ToArray());
    }

    [Fact]
    public void ElementSerializationRefusesNullElementsAndShortReads()
    {
        var buffer = stackalloc byte[8];
        var archive = (CArchive*)NativeMemory.AllocZeroed((nuint)sizeof(CArchive));
        *archive = new CArchive { m_nMode = 1, m_lpBufCur = buffer, m_lpBufMax = buffer + 8 };
        // A null element pointer is refused only when elements are requested. Three 4-byte
        // elements need 12 bytes, so the 8-byte buffer ends the read with cause 3.
        Assert.Throws<ArgumentException>(() => SerializeElements(archive, null, 1));
        SerializeElements(archive, null, 0);
        var elements = stackalloc uint[3];
        Assert.Equal(3, Assert.Throws<CArchiveException>(() => SerializeElements(archive, elements, 3)).m_cause);
    }

    [Fact]
    public void UploadReportsProgressMessageAndCancel()
    {
        var param = new UPLOAD_THREAD_PARAM();
        Construct(&param);
        Destruct(&param);
        Assert.True(param.thisFTPparams.errorMsg.m_pszData == null);
        var upload = new CUploadDialogsekvens();
        SetProgress(&upload, 40, 1, 3);
        Assert.Equal(40u, progressPercent);
        var activity = Text("Sending file 2 of 3");
        SetActivity(&upload, &activity);
        Assert.Equal("Sending file 2 of 3", progressLines[1]);
        Assert.Equal("Sending file 2 of 3", ReadText(&upload.meddelande));
        Assert.False(IsCancelPressed(&upload));
        // IsCancelPressed reads the shared progressButtonPressed flag, which is reset so that
        // later facts start uncancelled.
        progressButtonPressed = true;
        Assert.True(IsCancelPressed(&upload));
        progressButtonPressed = false;
    }

    [Fact]
    public void SystemDataYearsFollowTheVersion()
    {
        var data = new SYSTEMDATA { ProgVersion = 2, YearChar = 24, PeriodChar = 7, LastYear = 2023 };
        // At ProgVersion 2, ckd gives YearChar and cke gives LastYear. At 5, ckd gives LastYear
        // and cke gives 0 until ProgVersionSingelperiod is set, after which 3 yields 8.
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
        // The app is a stack address, so it is removed from the shared module state before the
        // fact ends.
        AfxGetModuleState()->m_pCurrentWinApp = &app;
        Assert.True(AfxGetApp() == &app);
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
        // SetCurrentDirectory returns 1 on success and 0 on failure, with last error 3 for a
        // missing folder. GetCurrentDirectory returns the length without the terminator.
        Assert.Equal(1, SetCurrentDirectory((sbyte*)path));
        var buffer = stackalloc sbyte[1024];
        Assert.Equal((uint)folder.Length, GetCurrentDirectory(1024, buffer));
        Assert.Equal(folder, new string(buffer));
        var missing = Marshal.StringToHGlobalAnsi(Path.Combine(folder, "missing"));
        Assert.Equal(0, SetCurrentDirectory((sbyte*)missing));
        Assert.Equal(3u, GetLastError());
        // The current directory is process-wide, so it is put back.
        Directory.SetCurrentDirectory(before);
    }

    [Fact]
    public void ImportResultDialogShowsMessageAndComments()
    {
        var dialog = OpenImportResult("Import finished", false);
        var map = GetMessageMap(dialog);
        // The map holds one entry, message 5 routed to OnSize, and ends with an entry whose
        // message is 0.
        Assert.True(map == GetThisMessageMap() && map->lpEntries[0].nMessage == 5 && map->lpEntries[1].nMessage == 0);
        Assert.True(map->lpEntries[0].pfn == (void*)(delegate*<CImportResultat*, uint, int, int, void>)&OnSize);
        // After the resize, the list is inset 10 from the left and top of a client area 400 wide.
        // Its right edge is therefore 390, and its single column is 390 - 10 = 380 wide.
        SendMessage(dialog->m_hWnd, 5, 0, 300 | 200 << 16);
        Assert.Equal("Import finished", WindowOf(dialog->m_hWnd).text);
        Assert.True(dialog->m_rectList.left == 10 && dialog->m_rectList.top == 10 && dialog->m_rectList.right == 390);
        Assert.Equal(400, dialog->m_rectClient.right);
        var list = WindowOf(dialog->m_Kommenteringslista.m_hWnd);
        Assert.Equal(380, Assert.Single(list.columnWidths));
        var first = Marshal.StringToHGlobalAnsi("first");
        var second = Marshal.StringToHGlobalAnsi("second");
        InsertItem(dialog, 1, (sbyte*)first, 1);
        InsertItem(dialog, 2, (sbyte*)second, 2);
        // The message comes first, with image 0, followed by each inserted comment with its own
        // image.
        Assert.Equal(new[] { ("Import finished", 0), ("first", 1), ("second", 2) }, list.items);
        // With m_Konfidentiell false, the m_MappenTyp control is disabled; the next fact shows it
        // enabled when the flag is true.
        Assert.False(WindowOf(dialog->m_MappenTyp.m_hWnd).enabled);
        Destruct(dialog);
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
        // SetProgress reports only a changed value. After progressPercent is cleared by hand, a
        // second 10 leaves it at 0, while 60 is reported.
        SetProgress(import, 10);
        Assert.Equal(10u, progressPercent);
        progressPercent = 0;
        SetProgress(import, 10);
        Assert.Equal(0u, progressPercent);
        SetProgress(import, 60);
        var text = Text("Reading");
        FM_modifiera_meddelande(1, text.m_pszData);
        // Finish(false) hides the progress window and clears its lines but keeps 60; Finish(true)
        // sets 100.
        Finish(import, false);
        Assert.Equal(60u, progressPercent);
        Assert.False(progressVisible);
        Assert.Empty(progressLines);
        Finish(import, true);
        Assert.Equal(100u, progressPercent);
        SetMeddelande(&import->cImportResultat, &text);
        Destruct(import);
        Assert.True(import->cImportResultat.m_meddelande.m_pszData == null);
    }

    [Fact]
    public void ImportParametersAndRestoredTabInfoFreeTheirText()
    {
        var parameters = new IMPPAR { ArkivSokvag = Text("x") };
        // Construct resets the archive path to no text, and Destruct frees the text and nulls the
        // pointer.
        Assert.True(Construct(&parameters) == &parameters && parameters.ArkivSokvag.m_pszData == null);
        parameters.ArkivSokvag = Text("/archive");
        Destruct(&parameters);
        Assert.True(parameters.ArkivSokvag.m_pszData == null);
        var tab = new CMFCRestoredTabInfo { m_strText = Text("Tab") };
        Destruct(&tab);
        Assert.True(tab.m_strText.m_pszData == null);
    }

    [Fact]
    public void CStringListEmptiesNodeByNode()
    {
        // One block holds the CPlex header followed by two nodes, and Data returns where the nodes
        // start.
        var block = (CPlex*)NativeMemory.AllocZeroed((nuint)(sizeof(CPlex) + 2 * sizeof(CStringList.CNode)));
        var nodes = (CStringList.CNode*)Data(block);
        nodes[0] = new CStringList.CNode { pNext = &nodes[1], data = Text("a") };
        nodes[1] = new CStringList.CNode { pPrev = &nodes[0], data = Text("b") };
        var list = new CStringList { m_pNodeHead = &nodes[0], m_pNodeTail = &nodes[1], m_nCount = 2, m_pBlocks = block };
        Assert.Equal(0, IsEmpty(&list));
        // FreeNode clears the node's text, lowers the count and puts the node on the free list.
        // Freeing the last node empties the whole list, including the free list and the blocks.
        FreeNode(&list, &nodes[1]);
        Assert.True(list.m_nCount == 1 && list.m_pNodeFree == &nodes[1] && nodes[1].data.m_pszData == null);
        FreeNode(&list, &nodes[0]);
        Assert.True(list.m_pNodeHead == null && list.m_pNodeFree == null && list.m_pBlocks == null);
        Assert.Equal(1, IsEmpty(&list));
        RemoveAll(&list);
        var text = Text("c");
        // With flag 0, DeletingDestruct clears the string and returns the same pointer, leaving
        // the stack object in place.
        Assert.True(DeletingDestruct(&text, 0) == &text && text.m_pszData == null);
    }

    [Fact]
    public void PlexDataStartsPastTheHeader()
    {
        var block = new CPlex();
        // The data area starts 8 bytes past the start of the block.
        Assert.True(Data(&block) == (byte*)&block + 8);
    }
}

/*
 * Helper routines that act on structures passed by explicit self pointers. They cover move and
 * copy constructors for registry keys, GDI+ geometry and string formats, COM variants and
 * standard-library iterator bases, plus the lifetime of a GDI+ startup token and a four-slot
 * device-context cache. They also provide overflow-checked addition and power-of-two alignment,
 * and the MFC word arrays, DWORD lists and string lists that archives serialize. A Construct
 * overload has to run before the matching Destruct, because the other members read fields the
 * constructor set. Failures come back either as HRESULT-style integers, built by OR-ing a Win32
 * code's low 16 bits with 0x80070000, or are raised through _com_issue_error, _AtlRaiseException
 * or the AfxThrow helpers.
 */
using ATL;
using Gdiplus;

internal unsafe partial class Module1
{
    /// <summary>
    /// Move-constructs a registry key: handle, WOW64 access mask and transaction manager pass from
    /// key to self, and key is left with a null handle and zeroed fields, so only self will ever
    /// close the handle.
    /// </summary>
    internal static CRegKey* Construct(CRegKey* self, CRegKey* key)
    {
        self->m_hKey = null;
        HKEY__* h;
        CAtlTransactionManager* transactionManager;
        // All three fields of key are read into locals before key is cleared, so the values
        // survive the reset even if self and key are the same object.
        uint samWOW64 = key->m_samWOW64;
        transactionManager = key->m_pTM;
        h = key->m_hKey;
        key->m_hKey = null;
        key->m_samWOW64 = 0;
        key->m_pTM = null;
        self->m_hKey = h;
        self->m_samWOW64 = samWOW64;
        self->m_pTM = transactionManager;
        return self;
    }

    /// <summary>
    /// Returns the handle and leaves self empty, so the caller becomes responsible for the handle;
    /// WOW64 mask and transaction manager are cleared along with it.
    /// </summary>
    internal static HKEY__* Detach(CRegKey* self)
    {
        var hKey = self->m_hKey;
        self->m_hKey = null;
        self->m_samWOW64 = 0;
        self->m_pTM = null;
        return hKey;
    }

    /// <summary>
    /// Stores the given handle with no WOW64 mask and no transaction manager, so operations that
    /// read these fields see neither the mask nor the manager.
    /// </summary>
    internal static void Attach(CRegKey* self, HKEY__* hKey)
    {
        self->m_hKey = hKey;
        self->m_samWOW64 = 0;
        self->m_pTM = null;
    }

    /// <summary>
    /// Validates the module structure before it is used: a null pointer and a cbSize other than 44
    /// both return the same negative code, and only a valid structure gets its create-window list
    /// cleared and its critical section initialised, whose result is returned.
    /// </summary>
    internal static int AtlWinModuleInit(_ATL_WIN_MODULE70* pWinModule)
    {
        int result;
        int hr;
        if (pWinModule == null)
        {
            result = -2147024809;
        }
        else
        {
            if (pWinModule->cbSize != 44)
            {
                hr = -2147024809;
            }
            else
            {
                pWinModule->m_pCreateWndList = null;
                hr = Init(&pWinModule->m_csWindowCreate);
            }
            result = hr;
        }
        return result;
    }

    /// <summary>
    /// Hands back the same manager pointer cast to the interface; no new manager object is created.
    /// </summary>
    internal static IAtlStringMgr* Clone(CAtlStringMgr* self) => (IAtlStringMgr*)self;

    /// <summary>
    /// Calling GetInstance from a static initializer's constructor forces the shared string manager
    /// to exist before code that depends on it runs; cdk makes the same call.
    /// </summary>
    internal static ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* Construct(ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* self)
    {
        GetInstance();
        return self;
    }

    internal static void* cdj(ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* self) => self;

    internal static void cdk() => GetInstance();

    /// <summary>
    /// Returns the address just past the first 8 bytes of the block, which is where the block's
    /// payload starts.
    /// </summary>
    internal static void* Data(CPlex* self) => (void*)((byte*)self + 8);

    internal static SizeF* Construct(SizeF* self, SizeF* size)
    {
        self->Width = size->Width;
        self->Height = size->Height;
        return self;
    }

    internal static Size* Construct(Size* self, Size* size)
    {
        self->Width = size->Width;
        self->Height = size->Height;
        return self;
    }

    internal static PointF* Construct(PointF* self, PointF* point)
    {
        self->X = point->X;
        self->Y = point->Y;
        return self;
    }

    internal static Point* Construct(Point* self, Point* point)
    {
        self->X = point->X;
        self->Y = point->Y;
        return self;
    }

    /// <summary>
    /// nativeFormat is set to null before the clone call so the field holds a defined value
    /// whatever the call does, and the clone status is kept in lastError instead of being thrown.
    /// </summary>
    internal static StringFormat* Construct(StringFormat* self, StringFormat* source)
    {
        self->nativeFormat = null;
        self->lastError = GdipCloneStringFormat(source->nativeFormat, &self->nativeFormat);
        return self;
    }

    internal static void SetNativePath(GraphicsPath* self, GpPath* nativePathArg) => self->nativePath = nativePathArg;

    /// <summary>
    /// Only non-Ok statuses are recorded, so lastResult keeps the latest failure and a later Ok
    /// call does not clear it; the status is returned so callers can write return SetStatus(self,
    /// call(...)).
    /// </summary>
    internal static Status SetStatus(GraphicsPath* self, Status status)
    {
        if (status != Status.Ok)
            self->lastResult = status;
        return status;
    }

    /// <summary>
    /// Touches the GDI+ startup holder and the device-context cache so both singletons exist once
    /// static initialisation is done; cec repeats the same two calls.
    /// </summary>
    internal static ATL.ATLImplementationDetails.CImageStaticInitializer* Construct(ATL.ATLImplementationDetails.CImageStaticInitializer* self)
    {
        GetInitGDIPlusInstance();
        GetCDCCacheInstance();
        return self;
    }

    internal static void cec()
    {
        GetInitGDIPlusInstance();
        GetCDCCacheInstance();
    }

    /// <summary>
    /// Zeroes the token, object count and last error before the critical section is set up, so a
    /// failed setup still leaves a consistent object that reports the failure through
    /// m_dwLastError.
    /// </summary>
    internal static CImage.CInitGDIPlus* Construct(CImage.CInitGDIPlus* self)
    {
        self->m_dwToken = 0;
        self->m_nCImageObjects = 0;
        self->m_dwLastError = 0;
        if (InitializeCriticalSectionEx(&self->m_sect, 0u, 0u) == 0)
        {
            var error = GetLastError();
            int hr;
            // Maps a Win32 error to an HRESULT-style value: zero or negative passes through,
            // positive keeps its low 16 bits OR-ed with 0x80070000, so error 5 becomes 0x80070005.
            if ((int)error <= 0) hr = (int)error; else hr = (int)error & 0xFFFF | unchecked((int)0x80070000);
            self->m_dwLastError = (uint)hr;
        }
        return self;
    }

    /// <summary>
    /// ReleaseGDIPlus enters m_sect, so it has to run before DeleteCriticalSection; the reverse
    /// order would enter a deleted critical section.
    /// </summary>
    internal static void Destruct(CImage.CInitGDIPlus* self)
    {
        ReleaseGDIPlus(self);
        DeleteCriticalSection(&self->m_sect);
    }

    /// <summary>
    /// Inside the lock, GDI+ is shut down only when a token is held, and the token is reset to 0,
    /// so a second call finds no token and does nothing.
    /// </summary>
    internal static void ReleaseGDIPlus(CImage.CInitGDIPlus* self)
    {
        EnterCriticalSection(&self->m_sect);
        if (self->m_dwToken != 0) GdiplusShutdown(self->m_dwToken);
        self->m_dwToken = 0;
        LeaveCriticalSection(&self->m_sect);
    }

    /// <summary>
    /// Clears all four cached DC slots so the destructor can tell which ones hold a device context.
    /// </summary>
    internal static CImage.CDCCache* Construct(CImage.CDCCache* self)
    {
        for (var i = 0; i < 4; ++i) self->m_apDC[i] = null;
        return self;
    }

    /// <summary>
    /// Deletes only the slots that hold a DC; slots left null by the constructor are skipped.
    /// </summary>
    internal static void Destruct(CImage.CDCCache* self)
    {
        for (var i = 0; i < 4; ++i)
        {
            if (self->m_apDC[i] != null) DeleteDC(self->m_apDC[i]);
        }
    }

    /// <summary>
    /// A negative hr raises through _com_issue_error; zero and positive values return normally.
    /// </summary>
    internal static void CheckError(int hr)
    {
        if (hr < 0) _com_issue_error(hr);
    }

    internal static _variant_t* Construct(_variant_t* self, _variant_t* varSrc)
    {
        // VariantCopy releases whatever the destination holds, so the destination is initialised
        // to an empty variant first to keep it from releasing uninitialised memory.
        VariantInit((tagVARIANT*)self);
        var hr = VariantCopy((tagVARIANT*)self, (tagVARIANT*)varSrc);
        if (hr < 0) _com_issue_error(hr);
        return self;
    }

    internal static void Destruct(std.exception_ptr* self)
    {
        __ExceptionPtrDestroy(self);
    }

    internal static std.exception_ptr* Construct(std.exception_ptr* self, std.exception_ptr* _Rhs)
    {
        __ExceptionPtrCopy(self, _Rhs);
        return self;
    }

    /// <summary>
    /// The copy shares the source's proxy but starts with no next iterator, so it is not linked
    /// into the source's iterator chain.
    /// </summary>
    internal static std._Iterator_base12* Construct(std._Iterator_base12* self, std._Iterator_base12* _Right)
    {
        self->_Myproxy = null;
        self->_Mynextiter = null;
        self->_Myproxy = _Right->_Myproxy;
        return self;
    }

    /// <summary>
    /// Only the proxy is copied; this iterator's own _Mynextiter link is left as it was.
    /// </summary>
    internal static std._Iterator_base12* Assign(std._Iterator_base12* self, std._Iterator_base12* _Right)
    {
        self->_Myproxy = _Right->_Myproxy;
        return self;
    }

    internal static std.jv* Assign(std.jv* self, std.jv* other) => self;

    internal static IBlockLogger* Assign(IBlockLogger* self, IBlockLogger* other)
    {
        return self;
    }

    internal static IBlockLogger* dzo(IBlockLogger* self, IBlockLogger* other)
    {
        return self;
    }

    internal static void cfk(CTabellRutiner* self, ushort index) { }

    internal static void cfl(CTabellRutiner* self, int version) { }

    internal static void cfm(CTabellRutiner* self, ushort pos) { }

    internal static TA_STATUS cfn(CTabellRutiner* self, ushort riktning)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static TA_STATUS cfo(CTabellRutiner* self)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static TA_STATUS cfp(CTabellRutiner* self)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static TA_STATUS cfq(CTabellRutiner* self)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static TA_STATUS cfr(CTabellRutiner* self, ushort index, ushort villk, ushort n, void* pek)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static TA_STATUS cfs(CTabellRutiner* self, int relpos)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static ushort cft(CTabellRutiner* self)
    {
        ushort value;
        value = 1;
        return value;
    }

    internal static TA_STATUS cfu(CTabellRutiner* self, ushort postref)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static TA_STATUS cfv(CTabellRutiner* self, ushort postref)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static byte cfw(CTabellRutiner* self, ushort postref)
    {
        byte value;
        value = 1;
        return value;
    }

    internal static bool cfx(CTabellRutiner* self)
    {
        bool value;
        value = true;
        return value;
    }

    internal static int cfy(CTabellRutiner* self)
    {
        int value;
        value = 50;
        return value;
    }

    internal static byte cfz(CTabellRutiner* self, ushort pos)
    {
        byte value;
        value = 1;
        return value;
    }

    internal static ushort cga(CTabellRutiner* self)
    {
        ushort value;
        value = 1;
        return value;
    }

    internal static int cgb(CTabellRutiner* self)
    {
        int value;
        value = 0;
        return value;
    }

    internal static ushort cgc(CTabellRutiner* self)
    {
        ushort value;
        value = 1;
        return value;
    }

    internal static ushort cgd(CTabellRutiner* self)
    {
        ushort value;
        value = 0;
        return value;
    }

    internal static ushort cge(CTabellRutiner* self)
    {
        ushort value;
        value = 0;
        return value;
    }

    internal static byte cgg(CTabellRutiner* self)
    {
        byte value;
        value = 0;
        return value;
    }

    internal static ushort cgh(CTabellRutiner* self)
    {
        ushort value;
        value = 0;
        return value;
    }

    internal static ushort cgi(CTabellRutiner* self, ushort index)
    {
        ushort value;
        value = 0;
        return value;
    }

    internal static ushort cgj(CTabellRutiner* self, ushort index)
    {
        ushort value;
        value = 0;
        return value;
    }

    internal static ushort cgl(CTabellRutiner* self, ushort index, ushort i)
    {
        ushort value;
        value = 0;
        return value;
    }

    internal static ushort cgm(CTabellRutiner* self, ushort index, ushort i)
    {
        ushort value;
        value = 0;
        return value;
    }

    internal static byte cgn(CTabellRutiner* self, ushort index)
    {
        byte value;
        value = 0;
        return value;
    }

    internal static TA_STATUS cgo(CTabellRutiner* self, ushort lastyp)
    {
        TA_STATUS result;
        result = TA_STATUS.TA_NO_ERROR;
        return result;
    }

    internal static void cgp(CTabellRutiner* self, int origin) { }

    internal static TA_STATUS cgq(CTabellRutiner* self, ushort value)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static TA_STATUS cgr(CTabellRutiner* self)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static TA_STATUS cgs(CTabellRutiner* self)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static void cgt(CTabellRutiner* self) { }

    internal static TA_STATUS cgu(CTabellRutiner* self)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static TA_STATUS cgv(CTabellRutiner* self)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static TA_STATUS cgw(CTabellRutiner* self)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static TA_STATUS cgx(CTabellRutiner* self)
    {
        TA_STATUS status;
        status = TA_STATUS.TA_NO_ERROR;
        return status;
    }

    internal static void cgy(CTabellRutiner* self) { }

    internal static int cgz(CTabellRutiner* self)
    {
        int value;
        value = 0;
        return value;
    }

    internal static void cha(CTabellRutiner* self, uint* posp1, uint* posp2) { }

    internal static void chb(CTabellRutiner* self, uint pos) { }

    internal static void chc(CTabellRutiner* self) { }

    internal static void chd(CTabellRutiner* self) { }

    internal static void che(CTabellRutiner* self, int origin) { }

    internal static void chf(CTabellRutiner* self) { }

    internal static void chg(CTabellRutiner* self, ushort indexnr) { }

    internal static void chh(CTabellRutiner* self) { }

    internal static void chi(CTabellRutiner* self, ushort indexnr, sbyte* buf) { }

    internal static ushort chj(CTabellRutiner* self)
    {
        ushort value;
        value = 0;
        return value;
    }

    internal static CTabellRutiner* Assign(CTabellRutiner* self, CTabellRutiner* other) => self;

    /// <summary>
    /// Each element takes 2 bytes, so index 5 lies at byte offset 10. An index outside 0 to m_nSize
    /// - 1 raises through _AtlRaiseException before any address is formed.
    /// </summary>
    internal static ushort* ElementAt(CWordArray* self, int nIndex)
    {
        if ((nIndex < 0) || (nIndex >= self->m_nSize)) _AtlRaiseException(0xC000008Cu, 1u);
        return self->m_pData + nIndex;
    }

    /// <summary>
    /// The buffer is freed only when present; size and capacity are zeroed in every case, so
    /// calling this on an empty array is harmless.
    /// </summary>
    internal static void RemoveAll(CWordArray* self)
    {
        if (self->m_pData != null)
        {
            free(self->m_pData);
            self->m_pData = null;
        }
        self->m_nSize = 0;
        self->m_nMaxSize = 0;
    }

    internal static int GetSize(CWordArray* self)
    {
        return self->m_nSize;
    }

    internal static CWordArray* Construct(CWordArray* self)
    {
        self->m_pData = null;
        self->m_nSize = 0;
        self->m_nMaxSize = 0;
        return self;
    }

    /// <summary>
    /// Adds two unsigned values only if the sum fits: with tLeft 0xFFFFFFF0 and tRight 0x20, 0xF is
    /// less than 0x20, so the call returns 534 mapped to 0x80070216 and leaves *ptResult unchanged.
    /// </summary>
    internal static int AtlAdd(uint* ptResult, uint tLeft, uint tRight)
    {
        int error = 534;
        int result;
        int hr;
        if ((0xFFFFFFFFu - tLeft) < tRight)
        {
            if (error <= 0) hr = error; else hr = error & 0xFFFF | unchecked((int)0x80070000);
            result = hr;
        }
        else
        {
            *ptResult = tLeft + tRight;
            result = 0;
        }
        return result;
    }

    internal static lt* Construct(lt* self, sbyte* pszCategoryName) => self;

    internal static lv* Construct(lv* self, sbyte* pszCategoryName) => self;

    internal static lx* Construct(lx* self, sbyte* pszCategoryName) => self;

    internal static lz* Construct(lz* self, sbyte* pszCategoryName) => self;

    internal static mb* Construct(mb* self, sbyte* pszCategoryName) => self;

    internal static md* Construct(md* self, sbyte* pszCategoryName) => self;

    internal static mf* Construct(mf* self, sbyte* pszCategoryName) => self;

    internal static mh* Construct(mh* self, sbyte* pszCategoryName) => self;

    internal static mj* Construct(mj* self, sbyte* pszCategoryName) => self;

    internal static ml* Construct(ml* self, sbyte* pszCategoryName) => self;

    internal static mn* Construct(mn* self, sbyte* pszCategoryName) => self;

    internal static mp* Construct(mp* self, sbyte* pszCategoryName) => self;

    internal static mr* Construct(mr* self, sbyte* pszCategoryName) => self;

    internal static mt* Construct(mt* self, sbyte* pszCategoryName) => self;

    internal static mv* Construct(mv* self, sbyte* pszCategoryName) => self;

    internal static mx* Construct(mx* self, sbyte* pszCategoryName) => self;

    internal static mz* Construct(mz* self, sbyte* pszCategoryName) => self;

    internal static nb* Construct(nb* self, sbyte* pszCategoryName) => self;

    internal static nd* Construct(nd* self, sbyte* pszCategoryName) => self;

    internal static nf* Construct(nf* self, sbyte* pszCategoryName) => self;

    internal static nh* Construct(nh* self, sbyte* pszCategoryName) => self;

    internal static nj* Construct(nj* self, sbyte* pszCategoryName) => self;

    internal static nl* Construct(nl* self, sbyte* pszCategoryName) => self;

    /// <summary>
    /// Performs the same overflow check and HRESULT mapping as the unsigned AtlAdd, writing
    /// *ptResult only on success.
    /// </summary>
    internal static int ciy(uint* ptResult, uint tLeft, uint tRight)
    {
        int error = 534;
        int result;
        int hr;
        if ((0xFFFFFFFFu - tLeft) < tRight)
        {
            if (error <= 0) hr = error; else hr = error & 0xFFFF | unchecked((int)0x80070000);
            result = hr;
        }
        else
        {
            *ptResult = tLeft + tRight;
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Checks the sum against int.MaxValue: tLeft 0x7FFFFFF0 with tRight 0x20 gives 15 less than 32
    /// and fails, while tRight 0xF fits exactly and stores 0x7FFFFFFF.
    /// </summary>
    internal static int AtlAdd(int* ptResult, int tLeft, int tRight)
    {
        int error = 534;
        int result;
        int hr;
        if ((0x7FFFFFFF - tLeft) < tRight)
        {
            if (error <= 0) hr = error; else hr = error & 0xFFFF | unchecked((int)0x80070000);
            result = hr;
        }
        else
        {
            *ptResult = tLeft + tRight;
            result = 0;
        }
        return result;
    }

    internal static void Destruct(CWordArray* self) => RemoveAll(self);

    /// <summary>
    /// Rounds n up to a multiple of nAlign, which has to be a power of two for the mask to work: n
    /// 10 with nAlign 8 gives (10 + 7) &amp; ~7 = 16, and n 16 stays 16.
    /// </summary>
    internal static int AtlAlignUp(int n, uint nAlign) => (n + ((int)nAlign - 1)) & ~((int)nAlign - 1);

    /// <summary>
    /// Appends every value of pNewList in order through the single-value AddTail overload; a null
    /// list is rejected through AfxThrowInvalidArgException before any node is read.
    /// </summary>
    internal static void AddTail(CDWordList* self, CDWordList* pNewList)
    {
        if (pNewList == null) AfxThrowInvalidArgException();
        CDWordList.CNode* node = pNewList->m_pNodeHead;
        while (node != null)
        {
            CDWordList.CNode* current = node;
            // The next pointer is read before the current value is appended, so the walk does not
            // depend on the node after the append.
            node = node->pNext;
            AddTail(self, &current->data);
        }
    }

    /// <summary>
    /// The values are plain integers that need no per-node cleanup, so freeing the block chain
    /// releases every node at once after the head, tail, free list and count are reset.
    /// </summary>
    internal static void RemoveAll(CDWordList* self)
    {
        self->m_nCount = 0;
        self->m_pNodeFree = null;
        self->m_pNodeTail = null;
        self->m_pNodeHead = null;
        FreeDataChain(self->m_pBlocks);
        self->m_pBlocks = null;
    }

    internal static void Destruct(CMFCRestoredTabInfo* self) => Destruct((CString*)self);

    /// <summary>
    /// The position is the head node pointer itself, so an empty list yields null, which ends a
    /// GetNext loop at once.
    /// </summary>
    internal static __POSITION* GetHeadPosition(CDWordList* self)
    {
        return (__POSITION*)self->m_pNodeHead;
    }

    /// <summary>
    /// Returns the current node's value and moves the position to the next node, which is null
    /// after the last element; the position passed in must not already be null.
    /// </summary>
    internal static uint* GetNext(CDWordList* self, __POSITION** rPosition)
    {
        var pOldNode = (CDWordList.CNode*)*rPosition;
        *rPosition = (__POSITION*)pOldNode->pNext;
        return &pOldNode->data;
    }

    /// <summary>
    /// Moves nCount 32-bit values in chunks of at most 536870911 elements, so each byte count (at
    /// most 0x7FFFFFFC) fits in a uint; nCount 0 with a null pointer is allowed and moves nothing.
    /// </summary>
    internal static void SerializeElements(CArchive* ar, uint* pElements, int nCount)
    {
        if ((nCount != 0) && (pElements == null)) AfxThrowInvalidArgException();
        // Mode bit 1 clear means the archive is storing, so elements are written; when the bit is
        // set they are read back.
        if ((ar->m_nMode & 1) == 0)
        {
            uint remaining = (uint)nCount;
            uint* current = pElements;
            while (remaining > 0u)
            {
                uint chunk = (remaining < 536870911u) ? remaining : 536870911u;
                Write(ar, current, chunk * 4u);
                remaining -= chunk;
                current += chunk;
            }
        }
        else
        {
            uint remaining = (uint)nCount;
            uint* current = pElements;
            while (remaining > 0u)
            {
                uint nMaxUnitsPerPass = (remaining < 536870911u) ? remaining : 536870911u;
                uint byteCount = nMaxUnitsPerPass * 4u;
                uint bytesRead = Read(ar, current, byteCount);
                // A short read throws an archive exception with code 3 instead of leaving part of
                // the elements unfilled.
                if (bytesRead != byteCount)
                    AfxThrowArchiveException(3, null);
                remaining -= nMaxUnitsPerPass;
                current += nMaxUnitsPerPass;
            }
        }
    }

    /// <summary>
    /// Only the error-message string inside the FTP parameters is constructed here; the matching
    /// Destruct tears down that same member.
    /// </summary>
    internal static UPLOAD_THREAD_PARAM* Construct(UPLOAD_THREAD_PARAM* self)
    {
        Construct(&self->thisFTPparams.errorMsg);
        return self;
    }

    internal static void Destruct(UPLOAD_THREAD_PARAM* self) => Destruct(&self->thisFTPparams.errorMsg);

    internal static void SetProgress(CUploadDialogsekvens* self, int step, int steps_in_this_job, int job_length) => FM_sett_forlopp((uint)step);

    /// <summary>
    /// Returns true only when FM_knapp_tryckt reports exactly 1.
    /// </summary>
    internal static bool IsCancelPressed(CUploadDialogsekvens* self)
    {
        return FM_knapp_tryckt() == 1u;
    }

    /// <summary>
    /// The text is copied into meddelande first, and the displayed string is taken from that
    /// member.
    /// </summary>
    internal static void SetActivity(CUploadDialogsekvens* self, CString* activity)
    {
        Assign(&self->meddelande, activity);
        FM_modifiera_meddelande(1u, GetString((CSimpleString*)&self->meddelande));
    }

    /// <summary>
    /// Program versions 2 and 3 take YearChar; every other version takes LastYear, narrowed to
    /// short.
    /// </summary>
    internal static short ckd(SYSTEMDATA* self)
    {
        short year;
        if ((self->ProgVersion == 2) || (self->ProgVersion == 3))
            year = (short)self->YearChar;
        else
            year = (short)self->LastYear;
        return year;
    }

    /// <summary>
    /// Versions 2 and 3 return LastYear; otherwise single-period versions 2 and 3 return
    /// DA_nesta_period of PeriodChar; anything else returns 0, so ProgVersion 1 with
    /// ProgVersionSingelperiod 3 goes through DA_nesta_period.
    /// </summary>
    internal static short cke(SYSTEMDATA* self)
    {
        short year;
        if ((self->ProgVersion == 2) || (self->ProgVersion == 3))
            year = (short)self->LastYear;
        else if ((self->ProgVersionSingelperiod == 2) || (self->ProgVersionSingelperiod == 3))
            year = (short)DA_nesta_period((ushort)self->PeriodChar);
        else
            year = 0;
        return year;
    }

    internal static CWinApp* AfxGetApp()
    {
        return AfxGetModuleState()->m_pCurrentWinApp;
    }

    internal static IAtlStringMgr* GetDefaultManager()
    {
        return AfxGetStringManager();
    }

    internal static void SetMeddelande(CImportResultat* self, CString* text) => Assign(&self->m_meddelande, text);

    /// <summary>
    /// FM_sett_forlopp is called only when the value changes: with forloppsind at 40, another 40
    /// does nothing and 41 updates the indicator and the stored value.
    /// </summary>
    internal static void SetProgress(CDraravoImportfel* self, int progress)
    {
        if (self->forloppsind != progress)
        {
            FM_sett_forlopp((uint)progress);
            self->forloppsind = progress;
        }
    }

    /// <summary>
    /// With full set, the indicator is pushed to 100 before the message is cleared, so the last
    /// progress shown is complete.
    /// </summary>
    internal static void Finish(CDraravoImportfel* self, bool full)
    {
        if (full)
            FM_sett_forlopp(100u);
        FM_sleck_meddelande();
    }

    internal static IMPPAR* Construct(IMPPAR* self)
    {
        Construct(&self->ArkivSokvag);
        return self;
    }

    internal static void Destruct(IMPPAR* self) => Destruct(&self->ArkivSokvag);

    internal static void Destruct(CDraravoImportfel* self) => Destruct(&self->cImportResultat);

    /// <summary>
    /// Changes the resource handle in the current module state, so later AfxGetResourceHandle calls
    /// on that state return the new handle.
    /// </summary>
    internal static void AfxSetResourceHandle(HINSTANCE__* hInstResource)
    {
        AfxGetModuleState()->m_hCurrentResourceHandle = hInstResource;
    }

    internal static HINSTANCE__* AfxGetResourceHandle()
    {
        return AfxGetModuleState()->m_hCurrentResourceHandle;
    }

    /// <summary>
    /// Uses the ANSI Win32 call, so the path is read as a narrow-character string.
    /// </summary>
    internal static int SetCurrentDirectory(sbyte* lpPathName)
    {
        return SetCurrentDirectoryA(lpPathName);
    }

    internal static uint GetCurrentDirectory(uint nBufferLength, sbyte* lpBuffer)
    {
        return GetCurrentDirectoryA(nBufferLength, lpBuffer);
    }

    /// <summary>
    /// Links four dialog control IDs to their member wrappers so the members can be used as live
    /// controls after the dialog is created.
    /// </summary>
    internal static void DoDataExchange(CImportResultat* self, CDataExchange* pDX)
    {
        DDX_Control(pDX, 1007, (CWnd*)&self->m_Kommenteringslista);
        DDX_Control(pDX, 1, (CWnd*)&self->m_Uppratta);
        DDX_Control(pDX, 1011, (CWnd*)&self->m_MappenTyp);
        DDX_Control(pDX, 65535, (CWnd*)&self->m_Label);
    }

    internal static AFX_MSGMAP* GetMessageMap(CImportResultat* self)
    {
        return GetThisMessageMap();
    }

    internal static int OnInitDialog(CImportResultat* self)
    {
        // The control rectangles are captured once here, before the message text and the AddListColumn and
        // AddInitialComment steps run.
        OnInitDialog((CDialog*)self);
        self->m_nIntialIconIndex = 0;
        // The client rectangle is already in client coordinates, while the window rectangles come
        // back in screen coordinates.
        GetClientRect(self->m_hWnd, &self->m_rectClient);
        GetWindowRect(self->m_hWnd, &self->m_rectCurrent);
        GetWindowRect(self->m_Kommenteringslista.m_hWnd, &self->m_rectList);
        GetWindowRect(self->m_Uppratta.m_hWnd, &self->m_rectExportPath);
        GetWindowRect(self->m_MappenTyp.m_hWnd, &self->m_rectMapType);
        // The three control rectangles are converted into the dialog's client coordinates;
        // m_rectCurrent stays in screen coordinates.
        ScreenToClient((CWnd*)self, &self->m_rectList);
        ScreenToClient((CWnd*)self, &self->m_rectExportPath);
        ScreenToClient((CWnd*)self, &self->m_rectMapType);
        SetWindowText((CWnd*)self, GetString((CSimpleString*)&self->m_meddelande));
        AddListColumn(self);
        AddInitialComment(self);
        CWnd* checkBox;
        // Control 1011 is passed to EnableWindow with 0 only when m_Konfidentiell is false. If the control
        // is missing, this step is skipped.
        if (!self->m_Konfidentiell)
        {
            checkBox = GetDlgItem((CWnd*)self, 1011);
            if (checkBox != null)
            {
                EnableWindow(checkBox, 0);
            }
        }
        // Returning 0 from dialog initialisation tells Windows not to set the default focus.
        return 0;
    }

    /// <summary>
    /// Size changes go only to default window processing; the captured rectangles are not used here
    /// to move the controls.
    /// </summary>
    internal static void OnSize(CImportResultat* self, uint nType, int cx, int cy)
    {
        Default((CWnd*)self);
    }

    internal static void InsertItem(CImportResultat* self, int nItem, sbyte* lpszItem, int nImage)
    {
        InsertItem(&self->m_Kommenteringslista, 3u, nItem, lpszItem, 0u, 0u, nImage, 0);
    }

    /// <summary>
    /// Returns 1 for a list with no elements and 0 otherwise.
    /// </summary>
    internal static int IsEmpty(CStringList* self) => self->m_nCount == 0 ? 1 : 0;

    internal static void Serialize(CDWordArray* self, CArchive* ar)
    {
        // When storing, the element count is written ahead of the elements, so a load can size the
        // array before reading them.
        if ((ar->m_nMode & 1) == 0)
        {
            WriteCount(ar, (uint)self->m_nSize);
        }
        else
        {
            // Loading resizes the array to the stored count before SerializeElements reads into m_pData.
            // Swapping these steps would read into the old buffer with the old size.
            uint count = ReadCount(ar);
            SetSize(self, (int)count, -1);
        }
        // m_nSize is read after the possible SetSize, so the element count matches the buffer on
        // both paths.
        SerializeElements(ar, self->m_pData, self->m_nSize);
    }

    /// <summary>
    /// The string is destructed first, and its memory is released only when bit 0 of flags is set,
    /// so embedded or stack instances can be destructed without freeing.
    /// </summary>
    internal static void* DeletingDestruct(CString* self, uint flags)
    {
        Destruct(self);
        if ((flags & 1u) != 0u)
            delete(self, 4u);
        return self;
    }

    /// <summary>
    /// Each node's string is destructed first, because freeing the block chain afterwards releases
    /// the node memory without running string destructors.
    /// </summary>
    internal static void RemoveAll(CStringList* self)
    {
        for (CStringList.CNode* node = self->m_pNodeHead; node != null; node = node->pNext)
        {
            Destruct(&node->data);
        }
        self->m_nCount = 0;
        self->m_pNodeFree = null;
        self->m_pNodeTail = null;
        self->m_pNodeHead = null;
        FreeDataChain(self->m_pBlocks);
        self->m_pBlocks = null;
    }

    /// <summary>
    /// The node's string is destructed and the node goes onto the free list for reuse; when the
    /// count drops to 0, RemoveAll releases all blocks, so a list of one element ends with no
    /// blocks allocated.
    /// </summary>
    internal static void FreeNode(CStringList* self, CStringList.CNode* node)
    {
        Destruct(&node->data);
        node->pNext = self->m_pNodeFree;
        self->m_pNodeFree = node;
        self->m_nCount = self->m_nCount - 1;
        if (self->m_nCount == 0)
            RemoveAll(self);
    }
}

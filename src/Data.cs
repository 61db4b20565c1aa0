/// <summary>
/// Plain data records used by the module: a status code, the version and year fields that ckd and
/// cke read, parameter records whose CString text the construct and destruct helpers clear, and the
/// import-error record embedding its result dialog.
/// </summary>
internal enum TA_STATUS { TA_NO_ERROR = 0 }

internal struct CTabellRutiner { }

internal struct IBlockLogger { }

internal struct SYSTEMDATA
{
    internal int ProgVersion;
    internal int ProgVersionSingelperiod;
    internal sbyte YearChar;
    internal sbyte PeriodChar;
    internal short LastYear;
}

internal struct IMPPAR { internal CString ArkivSokvag; }

internal struct FTP_PARAMS { internal CString errorMsg; }

internal struct UPLOAD_THREAD_PARAM { internal FTP_PARAMS thisFTPparams; }

internal struct CUploadDialogsekvens { internal CString meddelande; }

internal struct CDraravoImportfel
{
    internal int forloppsind;
    internal CImportResultat cImportResultat;
}

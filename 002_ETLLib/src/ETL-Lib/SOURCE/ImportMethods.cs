/*
 * Declares the enums naming the supported source, download and unpack types, small structs that
 * pair a value or header with its SQL mapping, and the IImportSource contract through which a
 * source exposes its data and column metadata.
 */
using System.Collections.Generic;
using ETL.SOURCE.UNPACK;
using ETL.SOURCE.DOWNLOAD;
using log4net;


namespace ETL.SOURCE
{
    enum SourceTypes
    {
        FileFixWidth,
        FileDelimited,
        FileExcel,
        SQLite,
        FileMultiSheetExcel
    }

    /// <summary>
    /// The member names FTP and EMAIL match the DownloadType strings that DownloadCreator switches
    /// on.
    /// </summary>
    enum DownloadTypes
    {
        DEFAULT,
        FTP,
        EMAIL
    }

    enum UnpackTypes
    {
        DEFAULT,
        ZIP,
        RAR,
        SEVENZ
    }

    struct Parameter
    {
        public string ParamSQLMap;
        public string ParamValue;
    }

    struct PSAHeader
    {
        public string Header;
        public string SQLMap;
    }

    interface IImportSource
    {
        System.Data.DataSet getDataSet();
        System.Data.DataTable getDataTable();
        string getName();
        string getPSATargetTable();
        bool[] getKeyColumns();
        string[] getHeaderPattern();
        bool[] getUpdateCheckColumns();
        List<PSAHeader> GetPSAHeaders();

    }





}

/*
 * Maps the generic repository interface onto an archive that lives in a SQL Server database and a
 * native helper object, which handles stored files and users. Explicit interface members cast or
 * convert their arguments and pass them to the public methods. Those methods build SQL text, read
 * rows through dbGetDataSet into DataTables and write edits back with dbUpdate, using the adapter
 * stored on each DataSet. Multi-step writes such as updateFSEntry, deleteObject and StartWorkflow
 * open a transaction in m_transaction, and dbExecute and dbGetDataSet attach their commands to
 * that field, so reads, new-ID allocation and saves all join it. The Connection and ELOHelper
 * properties create or reopen their connections on demand, which lets the db helpers retry a
 * command once the connection is back. Config must be set, as Init does, before any database or
 * helper access, because both read m_config.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Belveza.DMS.EloNativeClient.ELO.Workflow;
using Belveza.DMS.ObjectLibrary;
using Belveza.DMS.ObjectLibrary.Security;
using Belveza.DMS.ObjectLibrary.Workflow;

namespace Belveza.DMS.EloNativeClient.ELO
{
    /// <summary>
    /// Exposed to COM with a fixed ProgId and Guid and no generated class interface, so COM clients
    /// reach it only through the interfaces it implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Belveza.DMS.EloNativeClient.EloArchive")]
    [Guid("F14ACBDE-EE72-4251-8DC5-1F21007415B7"), ComVisible(true)]
    public class EloArchive : IDmsRepository, IDisposable, IEloArchive
    {

        #region IDmsRepository Member

        /// <summary>
        /// Wraps the generic path in an EloPathInformation so that
        /// CreateStructure(EloPathInformation) can walk the folder chain and create missing levels;
        /// the filled-in wrapper is returned.
        /// </summary>
        DmsPathInformation IDmsRepository.CreateStructure(DmsPathInformation info)
        {
            return CreateStructure(new EloPathInformation(info));
        }

        /// <summary>
        /// The cast to DmsDocument throws InvalidCastException when the caller passes any other
        /// IDmsDocument implementation.
        /// </summary>
        int IDmsRepository.CheckIn(IDmsDocument doc, string filename, string comment, string version)
        {
            return CheckIn((DmsDocument)doc, filename, comment, version);
        }

        /// <summary>
        /// Same as the overload above, but the new version record is attributed to the given userid
        /// instead of this instance's UserID.
        /// </summary>
        int IDmsRepository.CheckIn(IDmsDocument doc, string filename, string comment, string version, int userid)
        {
            return CheckIn((DmsDocument)doc, filename, comment, version, userid);
        }

        /// <summary>
        /// The clone shares the configuration object and user ID but starts with no database
        /// connection or native helper, so it opens its own on first use; its constructor also
        /// gives it its own workflow manager.
        /// </summary>
        IDmsRepository IDmsRepository.CloneConnection()
        {
            EloArchive clone = new EloArchive();
            clone.Config = m_config;
            clone.UserID = m_userid;
            return clone;
        }

        IDmsDocument IDmsRepository.CreateDocument()
        {
            return CreateDocument();
        }
        /// <summary>
        /// Releases the database connection and disconnects the native helper, then nulls both
        /// fields. A second call finds nothing to release, and later use of Connection or ELOHelper
        /// reconnects.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (m_connection != null)
                m_connection.Dispose();
            m_connection = null;
            if (m_elohelper != null)
                m_elohelper.Disconnect();
            m_elohelper = null;
        }
        string IDmsRepository.GetDocumentPath(ref int objectid, ref int documentid)
        {
            return GetDocumentPath(ref objectid, ref documentid);
        }

        /// <summary>
        /// The string may be a numeric object ID or an object GUID string; lookupID turns it into
        /// the numeric ID, which is 0 when no object has that GUID.
        /// </summary>
        IDmsObjectTable IDmsRepository.GetObjectTable(string objectid)
        {
            return GetObjectTable(lookupID(objectid));
        }

        IDmsObjectTable IDmsRepository.GetObjectTable(string objectid, DmsEnumTypeFilter typeFilter)
        {
            // The generic filter value is cast straight to EloEnumTypeFilter, so the mapping
            // depends on the two enums having matching numeric values.
            return GetObjectTable(lookupID(objectid), (EloEnumTypeFilter)typeFilter);
        }

        DmsPathInformation IDmsRepository.GetArcPath(string objectid)
        {
            return GetArcPath(objectid);
        }

        /// <summary>
        /// includeLast decides whether the object itself, and not only its ancestors, appears in
        /// the returned path.
        /// </summary>
        DmsPathInformation IDmsRepository.GetArcPath(string objectid, bool includeLast)
        {
            return GetArcPath(lookupID(objectid), includeLast);
        }

        IDmsUserList IDmsRepository.GetUserList(string searchTerm, bool showUsers, bool showGroups)
        {
            IDmsUserList result = null;
            return result;
        }

        void IDmsRepository.Init(IDmsRepositoryConfig config)
        {
            Config = (EloConfiguration)config;
        }

        bool IDmsRepository.IsMemberOfGroup(string userName, string groupName)
        {
            return false;
        }
        void IDmsRepository.Logout()
        {
        }
        string IDmsRepository.LookupIndex(DmsPathInformation pathinfo)
        {
            // Returns the ID found by LookupIndex as text, which is "-1" when any level of the
            // path is missing.
            return LookupIndex(new EloPathInformation(pathinfo)).ToString();
        }
        int IDmsRepository.LookupUserName(string userName)
        {
            return ELOHelper.GetUserID(userName);
        }

        IDmsUser IDmsRepository.ReadUser(string userNameId)
        {
            // A purely numeric string is treated as a user ID; anything else is treated as a user
            // name.
            if (Utils.IsNumeric(userNameId))
                return ELOHelper.ReadUser(Convert.ToInt32(userNameId));
            else
                return ELOHelper.ReadUser(userNameId);
        }

        IDmsMask IDmsRepository.ReadMask(int maskId)
        {
            return ReadMask(maskId);
        }

        /// <summary>
        /// Returns the EloWorkflowManager created in the constructor, bound to this instance.
        /// </summary>
        public DmsWorkflowManager WorkflowManager
        {
            get { return m_workflowManager; }
        }

        bool IDmsRepository.Update(IDmsBaseObject baseObject)
        {
            // Any IDmsBaseObject not derived from DmsBaseObject makes the cast throw; see Update
            // for which subtypes are actually saved.
            return Update((DmsBaseObject)baseObject);
        }
        int IDmsRepository.VerifyUser(string userName, string password)
        {
            return ELOHelper.VerifyUser(userName, password);
        }
        #endregion
        #region Members

        /// <summary>
        /// Set through Config or Init. The connection string, database type, path delimiter and
        /// native helper all come from it, so it must be set before any of them is used.
        /// </summary>
        private EloConfiguration m_config = null;
        /// <summary>
        /// Created lazily by the ELOHelper property and replaced whenever it reports that it is no
        /// longer connected.
        /// </summary>
        private EloArchiveHelper m_elohelper = null;
        /// <summary>
        /// Backing field for Connection; the retry loops read its State directly to tell a dropped
        /// connection apart from other errors.
        /// </summary>
        private IDbConnection m_connection = null;
        /// <summary>
        /// Transaction that dbExecute and dbGetDataSet attach to their commands. It is non-null
        /// only while a multi-step write is running, and those writes reset it to null after commit
        /// or rollback.
        /// </summary>
        private IDbTransaction m_transaction = null;
        /// <summary>
        /// Default author for CheckIn and for folders created by CreateStructure; it stays 0 until
        /// set.
        /// </summary>
        private int m_userid = 0;
        private EloWorkflowManager m_workflowManager = null;

        #endregion

        #region Constructors and Destructors

        public EloArchive()
        {
            // The workflow manager receives a reference to this instance when it is created.
            m_workflowManager = new EloWorkflowManager(this);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Completes a name that lacks its extension. It returns the first file in the same
        /// directory whose name starts with the given file name, or an empty string when no such
        /// file exists; with several matches, the pick depends on the order Directory.GetFiles
        /// returns.
        /// </summary>
        private string completeFileName(string filename)
        {
            string[] filelist = Directory.GetFiles(Path.GetDirectoryName(filename), Path.GetFileName(filename) + "*.*");
            if (filelist.Length > 0)
                filename = filelist[0];
            else
                filename = "";
            return filename;
        }

        /// <summary>
        /// Turns the archive's minute count back into a DateTime. The value -1 marks "no date" and
        /// becomes DateTime.MinValue; any other count is added to the fixed epoch here, so 1440
        /// means one day after it.
        /// </summary>
        internal DateTime convertELODate(int minutes)
        {
            if (minutes == -1)
                return DateTime.MinValue;
            else
                return new DateTime(1899, 12, 30).AddMinutes(minutes);
        }

        /// <summary>
        /// Runs a non-query inside the current m_transaction and returns the affected row count. If
        /// the command fails and the connection is then closed or broken, CheckDBConnection reopens
        /// it through the Connection getter, and the loop builds a fresh command on the new
        /// connection. Any other failure is rethrown.
        /// </summary>
        internal int dbExecute(string sql)
        {
            IDbCommand cmd = null;
            int result = 0;
            while (true)
            {
                cmd = Connection.CreateCommand();
                cmd.CommandText = sql;
                cmd.Transaction = m_transaction;

                try
                {
                    result = cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // State is read from the field, not from the Connection property, so no reopen
                    // happens until CheckDBConnection is called.
                    if (m_connection.State == ConnectionState.Closed || m_connection.State == ConnectionState.Broken)
                    {
                        if (CheckDBConnection())
                        {
                            // Reexecute the command after connection is re-established.
                            continue;
                        }
                    }
                    throw ex;
                }
                break;
            }
            return result;
        }

        /// <summary>
        /// Names the numeric key column that dbGetNextID takes the maximum of; MaskLines and any
        /// table not listed yield an empty string.
        /// </summary>
        private string dbGetKeyFieldName(Tables table)
        {
            string result = "";

            switch (table)
            {
                case Tables.DocHistory:
                    result = "documentid";
                    break;
                case Tables.DocMasks:
                    result = "maskno";
                    break;
                case Tables.Objects:
                    result = "objid";
                    break;
                case Tables.Notes:
                    result = "noteid";
                    break;
                case Tables.Relation:
                    result = "relid";
                    break;
                case Tables.WorkflowDocuments:
                    result = "wf_flowid";
                    break;
                case Tables.MaskLines:
                default:
                    break;
            }
            return result;
        }
        /// <summary>
        /// Allocates the next key as the current maximum plus one, so a table whose highest ID is
        /// 41 yields 42, and an empty table, where MAX returns NULL, yields 1. The HOLDLOCK and
        /// UPDLOCK hints keep the range locked until the surrounding transaction ends, which is why
        /// updateFSEntry and StartWorkflow call this only after opening m_transaction. Without a
        /// transaction, the lock lasts only for this statement.
        /// </summary>
        internal int dbGetNextID(Tables tableid)
        {
            int result = 1;
            string sql = string.Format("SELECT (MAX({0})+1) As NextID FROM {1} WITH (HOLDLOCK UPDLOCK)", dbGetKeyFieldName(tableid), GetTableName(tableid));
            DataTable dbTable = dbGetDataTable(sql);

            if (dbTable.Rows.Count == 0 || dbTable.Rows[0]["NextID"].Equals(DBNull.Value))
                result = 1;
            else
                result = (int)dbTable.Rows[0]["NextID"];

            return result;
        }

        /// <summary>
        /// Saves added and changed rows through the adapter that dbGetDataSet stored on the set; a
        /// set built without an adapter is left unsaved without any error. The SqlCommandBuilder
        /// kept alongside it generates the INSERT and UPDATE statements from the original SELECT,
        /// which therefore has to include a key column.
        /// </summary>
        internal void dbUpdate(DataSet dataset)
        {
            IDbDataAdapter ado = (IDbDataAdapter)dataset.ExtendedProperties["DataAdapter"];

            if (ado != null)
                ado.Update(dataset);
        }

        /// <summary>
        /// Works only for tables that belong to a DataSet, as the tables returned by dbGetDataTable
        /// do.
        /// </summary>
        internal void dbUpdate(DataTable table)
        {
            dbUpdate(table.DataSet);
        }

        /// <summary>
        /// Soft-deletes an object by flagging, in one transaction, its active relation rows
        /// (relstatus 0) and its active object row (objstatus 0) with 1 instead of removing them.
        /// Success reflects only the object-row update, so an object that is already deleted or
        /// missing returns false even though the commit went through. Any failure rolls both
        /// updates back and returns false instead of throwing.
        /// </summary>
        private bool deleteObject(int objectid)
        {
            String sql = "";
            bool success = false;

            m_transaction = Connection.BeginTransaction();

            try
            {
                int rows = 0;

                // Only relation rows where this object is the child are flagged; its own children
                // keep their relations and are not deleted.
                sql = string.Format("UPDATE {0} SET relstatus = 1 WHERE objectid = {1} AND relstatus = 0", GetTableName(Tables.Relation), objectid);
                rows = dbExecute(sql);


                sql = string.Format("UPDATE {0} SET objstatus = 1 WHERE objid = {1} AND objstatus = 0", GetTableName(Tables.Objects), objectid);
                rows = dbExecute(sql);

                m_transaction.Commit();
                if (rows > 0)
                    success = true;
            }
            catch
            {
                m_transaction.Rollback();
            }
            finally
            {
                m_transaction = null;
            }

            return success;
        }

        /// <summary>
        /// Formats a GUID the way this class stores it in the objguid, noteguid and docguid
        /// columns: upper-case and wrapped in parentheses. Lookups by GUID, as in ReadObject(Guid),
        /// must use the same form to match.
        /// </summary>
        internal string escapeGuid(Guid guid)
        {
            return "(" + guid.ToString().ToUpper() + ")";
        }
        /// <summary>
        /// Converts a date to the archive's minute count at day precision. The time of day is
        /// dropped before the minutes since the epoch are counted, so any time on the second day
        /// after the epoch gives 2880. Unlike convertELODate, it never produces -1, so
        /// DateTime.MinValue becomes a large negative count rather than the "no date" marker.
        /// </summary>
        internal int getELODate(DateTime date)
        {
            DateTime newdate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, 0);

            return Convert.ToInt32((newdate - new DateTime(1899, 12, 30, 0, 0, 0, 0)).TotalMinutes);
        }

        /// <summary>
        /// Finds the mask line whose key matches name case-insensitively and returns its line
        /// number, or -1 when the mask has no such line. On a match, name is overwritten with the
        /// key's stored spelling, so the caller ends up with the mask's own casing. A non-numeric
        /// maskno is first resolved through LookupMaskName.
        /// </summary>
        private int getKeyLineIndex(ref string name, string maskno)
        {
            if (Utils.IsNumeric(maskno) == false)
                maskno = LookupMaskName(maskno).ToString();
            // Both the column and the doubled-quote name are upper-cased, which makes the match
            // case-insensitive.
            string sql = string.Format("SELECT mlineno, linekey FROM {0} WHERE maskno = {1} AND UPPER(linekey) = '{2}'", GetTableName(Tables.MaskLines), maskno, name.ToUpper().Replace("'", "''"));
            DataTable data = dbGetDataTable(sql);
            int result = -1;
            if (data.Rows.Count > 0)
            {
                DataRowEx row = (DataRowEx)data.Rows[0];
                name = (string)row["linekey"];
                result = (int)row["mlineno"];
            }
            return result;
        }
        /// <summary>
        /// Reverse of getKeyLineIndex: returns the key name of the given line in the mask, or an
        /// empty string when there is no such line.
        /// </summary>
        private string getKeyLineName(int index, string maskno)
        {
            if (Utils.IsNumeric(maskno) == false)
                maskno = LookupMaskName(maskno).ToString();
            string sql = string.Format("SELECT linekey FROM {0} WHERE maskno = {1} AND mlineno =  {2}",
                GetTableName(Tables.MaskLines), maskno, index);
            return (string)lookupSingleValue(sql, "");
        }

        /// <summary>
        /// Formats a timestamp as four-digit year, month, day, hour, minute and second separated by
        /// dots; the year follows the current culture's calendar.
        /// </summary>
        private string getTimeStamp(DateTime date)
        {
            return date.ToString("yyyy.MM.dd.HH.mm.ss");
        }

        /// <summary>
        /// Numeric text is taken as the ID itself. Any other text is compared verbatim with
        /// objguid, which updateFSEntry stores in escapeGuid's parenthesised form, so a bare GUID
        /// without the parentheses does not match. Returns 0 when no row matches.
        /// </summary>
        private int lookupID(string guid)
        {
            if (Utils.IsNumeric(guid))
            {
                return Convert.ToInt32(guid);
            }
            else
            {
                string sql = string.Format("SELECT objid FROM {0} WHERE objguid = '{1}'", GetTableName(Tables.Objects), guid.Replace("'", "''"));
                return (int)lookupSingleValue(sql, 0);
            }
        }

        /// <summary>
        /// Accepts GUIDs with or without parentheses or braces; null, empty or malformed text all
        /// give Guid.Empty instead of an exception.
        /// </summary>
        internal Guid parseGuid(string str)
        {
            Guid retval = Guid.Empty;

            if (str == "" || str == null || Convert.IsDBNull(str))
                return Guid.Empty;

            try
            {
                str = str.Replace("(", "");
                str = str.Replace(")", "");
                str = str.Replace("{", "");
                str = str.Replace("}", "");
                retval = new Guid(str);
            }
            catch
            {
            }

            return retval;
        }

        /// <summary>
        /// Starts a transaction with the same reopen-and-retry rule as dbExecute; the caller stores
        /// the result in m_transaction so that later commands join it.
        /// </summary>
        internal IDbTransaction dbBeginTransaction()
        {
            IDbTransaction transaction;
            while (true)
            {
                try
                {
                    transaction = Connection.BeginTransaction();
                }
                catch (Exception ex)
                {
                    if (m_connection.State == ConnectionState.Closed || m_connection.State == ConnectionState.Broken)
                    {
                        if (CheckDBConnection())
                        {
                            continue;
                        }
                    }
                    throw ex;
                }
                break;
            }
            return transaction;
        }

        /// <summary>
        /// Runs a query into a new DataSet and keeps the adapter and command builder in its
        /// ExtendedProperties, so dbUpdate can later write edits back on the same connection and
        /// transaction. Only a SqlConnection gets an adapter. Reopen-and-retry on a dropped
        /// connection works as in dbExecute, and the DataSet and command are rebuilt on each try.
        /// </summary>
        internal DataSet dbGetDataSet(string sql)
        {
            DataSet data = null;
            IDbDataAdapter ado = null;
            IDbCommand cmd = null;
            object builder = null;

            while (true)
            {
                cmd = Connection.CreateCommand();
                data = new DataSet();

                try
                {
                    cmd.CommandText = sql;
                    cmd.Transaction = m_transaction;

                    if (Connection is SqlConnection)
                    {
                        ado = new SqlDataAdapter();
                        builder = new SqlCommandBuilder((SqlDataAdapter)ado);
                    }
                    ado.SelectCommand = cmd;
                    ado.Fill(data);
                    data.ExtendedProperties["DataAdapter"] = ado;
                    data.ExtendedProperties["CommandBuilder"] = builder;
                }
                catch (Exception ex)
                {
                    if (m_connection.State == ConnectionState.Closed || m_connection.State == ConnectionState.Broken)
                    {
                        if (CheckDBConnection())
                        {
                            continue;
                        }
                    }
                    throw ex;
                }
                break;
            }
            return data;
        }

        /// <summary>
        /// Returns the first result table, or null when the query produced none; the callers here
        /// read Rows straight away, so they pass SELECT statements.
        /// </summary>
        internal DataTable dbGetDataTable(string sql)
        {
            DataSet dataset = dbGetDataSet(sql);

            if (dataset.Tables.Count > 0)
                return dataset.Tables[0];
            else
                return null;
        }

        /// <summary>
        /// Same dotted layout as getTimeStamp, but built from the Gregorian Year through Second
        /// properties, so it does not depend on the current culture's calendar.
        /// </summary>
        private string getTimestamp(DateTime date)
        {
            string result = string.Format("{0}.{1}.{2}.{3}.{4}.{5}",
                date.Year.ToString("0000"), date.Month.ToString("00"), date.Day.ToString("00"),
                date.Hour.ToString("00"), date.Minute.ToString("00"), date.Second.ToString("00"));
            return result;
        }
        /// <summary>
        /// Returns the first column of the first row, or def when no row matches. A NULL in that
        /// cell comes back as DBNull.Value, not def, so the callers' casts need the column to be
        /// non-null.
        /// </summary>
        private object lookupSingleValue(string sql, object def)
        {
            object result = def;
            DataTable maintable = dbGetDataTable(sql);
            if (maintable.Rows.Count > 0)
                result = maintable.Rows[0][0];

            return result;
        }
        /// <summary>
        /// Returns def in place of a null reference or DBNull.Value; any other val is returned
        /// unchanged.
        /// </summary>
        private object nz(object val, object def)
        {
            if (val == null || val.Equals(DBNull.Value))
                val = def;
            return val;
        }
        /// <summary>
        /// Builds a DmsNote from its row, or returns null when the ID is unknown; createdate is
        /// converted from minutes by convertELODate.
        /// </summary>
        private DmsNote readNote(int noteid)
        {
            DmsNote note = null;
            string sql = string.Format("SELECT * FROM {0} WHERE noteid = {1}", GetTableName(Tables.Notes), noteid);
            DataTable dbtable = dbGetDataTable(sql);

            if (dbtable.Rows.Count > 0)
            {
                DataRowEx row = (DataRowEx)dbtable.Rows[0];
                note = new DmsNote();
                note.ID = (int)row["noteid"];
                note.Date = convertELODate(Convert.ToInt32(row["createdate"]));
                note.GUID = new Guid((string)row["noteguid"]);
                note.PageIndex = (int)row["pageno"];
                note.ParentID = (int)row["parentid"];
                note.Text = (string)row["pidesc"];
                note.Type = (int)row["notetype"];
                note.XPos = (int)row["xpos"];
                note.YPos = (int)row["ypos"];
                note.Repository = this;
            }

            return note;
        }
        /// <summary>
        /// Loads one object row plus its index keys and, for documents, its version history. The
        /// object type decides the class: objtype below 254 gives a plain DmsObject, and 254 or
        /// higher gives a DmsDocument, the same boundary used by CreateDocument, FindFirstDocument
        /// and GetObjectTable. Returns null when the ID has no row; soft-deleted objects are still
        /// returned, with their Status set.
        /// </summary>
        private DmsObject readObject(int objectid)
        {
            DmsObject obj = null;
            string sql = string.Format("SELECT * FROM {0} WHERE objid = {1}", GetTableName(Tables.Objects), objectid);
            DataTable table = dbGetDataTable(sql);

            if (table.Rows.Count > 0)
            {
                DataRowEx row = (DataRowEx)table.Rows[0];
                if ((int)row.GetValue("objtype") < 254)
                    obj = new DmsObject();
                else
                    obj = new DmsDocument();
                obj.Repository = this;

                obj.ID = (int)row["objid"];
                obj.ExternalDate = convertELODate((int)row.GetValue("objxdate"));
                obj.InsertDate = convertELODate((int)row.GetValue("objidate"));
                obj.Status = (int)row.GetValue("objstatus");
                obj.Short = (string)row.GetValue("objshort");
                obj.Memo = (string)row.GetValue("objdesc");
                obj.ObjectType = (int)row.GetValue("objtype");
                obj.UserID = (int)row.GetValue("objuser");
                obj.ParentID = (int)row.GetValue("objparent");
                obj.DocumentID = (int)row.GetValue("objdoc");
                obj.DocType = Convert.ToString(row.GetValue("objmask"));
                obj.GUID = parseGuid((string)row.GetValue("objguid"));
                obj.Flags = (int)row.GetValue("objflags");
                obj.Replset = (string)row.GetValue("replset");
                obj.Timestamp = new EloTimeStamp((string)row.GetValue("objtstamp"));
                obj.ChildCount = (int)row.GetValue("objchildcount", 0);

                //Read object keys.
                sql = string.Format("SELECT * FROM {0} WHERE parentid = {1}", GetTableName(Tables.ObjKeys), obj.ID);
                DataTable keytable = dbGetDataTable(sql);
                foreach (DataRow rowkey in keytable.Rows)
                {
                    DataRowEx rowExKey = (DataRowEx)rowkey;
                    DmsMetaKey key = new DmsMetaKey();
                    key.Index = (int)rowExKey.GetValue("okeyno");
                    key.Name = (string)rowExKey.GetValue("okeyname");
                    key.Value = (string)rowExKey.GetValue("okeydata");
                    obj.MetaInformation.Add(key);
                }

                if (obj is DmsDocument)
                {
                    //Now read document history.
                    sql = string.Format("SELECT * FROM {0} WHERE objectid = {1}", GetTableName(Tables.DocHistory), obj.ID);
                    DataTable artable = dbGetDataTable(sql);

                    foreach (DataRow rowhist in artable.Rows)
                    {
                        DataRowEx histEx = (DataRowEx)rowhist;
                        DmsDocVersion hist = new DmsDocVersion();
                        hist.Comment = (string)histEx.GetValue("histcomment");
                        hist.DateCreated = convertELODate((int)histEx.GetValue("createdate"));
                        hist.DocumentID = (int)histEx.GetValue("documentid");
                        hist.DocumentMD5 = (string)histEx.GetValue("docmd5");
                        hist.DocumentGuid = parseGuid((string)histEx.GetValue("docguid"));
                        hist.Flags = Convert.ToInt32(histEx.GetValue("docflags"));
                        hist.ObjectID = (int)histEx.GetValue("objectid");
                        hist.Status = Convert.ToInt32(histEx.GetValue("docstatus"));
                        hist.UserID = Convert.ToInt32(histEx.GetValue("userid"));
                        hist.Version = (string)histEx.GetValue("histversion");
                        hist.HistoryID = (byte[])histEx.GetValue("histid");
                        hist.TimeStamp = (string)new EloTimeStamp((string)histEx.GetValue("doctstamp"));
                        ((DmsDocument)obj).Versions.Add(hist);
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// Recomputes the parent's objchildcount from the relation table. The subquery counts every
        /// relation row whose parentid equals the outer objid, including rows flagged 1 by
        /// deleteObject.
        /// </summary>
        private void resetChildCount(int parentid)
        {
            string sql = string.Format("UPDATE {0} SET objchildcount = (SELECT COUNT(*) FROM {1} WHERE parentid = objid) WHERE objid = {2}", GetTableName(Tables.Objects), GetTableName(Tables.Relation), parentid);
            dbExecute(sql);
        }
        /// <summary>
        /// Inserts or updates an object row together with its index keys, version rows and parent
        /// relation, all inside one transaction. A missing row means a new object, which gets the
        /// next ID; that ID must be set before the keys are written, because updateMetaKey stores
        /// obj.ID as parentid. Returns true on commit; any failure rolls back, clears m_transaction
        /// and rethrows, so false is never returned.
        /// </summary>
        private bool updateFSEntry(DmsObject obj)
        {

            string sql = string.Format("SELECT * FROM {0} WHERE objid = {1}", GetTableName(Tables.Objects), obj.ID);
            DataTable maintable = null;
            DataRowEx mainrow = null;
            bool result = false;

            try
            {
                m_transaction = dbBeginTransaction();

                maintable = dbGetDataTable(sql);
                mainrow = (DataRowEx)(maintable.Rows.Count == 0 ? null : maintable.Rows[0]);

                if (mainrow == null)
                {
                    mainrow = (DataRowEx)maintable.NewRow();
                    obj.ID = dbGetNextID(Tables.Objects);
                    mainrow["objid"] = obj.ID;
                    mainrow["objlock"] = -1;
                    mainrow["objuser"] = 0;
                    maintable.Rows.Add(mainrow);
                }

                // updateMetaKey removes keys whose name or index the mask does not know; stepping
                // i back keeps the loop from skipping the element that slides into the removed
                // slot.
                for (int i =0; i<obj.MetaInformation.Count;i++)
                {
                    DmsMetaKey key = obj.MetaInformation[i];
                    updateMetaKey(key, obj);
                    if (obj.MetaInformation.Contains(key) == false)
                        i--;
                }

                mainrow["objtype"] = obj.ObjectType;
                mainrow["objshort"] = obj.Short;
                mainrow["objidate"] = getELODate( obj.InsertDate);
                mainrow["objxdate"] = getELODate( obj.ExternalDate);
                mainrow["objdesc"] = obj.Memo;
                // LookupMaskName gives 0 for an empty DocType and -1 for a mask name it cannot
                // find.
                mainrow["objmask"] = LookupMaskName(obj.DocType);
                mainrow["objguid"] = escapeGuid(obj.GUID);
                mainrow["objparent"] = obj.ParentID;
                mainrow["objdoc"] = obj.DocumentID;
                mainrow["objuser"] = obj.UserID;
                mainrow["objchildcount"] = obj.ChildCount;
                mainrow["objstatus"] = obj.Status;
                mainrow["objhistcount"] = obj.HistCount;
                mainrow["objtstamp"] =DmsTimestamp.Now.ToString();
                // When the object carries no flags, a default is chosen by type: 254 and higher
                // counts as a document and gets the first constant, anything lower gets the
                // second.
                mainrow["objflags"] = (obj.Flags != 0) ? obj.Flags : ((obj.ObjectType >= 254) ? 1073741824 : 1073741825);
                mainrow["replset"] = obj.Replset;

                dbUpdate(maintable);

                // Each version row is found by documentid plus objectid and inserted when absent;
                // a version whose UserID is -1 takes the object's user.
                if (obj is DmsDocument)
                {
                    foreach (DmsDocVersion hist in ((DmsDocument)obj).Versions)
                    {
                        hist.ObjectID = obj.ID;
                        sql = string.Format("SELECT * FROM {0} WHERE documentid = {1} AND objectid={2}", GetTableName(Tables.DocHistory), hist.DocumentID, hist.ObjectID);
                        DataTable histtable = dbGetDataTable(sql);

                        DataRowEx histrow = null;
                        if (histtable.Rows.Count == 0)
                        {
                            histrow = (DataRowEx)histtable.NewRow();
                            histtable.Rows.Add(histrow);
                        }
                        else
                            histrow = (DataRowEx)histtable.Rows[0];

                        if (hist.UserID == -1)
                            hist.UserID = obj.UserID;

                        histrow["objectid"] = hist.ObjectID;
                        histrow["documentid"] = hist.DocumentID;
                        histrow["docmd5"] = hist.DocumentMD5;
                        histrow["docflags"] = hist.Flags;
                        histrow["docstatus"] = hist.Status;
                        histrow["doctstamp"] = hist.TimeStamp.ToString();
                        histrow["histcomment"] = hist.Comment;
                        histrow["histversion"] = hist.Version;
                        histrow["createdate"] = getELODate(hist.DateCreated);
                        histrow["docguid"] = escapeGuid(hist.DocumentGuid);
                        histrow["userid"] = hist.UserID;
                        dbUpdate(histtable);
                    }
                }


                //Now update relation
                
                sql = string.Format("DELETE FROM {0} WHERE objectid = {1}",GetTableName(Tables.Relation),obj.ID);
                // All relation rows of the object are deleted outright, and at most one fresh row,
                // to ParentID, is added, so an object ends up with a single relation.
                dbExecute(sql);

                // A ParentID of 0 leaves the object with no relation row at all and no child count
                // to refresh.
                if (obj.ParentID != 0)
                {
                    DmsRelation relation = new DmsRelation();
                    relation.ObjectID = obj.ID;
                    relation.ParentID = obj.ParentID;
                    relation.Status = 0;
                    relation.Repository = this;
                    relation.Update();

                    resetChildCount(relation.ParentID);
                }


                m_transaction.Commit();
                m_transaction = null;
                result = true;
            }
            catch (Exception)
            {
                if (m_transaction != null)
                    m_transaction.Rollback();
                m_transaction = null;
                throw;
            }

            return result;
        }
        /// <summary>
        /// Resolves a key against the object's mask and writes it to the object's key rows. An
        /// empty Name is filled in from Index; otherwise Index is looked up from Name, and the name
        /// takes the mask's spelling. If either lookup fails, the key is removed from
        /// obj.MetaInformation and nothing is written. Existing rows are matched by parent and
        /// case-insensitive name, so changing only the case updates the row instead of adding
        /// another one.
        /// </summary>
        private void updateMetaKey(DmsMetaKey key, DmsObject obj)
        {

            string keyname = key.Name;

            if (key.Name == "")
                keyname = getKeyLineName(key.Index, obj.DocType);
            else
                key.Index = getKeyLineIndex(ref keyname, obj.DocType);
            key.Name = keyname;

            if (key.Name != "" && key.Index != -1)
            {
                string sql = string.Format("SELECT * FROM {0} WHERE  parentid = {1} AND UPPER(okeyname) = '{2}'", GetTableName(Tables.ObjKeys), obj.ID, key.Name.ToUpper().Replace("'", "''"));

                DataTable keydata = dbGetDataTable(sql);
                DataRowEx keyrow = (DataRowEx)(keydata.Rows.Count > 0 ? keydata.Rows[0] : null);

                if (keydata.Rows.Count == 0)
                {
                    keyrow = (DataRowEx)keydata.NewRow();
                    keydata.Rows.Add(keyrow);
                }

                keyrow["parentid"] = obj.ID;
                keyrow["okeyno"] = key.Index;
                keyrow["okeyname"] = key.Name;
                // Values longer than 127 characters are cut to their first 127 for both okeydata
                // and okeyudata, so a 200-character value loses its last 73.
                keyrow["okeydata"] = (key.Value.Length > 127) ? key.Value.Substring(0, 127) : key.Value;
                keyrow["okeyudata"] = (key.Value.Length > 127) ? key.Value.Substring(0, 127) : key.Value;
                dbUpdate(keydata);
            }
            else
            {
                obj.MetaInformation.Remove(key);
            }
        }
        /// <summary>
        /// Inserts or updates a note row keyed by note.ID. An ID with no row creates a new note,
        /// and the freshly allocated ID is written back to note.ID. The status, size, lock and
        /// colour columns are reset to the fixed values below on every save.
        /// </summary>
        private void updateNote(DmsNote note)
        {
            string sql = string.Format("SELECT * FROM {0} WHERE noteid = {1}", GetTableName(Tables.Notes), note.ID);

            DataTable dbtable = dbGetDataTable(sql);

            DataRowEx dbrow = null;
            if (dbtable.Rows.Count == 0)
            {
                dbrow = (DataRowEx)dbtable.NewRow();

                note.ID = dbGetNextID(Tables.Notes);
                dbrow["noteid"] = note.ID;
                dbtable.Rows.Add(dbrow);
            }
            else
                dbrow = (DataRowEx)dbtable.Rows[0];

            dbrow["createdate"] = getELODate(note.Date);
            dbrow["noteguid"] = escapeGuid(note.GUID);
            dbrow["pageno"] = note.PageIndex;
            dbrow["parentid"] = note.ParentID;
            dbrow["pidesc"] = note.Text;
            dbrow["notetype"] = note.Type;
            dbrow["xpos"] = note.XPos;
            dbrow["ypos"] = note.YPos;
            dbrow["notestatus"] = 0;
            dbrow["width"] = 1238084;
            dbrow["height"] = 11708984;
            dbrow["hlock"] = 0;
            dbrow["userid"] = note.UserID;
            dbrow["color"] = 1179648;

            dbUpdate(dbtable);
        }

        /// <summary>
        /// Upserts the relation row for the ObjectID and ParentID pair, setting its status and a
        /// current timestamp; other relations of the same object are left alone.
        /// </summary>
        private void updateRelation(DmsRelation relation)
        {
            string sql = string.Format("SELECT * FROM {0} WHERE objectid = {1} AND parentid = {2}", GetTableName(Tables.Relation), relation.ObjectID, relation.ParentID);

            DataTable table = dbGetDataTable(sql);

            DataRowEx row = null;
            if (table.Rows.Count == 0)
            {
                row = (DataRowEx)table.NewRow();
                row["objectid"] = relation.ObjectID;
                row["parentid"] = relation.ParentID;
                table.Rows.Add(row);
            }
            else
                row = (DataRowEx)table.Rows[0];

            row["relstatus"] = relation.Status;
            row["reltstamp"] = (string)DmsTimestamp.Now;
            dbUpdate(table);

        }

        #endregion

        #region Public Methods
        /// <summary>
        /// True only when the database connection is open and the native helper reports itself
        /// connected; the database check runs first and, through the Connection getter, may reopen
        /// the connection.
        /// </summary>
        public bool CheckConnection()
        {
            bool result = false;
            if (CheckDBConnection())
                result = CheckELOConnection();
            return result;
        }
        /// <summary>
        /// Reading Connection reopens a closed or broken connection, so this returns true after a
        /// successful reopen and false when opening throws. The retry loops rely on this to decide
        /// whether to run a failed command again.
        /// </summary>
        public bool CheckDBConnection()
        {
            bool result = false;
            Trace.TraceInformation("EloStorage::CheckDBConnection() begin");
            try
            {
                if (Connection.State != ConnectionState.Closed && Connection.State != ConnectionState.Broken)
                    result = true;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed creating DB connection '{0}'", ex.Message);
            }
            Trace.TraceInformation("EloStorage::CheckDBConnection() end");
            return result;
        }
        public bool CheckELOConnection()
        {
            // Reading ELOHelper already tries to reconnect a disconnected helper, so this reports
            // the state after that attempt.
            bool result = false;
            Trace.TraceInformation("EloStorage::CheckELOConnection() begin");
            if (ELOHelper.Connected == true)
                result = true;
            Trace.TraceInformation("EloStorage::CheckELOConnection() end");
            return result;
        }
        /// <summary>
        /// These overloads default the comment and version to empty strings and the author to
        /// UserID.
        /// </summary>
        public int CheckIn(DmsDocument doc, string filename)
        {
            return CheckIn(doc, filename, "", "");
        }

        public int CheckIn(DmsDocument doc, string filename, string comment)
        {
            return CheckIn(doc, filename, comment, "");
        }
        public int CheckIn(DmsDocument doc, string filename, string comment, string version)
        {
            return CheckIn(doc, filename, comment, version, m_userid);
        }

        /// <summary>
        /// Hands the file to the native helper with MoveFile, whose positive return value is the
        /// new document ID, and records a new version with a fresh document GUID on doc. Only the
        /// in-memory document changes; doc must be saved with Update to write the version row and
        /// the objdoc column. On a non-positive result, the helper is disconnected, reconnected and
        /// the move retried, but only once. A second failure, or a helper that is not connected,
        /// returns that non-positive result or 0.
        /// </summary>
        public int CheckIn(DmsDocument doc, string filename, string comment, string version, int userid)
        {   
            int result = 0;
            int errcount = 0;

            while (true)
            {
                if (ELOHelper.Connected)
                {
                    result = ELOHelper.MoveFile(filename);

                    if (result > 0)
                    {
                        DmsDocVersion docver = new DmsDocVersion();
                        docver.Comment = comment;
                        docver.DateCreated = DateTime.Now;
                        docver.DocumentID = result;
                        docver.DocumentMD5 = "";
                        docver.DocumentGuid = Guid.NewGuid();
                        docver.Flags = 0;
                        docver.ObjectID = doc.ID;
                        docver.Status = 0;
                        docver.TimeStamp = (string)new EloTimeStamp(DateTime.Now);
                        docver.UserID = userid;
                        docver.Version = version;
                        doc.Versions.Add(docver);
                        doc.DocumentID = result;
                    }
                    else
                    {
                        ELOHelper.Disconnect();
                        // errcount++ == 0 holds only on the first failure, so at most one retry
                        // happens.
                        if (errcount++ == 0)
                            if (ELOHelper.Connect())
                                continue;
                    }
                }

                break;
            }
            return result;
        }

        public bool ContainsDocument(string guidObject, bool recursive)
        {
            throw new NotImplementedException("ContainsDocument() not implemented");
        }

        /// <summary>
        /// Copies the listed index fields from one object's stored keys to another object, checking
        /// each name against the target's mask. Fields are matched case-insensitively against
        /// fieldlist, and a source key named exactly JOB is written under JOBNR. Nothing happens
        /// when the target object does not exist, and updateMetaKey drops names the target mask
        /// lacks.
        /// </summary>
        public void CopyMetaData(int objectidsource, int objectidtarget, string[] fieldlist)
        {
            string sql = string.Format("SELECT objmask FROM {0} WHERE objid = {1}", GetTableName(Tables.Objects), objectidtarget);
            int maskno = (int)lookupSingleValue(sql, -1);
            if (maskno != -1)
            {
                DataTable table = null;
                sql = string.Format("SELECT * FROM {0} WHERE parentid = {1}", GetTableName(Tables.ObjKeys), objectidsource);
                table = dbGetDataTable(sql);

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRowEx row = (DataRowEx)table.Rows[i];
                    string name = (string)row["okeyname"];
                    int index = (int)row["okeyno"];
                    string data = (string)row["okeydata"];

                    for (int c = 0; c < fieldlist.Length; c++)
                    {
                        if (string.Compare(fieldlist[c], name, true) == 0)
                        {
                            if (name == "JOB") name = "JOBNR";
                            DmsMetaKey key = new DmsMetaKey();
                            // A temporary DmsObject carries only the target ID and mask number
                            // that updateMetaKey needs; the target's object row itself is not
                            // rewritten.
                            DmsObject obj = new DmsObject();
                            obj.DocType = Convert.ToString(maskno);
                            obj.MetaInformation.Add(key);
                            obj.ID = objectidtarget;
                            key.Name = name;
                            key.Value = data;

                            updateMetaKey(key, obj);
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Returns an unsaved document with a new GUID and type 254, the lowest type this class
        /// treats as a document; it gets an ID only when saved through Update.
        /// </summary>
        public DmsDocument CreateDocument()
        {
            DmsDocument doc = new DmsDocument();
            doc.Repository = this;
            doc.GUID = Guid.NewGuid();
            doc.ObjectType = 254;
            return doc;
        }

        /// <summary>
        /// Returns an unsaved structure object of type 1; CreateStructure overrides the type with
        /// the nesting level.
        /// </summary>
        public DmsObject CreateFolder()
        {
            DmsObject obj = new DmsObject();
            obj.Repository = this;
            obj.GUID = Guid.NewGuid();
            obj.ObjectType = 1;
            return obj;
        }

        /// <summary>
        /// Returns an unsaved note of type 1 with a new GUID, dated now; it gets an ID from
        /// updateNote when saved.
        /// </summary>
        public IDmsNote CreateNote()
        {
            DmsNote note = new DmsNote();
            note.Date = DateTime.Now;
            note.Repository = this;
            note.GUID = Guid.NewGuid();
            note.Type = 1;
            return note;
        }

        /// <summary>
        /// Splits a path string and creates any missing levels. The delimiter is the configured one
        /// when the path starts with it, otherwise the path's first character, so with a configured
        /// '¦' the path '/A/B' is split on '/'. An empty path that does not start with the
        /// delimiter makes Substring throw.
        /// </summary>
        public EloPathInformation CreateStructure(string arcpath)
        {
            string delim = "";

            if (arcpath.StartsWith(m_config.Delimiter))
                delim = m_config.Delimiter;
            else
                delim = arcpath.Substring(0, 1);

            EloPathInformation info = EloPathInformation.FromArcPath(arcpath, delim);
            return CreateStructure(info);
        }

        public EloSearch CreateSearch()
        {
            EloSearch result = new EloSearch();
            result.Repository = this;
            return result;
        }
        /// <summary>
        /// Walks ShortList from the top. At each level, the name is looked up case-insensitively
        /// among the active children (by objparent) of the previous level, and a folder is created
        /// when none exists; for 'A/B' with A present and B absent, A is reused and B is created
        /// under it. New folders get ObjectType equal to their depth, 1 for the first level, and
        /// this instance's UserID. IDList and GUIDList are rebuilt to hold one ID and GUID per
        /// level.
        /// </summary>
        public EloPathInformation CreateStructure(EloPathInformation info)
        {
            int parentid = 1;  // First element has always ParentID 1 (zero is the trash)
            Guid parentguid = Guid.Empty;

            info.IDList.Clear();
            info.GUIDList.Clear();

            for (int a = 0; a < info.ShortList.Count; a++)
            {
                string text = (string)info.ShortList[a];
                string sql = string.Format("SELECT objid, objguid FROM {0} WHERE objstatus = 0 AND objparent = {1}  AND UPPER(objshort) = '{2}'",
                    GetTableName(Tables.Objects), parentid, text.Replace("'", "''").ToUpper());
                DataTable table = dbGetDataTable(sql);

                if (table.Rows.Count == 0)
                {
                    DmsObject obj = CreateFolder();
                    obj.ParentID = parentid;
                    obj.ObjectType = a + 1;
                    obj.Short = (string)info.ShortList[a];
                    obj.UserID = m_userid;
                    // obj.ID is read right afterwards as the next parent, so the save has to
                    // assign it before returning.
                    obj.Update();
                    parentid = obj.ID;
                    parentguid = obj.GUID;
                }
                else
                {
                    parentid = (int)table.Rows[0]["objid"];
                    parentguid = parseGuid((string)table.Rows[0]["objguid"]);
                }

                info.IDList.Add(parentid);
                info.GUIDList.Add(parentguid);
            }
            return info;
        }

        /// <summary>
        /// Returns the cached connection, replacing it when it is missing, closed or broken. Only
        /// the "SQL" database type builds a new SqlConnection, using a SQL login when DBUser is set
        /// and Windows integrated security otherwise; for any other type nothing new is created.
        /// The setter stores a connection as given, and the getter keeps using it while it stays
        /// open.
        /// </summary>
        public IDbConnection Connection
        {
            get
            {
                string connstr = "";

                IDbConnection connection = m_connection;

                if (connection == null || connection.State == ConnectionState.Closed || connection.State == ConnectionState.Broken)
                {
                    if (connection != null)
                        connection.Dispose();
                    if (m_config.DBType == "SQL")
                    {
                        connstr = string.Format("Data Source={0};Initial Catalog={1};", m_config.DBHostName, m_config.ArcName);
                        if (m_config.DBUser != "")
                            connstr += string.Format("User Id={0}; Password={1}", m_config.DBUser, m_config.DBPass);
                        else
                            connstr += "Integrated Security=SSPI;";
                        Trace.TraceInformation("creating new System.Data.SqlClient.SqlConnection, Data Source:={0}, Initial Catalog:={1}", m_config.DBHostName, m_config.ArcName);
                        connection = new SqlConnection(connstr);
                        ((SqlConnection)connection).Open();
                        Trace.TraceInformation("commited SqlConnection::Open() without error");
                    }

                    m_connection = connection;
                }

                return m_connection;
            }
            set
            {
                m_connection = value;
            }
        }
        public EloConfiguration Config
        {
            get { return m_config; }
            set { m_config = value; }
        }

        public bool DeleteObject(int objectid)
        {
            return deleteObject(objectid);
        }
        /// <summary>
        /// The string is resolved through lookupID first, so it may be a numeric ID or the
        /// parenthesised GUID text.
        /// </summary>
        public bool DeleteObject(string objectid)
        {
            return deleteObject(lookupID(objectid));
        }
        /// <summary>
        /// Reads and writes a static member of EloGlobal, so setting it on one instance changes it
        /// for all of them; the path methods here use m_config.Delimiter instead.
        /// </summary>
        public String Delimiter
        {
            get { return EloGlobal.Delimiter; }
            set { EloGlobal.Delimiter = value; }
        }
        /// <summary>
        /// Creates and connects a native helper on first use, and again whenever the current one
        /// reports that it is disconnected. The result of Connect is not checked here, so callers
        /// that need a live helper test Connected, as CheckIn and CheckELOConnection do.
        /// </summary>
        public EloArchiveHelper ELOHelper
        {
            get
            {
                if (m_elohelper == null || m_elohelper.Connected == false)
                {
                    EloArchiveHelper eloh = new EloNativeHelper(m_config);
                    eloh.Connect();
                    m_elohelper = eloh;
                }
                return m_elohelper;
            }
        }
        public int FindFirstDocument(string fieldname, string value)
        {
            // A maskid of -1 means no restriction on the mask.
            return FindFirstDocument(fieldname, value, -1);
        }
        /// <summary>
        /// Returns the ID of an active document that has an index key with the given name, compared
        /// in lower case, and exactly the given value, optionally limited to one mask; returns 0
        /// when there is none. The query has no ORDER BY, so with several matches the database
        /// decides which one comes back.
        /// </summary>
        public int FindFirstDocument(string fieldname, string value, int maskid)
        {
            string sql = string.Format("SELECT objid FROM {0} a INNER JOIN {1} b ON parentid = objid " +
                    "WHERE objtype >= 254  AND LOWER(okeyname) = '{2}' AND okeydata = '{3}' AND objstatus = 0",
                    GetTableName(Tables.Objects), GetTableName(Tables.ObjKeys),
                    fieldname.ToLower().Replace("'", "''"), value.Replace("'", "''"));

            int result = 0;

            if (maskid != -1)
                sql += string.Format(" AND objmask = {0}", maskid);

            DataTable table = dbGetDataTable(sql);

            if (table.Rows.Count > 0)
                result = (int)table.Rows[0]["objid"];

            return result;
        }

        /// <summary>
        /// Both branches resolve the string the same way lookupID would; a GUID that matches
        /// nothing gives 0.
        /// </summary>
        public EloPathInformation GetArcPath(string objectid)
        {
            int id = 0;
            if (Utils.IsNumeric(objectid))
            {
                id = Convert.ToInt32(objectid);
            }
            else
            {
                id = lookupID(objectid);
            }
            return GetArcPath(id);
        }
        public EloPathInformation GetArcPath(int objectid)
        {
            return GetArcPath(objectid, false);
        }

        /// <summary>
        /// Climbs objparent links from the object up to the root, ID 1, collecting the name, ID and
        /// GUID of each level, then calls Reverse on the result. The starting object is included
        /// only when includelast is true, and the root itself is never collected. For object 30
        /// under 20 under 1, the collected IDs are 30 and 20 with includelast, and just 20 without
        /// it. Returns null when a row or a parent link is missing.
        /// </summary>
        public EloPathInformation GetArcPath(int baseobjectid, bool includelast)
        {
            EloPathInformation info = new EloPathInformation();
            info.Delimiter = m_config.Delimiter;
            int objid = baseobjectid;
            do
            {
                string sql = string.Format("SELECT objshort, objtype, objparent, objid, objguid  FROM {0} WHERE objid = {1}",
                    GetTableName(Tables.Objects), objid);
                DataTable table = dbGetDataTable(sql);

                if (table.Rows.Count > 0)
                {
                    DataRowEx row = (DataRowEx)table.Rows[0];
                    // The non-short-circuit | evaluates both sides, but the result is the same as
                    // a logical or.
                    if (baseobjectid != objid | includelast)
                    {
                        info.ShortList.Add(row["objshort"]);
                        info.IDList.Add(row["objid"]);
                        info.GUIDList.Add(parseGuid((string)row["objguid"]));
                    }
                    if (row["objparent"].Equals(DBNull.Value))
                        return null;
                    else
                        objid = (int)row["objparent"];
                }
                else
                {
                    return null;
                }
            } while (objid != 1); //last part of pathinformation is alwayas 1, avoid wrong paths in case of trash

            info.Reverse();
            return info;
        }
        /// <summary>
        /// Public access to dbGetDataTable; the query joins the current transaction like every
        /// internal read.
        /// </summary>
        public DataTable GetDataTable(string sql)
        {
            return dbGetDataTable(sql);
        }

        /// <summary>
        /// Fills in whichever of the two IDs is missing. A nonzero objectid supplies documentid
        /// from objdoc, with NULL becoming 0; otherwise objectid is looked up by documentid. The
        /// helper is asked for a file path only when documentid ends up positive. An empty string
        /// is returned when either connection check fails.
        /// </summary>
        public string GetDocumentPath(ref int objectid, ref int documentid)
        {
            string result = "";
            string sql = "";

            if (CheckConnection())
            {
                if (objectid != 0)
                {
                    sql = string.Format("SELECT objdoc As DocumentID FROM {0} WHERE objid = {1}", GetTableName(Tables.Objects), objectid);
                    DataTable otable = dbGetDataTable(sql);
                    if (otable.Rows.Count > 0)
                        documentid = Convert.IsDBNull(otable.Rows[0][0]) ? 0 : (int)otable.Rows[0][0];
                }
                else
                {
                    sql = string.Format("SELECT objid As ObjectID FROM {0} WHERE objdoc = {1}", GetTableName(Tables.Objects), documentid);
                    DataTable dtable = dbGetDataTable(sql);
                    if (dtable.Rows.Count > 0)
                        objectid = (int)dtable.Rows[0][0];
                }

                if (documentid > 0)
                {
                    result = ELOHelper.GetDocumentPath(documentid);
                }
            }

            return result;
        }
        public DataTable GetMaskNames()
        {
            // Columns are renamed Name, Number and Flags, and rows are ordered by mask number.
            string sql = string.Format("SELECT maskname As Name, maskno As Number,  maskflags As Flags FROM {0} ORDER BY maskno", GetTableName(Tables.DocMasks));

            DataTable result = GetDataTable(sql);
            return result;
        }
        public string GetMemoText(int objectid)
        {
            // Uses the same literal table name that GetTableName maps Objects to. Convert.ToString
            // turns a NULL memo into an empty string, and an unknown ID also gives an empty
            // string.
            string sql = "SELECT objdesc FROM objekte WHERE objid = " + objectid.ToString();
            DataTable table = dbGetDataTable(sql);
            if (table.Rows.Count > 0)
            {
                return Convert.ToString(table.Rows[0][0]);
            }
            else
                return "";
        }

        public EloObjectTable GetObjectTable(int parentid)
        {
            return GetObjectTable(parentid, EloEnumTypeFilter.All);
        }
        /// <summary>
        /// Lists the active children of a parent through its active relation rows, with the columns
        /// ObjectID, DocumentID, Type, Short and ChildCount, filtered by type and sorted by the
        /// parent's sort order. For Elements, the stored objchildcount is replaced by a subquery
        /// that counts only each child's non-document children, so a folder holding three documents
        /// and one subfolder shows ChildCount 1.
        /// </summary>
        public EloObjectTable GetObjectTable(int parentid, EloEnumTypeFilter typeFilter)
        {
            string sql = string.Format("SELECT objid As ObjectID, objdoc As DocumentID, " +
                " objtype As Type, objshort As Short, objchildcount As ChildCount FROM {0} " +
                " objtable INNER JOIN {1} reltable ON objectid = objid " +
                " WHERE reltable.parentid = {2} AND reltable.relstatus = 0 AND objtable.objstatus = 0",
                GetTableName(Tables.Objects), GetTableName(Tables.Relation), parentid);

            EloSortOrder order = GetSortOrder(parentid);

            if (typeFilter == EloEnumTypeFilter.Documents)
                sql += " AND objtype >= 254";
            else if (typeFilter == EloEnumTypeFilter.Elements)
            {
                sql += " AND objtype < 254";
                sql = sql.Replace("objchildcount", string.Format("(SELECT COUNT(objectid) FROM {0} rel1 "
                                    + "INNER JOIN {1} obj1 ON rel1.objectid = obj1.objid "
                                    + "WHERE objtype < 254 AND rel1.parentid = reltable.objectid)",
                                        GetTableName(Tables.Relation), GetTableName(Tables.Objects)));
            }


            // A sort order not listed here adds no ORDER BY, and the database decides the row
            // order.
            switch (order)
            {
                case EloSortOrder.Manual:
                    sql += " ORDER BY ordinal";
                    break;

                case EloSortOrder.Alphabetic:
                    sql += " ORDER BY objshort";
                    break;

                case EloSortOrder.IDate:
                    sql += " ORDER BY objidate";
                    break;

                case EloSortOrder.IDateReverse:
                    sql += " ORDER BY objidate DESC";
                    break;

                case EloSortOrder.XDate:
                    sql += " ORDER BY objxdate";
                    break;

                case EloSortOrder.XDateReverse:
                    sql += " ORDER BY objxdate DESC";
                    break;

                case EloSortOrder.AlphabeticReverse:
                    sql += " ORDER BY objshort DESC";
                    break;
            }

            DataTable data = dbGetDataTable(sql);

            return new EloObjectTable(data);
        }

        /// <summary>
        /// Decodes the sort setting from the object's flags, with NULL flags read as 0; the result
        /// is Manual when the object is missing or no tested flag is set. The tests run in a fixed
        /// order and each match overwrites the previous one, so when several match, the last one
        /// tested wins, and reordering the tests changes the outcome.
        /// </summary>
        public EloSortOrder GetSortOrder(int objectid)
        {
            string sql = string.Format("SELECT ISNULL(objflags,0) FROM {0} WHERE objid = {1}"
                    , GetTableName(Tables.Objects), objectid);

            DataTable table = dbGetDataTable(sql);
            EloSortOrder result = EloSortOrder.Manual;
            if (table.Rows.Count > 0)
            {
                EloSortOrder flags = (EloSortOrder)Convert.ToInt32(table.Rows[0][0]);

                if ((flags & EloSortOrder.Alphabetic) == EloSortOrder.Alphabetic)
                    result = EloSortOrder.Alphabetic;

                if ((flags & EloSortOrder.XDate) == EloSortOrder.XDate)
                    result = EloSortOrder.XDate;

                if ((flags & EloSortOrder.IDate) == EloSortOrder.IDate)
                    result = EloSortOrder.IDate;

                if ((flags & EloSortOrder.XDateReverse) == EloSortOrder.XDateReverse)
                    result = EloSortOrder.XDateReverse;

                if ((flags & EloSortOrder.IDateReverse) == EloSortOrder.IDateReverse)
                    result = EloSortOrder.IDateReverse;

                if ((flags & EloSortOrder.AlphabeticReverse) == EloSortOrder.AlphabeticReverse)
                    result = EloSortOrder.AlphabeticReverse;


            }

            return result;
        }

        /// <summary>
        /// Maps the table enum to the physical table name; a value not listed gives an empty
        /// string.
        /// </summary>
        public string GetTableName(Tables table)
        {
            string result = "";

            switch (table)
            {
                case Tables.DocHistory:
                    result = "dochistory";
                    break;
                case Tables.DocMasks:
                    result = "docmasks";
                    break;
                case Tables.MaskLines:
                    result = "masklines";
                    break;
                case Tables.Notes:
                    result = "haftnotiz";
                    break;
                case Tables.ObjChanges:
                    result = "objchanges";
                    break;
                case Tables.Objects:
                    result = "objekte";
                    break;
                case Tables.ObjKeys:
                    result = "objkeys";
                    break;
                case Tables.Relation:
                    result = "relation";
                    break;
                case Tables.ReplsetNames:
                    result = "replsetnames";
                    break;
                case Tables.Tasks:
                    result = "wiedervorlage";
                    break;
                case Tables.Version:
                    result = "version";
                    break;
                case Tables.Wordlist:
                    result = "wordlist";
                    break;
                case Tables.WorkflowTemplates:
                    result = "workflowtempl";
                    break;
                case Tables.WorkflowDocuments:
                    result = "workflowactivedoc";
                    break;
            }
            return result;
        }
        /// <summary>
        /// Uses the same delimiter rule as CreateStructure(string).
        /// </summary>
        public int LookupIndex(string arcpath)
        {
            string delim = "";

            if (arcpath.StartsWith(m_config.Delimiter))
                delim = m_config.Delimiter;
            else
                delim = arcpath.Substring(0, 1);
            return LookupIndex(EloPathInformation.FromArcPath(arcpath, delim));
        }
        /// <summary>
        /// Resolves a path to the ID of its last level by walking active relation rows down from
        /// the root, ID 1, without creating anything. Names must match objshort as the database
        /// compares them, without the UPPER used in CreateStructure. Returns -1 when any level is
        /// missing, leaving IDList and GUIDList with only the levels found, so for 'A/B/C' with no
        /// C they hold A and B. An empty path returns 1.
        /// </summary>
        public int LookupIndex(EloPathInformation info)
        {
            int parent = 1;                 // First element has always ParentID 1 (zero is the trash)
            int result = -1;
            int i = 0;
            info.IDList.Clear();
            info.GUIDList.Clear();

            for (i = 0; i < info.ShortList.Count; i++)
            {
                string text = (string)info.ShortList[i];
                string sql = string.Format("SELECT objid As ObjectID, objguid As ObjectGUID FROM {0} " +
                                "INNER JOIN {1} ON objid = objectid WHERE relstatus = 0 AND objstatus = 0 " +
                                "AND objshort = '{2}' AND parentid = {3}",
                                GetTableName(Tables.Objects), GetTableName(Tables.Relation),
                                    text.Replace("'", "''"), parent);
                DataTable table = dbGetDataTable(sql);

                if (table.Rows.Count > 0)
                {
                    DataRowEx row = (DataRowEx)table.Rows[0];
                    parent = (int)row["ObjectID"];
                    info.IDList.Add(parent);
                    info.GUIDList.Add(parseGuid((string)row["ObjectGUID"]));
                }
                else
                    break;
            }

            if (i == info.ShortList.Count)
                result = parent;

            return result;
        }

        /// <summary>
        /// Numeric text is returned as the number itself without checking that the mask exists, and
        /// an empty name gives 0. Any other name is trimmed and matched in lower case against
        /// maskname, giving -1 when it is unknown.
        /// </summary>
        public int LookupMaskName(string maskname)
        {
            if (Utils.IsNumeric(maskname))
            {
                return Convert.ToInt32(maskname);
            }
            else if (maskname == "")
            {
                return 0;
            }
            else
            {
                string sql = string.Format("SELECT maskno FROM {0} WHERE LOWER(maskname) = '{1}'",
                    GetTableName(Tables.DocMasks), maskname.ToLower().Trim().Replace("'", "''"));
                return (int)lookupSingleValue(sql, -1);
            }
        }

        /// <summary>
        /// Numeric text is turned into the mask's name; any other text is taken as a name already
        /// and returned unchanged.
        /// </summary>
        public string LookupMaskNumber(string number)
        {
            if (Utils.IsNumeric(number))
            {
                return LookupMaskNumber(Convert.ToInt32(number));
            }
            else
            {
                return number;
            }
        }

        /// <summary>
        /// Returns an empty string when no mask has that number.
        /// </summary>
        public string LookupMaskNumber(int number)
        {
            string sql = string.Format("SELECT maskname FROM {0} WHERE maskno = {1}", GetTableName(Tables.DocMasks), number);
            return (string)lookupSingleValue(sql, "");
        }

        /// <summary>
        /// Builds a DmsMask from the mask's header row and its line rows. Returns null when the
        /// mask number has no header row, and any line rows are then ignored.
        /// </summary>
        public DmsMask ReadMask(int maskid)
        {
            string sqlheader = string.Format("SELECT * FROM {0} WHERE maskno = {1}", GetTableName(Tables.DocMasks), maskid);
            string sqlmain = string.Format("SELECT * FROM {0} WHERE maskno = {1}", GetTableName(Tables.MaskLines), maskid);
            DmsMask mask = null;
            DataTable hdata = GetDataTable(sqlheader);
            DataTable mdata = GetDataTable(sqlmain);

            if (hdata.Rows.Count > 0)
            {
                DataRowEx hrow = (DataRowEx)hdata.Rows[0];
                mask = new DmsMask();
                mask.BarcodeInfo = (string)hrow.GetValue("maskbarcode", "");
                mask.Flags = (int)hrow.GetValue("maskflags", 0);
                mask.Key = (int)hrow.GetValue("maskkey", 0);
                mask.Index = (string)hrow.GetValue("maskindex", "");
                mask.LifeTime = (string)hrow.GetValue("lifetime", "");
                mask.Lock = (int)hrow.GetValue("masklock", 0);
                mask.Name = (string)hrow.GetValue("maskname", "");
                mask.Number = (int)hrow.GetValue("maskno", 0);
                mask.PositionInfo = (string)hrow.GetValue("maskposinfo", "");
                mask.TimeStamp = (string)new DmsTimestamp((string)hrow.GetValue("masktstamp", ""));
                mask.WorkflowID = (int)hrow.GetValue("maskflowid", 0);
                mask.Headers = (string)hrow.GetValue("masktext", "");

                for (int i = 0; i < mdata.Rows.Count; i++)
                {
                    DataRowEx mrow = (DataRowEx)mdata.Rows[i];
                    DmsMaskLine mline = new DmsMaskLine();
                    mline.DisplayName = (string)mrow.GetValue("linebez", "");
                    mline.Flags = (int)mrow.GetValue("lineflags", 0);
                    mline.Index = (int)mrow.GetValue("mlineno", 0);
                    mline.Max = (int)mrow.GetValue("linemax", 0);
                    mline.Min = (int)mrow.GetValue("linemin", 0);
                    mline.Name = (string)mrow.GetValue("linekey", "");
                    mline.Type = (int)mrow.GetValue("linetype", 0);
                    mask.MaskLines.Add(mline);
                }
            }

            return mask;
        }

        public IDmsObject ReadObject(int objectid)
        {
            return readObject(objectid);
        }

        /// <summary>
        /// The GUID is written in escapeGuid form to match how objguid is stored; returns null when
        /// nothing matches.
        /// </summary>
        public IDmsObject ReadObject(Guid objectguid)
        {
            string sql = string.Format("SELECT objid FROM {0} WHERE objguid = '{1}'", GetTableName(Tables.Objects),
                                escapeGuid(objectguid));

            DataTable data = dbGetDataTable(sql);

            if (data.Rows.Count > 0)
            {
                DataRowEx row = (DataRowEx)data.Rows[0];
                return ReadObject((int)row.GetValue("objid"));
            }
            return null;
        }

        /// <summary>
        /// Brackets and surrounding spaces are stripped; text that is still not a GUID makes the
        /// Guid constructor throw FormatException, unlike parseGuid.
        /// </summary>
        public IDmsObject ReadObject(string sguid)
        {
            sguid = sguid.Replace("(", "").Replace(")", "");
            sguid = sguid.Replace("{", "").Replace("}", "");
            sguid = sguid.Trim();

            return ReadObject(new Guid(sguid));
        }

        /// <summary>
        /// Writes one index value for an existing object through updateMetaKey, checked against the
        /// object's mask; an unknown object, or a field name its mask lacks, leaves the database
        /// unchanged.
        /// </summary>
        public void SetKeyVal(int objectid, string fieldname, string value)
        {
            string sql = string.Format("SELECT objmask FROM {0} WHERE objid = {1}", GetTableName(Tables.Objects), objectid);
            int maskno = (int)lookupSingleValue(sql, -1);
            if (maskno != -1)
            {
                DmsMetaKey key = new DmsMetaKey();
                DmsObject obj = new DmsObject();
                obj.DocType = Convert.ToString(maskno);
                obj.MetaInformation.Add(key);
                obj.ID = objectid;
                key.Name = fieldname;
                key.Value = value;

                updateMetaKey(key, obj);
            }
        }
        /// <summary>
        /// Renames one node of an active workflow and returns the number of rows changed. The
        /// command is run directly, outside m_transaction and without the reconnect retry of
        /// dbExecute.
        /// </summary>
        public int SetWorkflowText(int workflowid, int nodeid, string nodetext)
        {
            string sql = string.Format("UPDATE {0} SET wf_name = '{1}' WHERE wf_flowid = {2} AND  wf_nodeid = {3}",
                GetTableName(Tables.WorkflowDocuments), nodetext.Replace("'", "''"), workflowid, nodeid);
            IDbCommand cmd = Connection.CreateCommand();
            cmd.CommandText = sql;
            return cmd.ExecuteNonQuery();
        }

        public string StoreDocument(string docFileName, string sigFileName, string shortName, string memoText, DateTime insertDate, DateTime externalDate, string keywordingFormName, string[] keywordingFormIndexes, string[] keywordingFormValues, string parentGuid, string aclItems)
        {
            return "";
        }

        /// <summary>
        /// Creates a workflow for an object from a template by copying every template node row into
        /// the active-workflow table under a newly allocated flow ID, in one transaction. Node 1 is
        /// marked as the next step, and nodes 0 and 1 are activated today; node 0 also gets today
        /// as its terminate date, while other nodes keep -1 for both. Returns the new flow ID, or 0
        /// when the template name is unknown; failures roll back and rethrow.
        /// </summary>
        public int StartWorkflow(int objectid, string workflowname, string template)
        {
            int workflowid = 0;
            string sql = string.Format("SELECT * FROM {0} WHERE wf_flow_name = '{1}'", GetTableName(Tables.WorkflowTemplates), template.Replace("'", "''"));
            DataTable tmptable = dbGetDataTable(sql);
            DataTable docs = null;

            if (tmptable.Rows.Count > 0)
            {
                try
                {
                    m_transaction = Connection.BeginTransaction();

                    int newflowid = dbGetNextID(Tables.WorkflowDocuments);
                    // No row has the new ID yet, so this query only supplies an empty table with
                    // the right columns and an adapter to insert through.
                    sql = string.Format("SELECT * FROM {0} WHERE wf_flowid = {1}", GetTableName(Tables.WorkflowDocuments), newflowid);
                    docs = dbGetDataTable(sql);

                    foreach (DataRow tmprow in tmptable.Rows)
                    {
                        DataRowEx row = (DataRowEx)docs.NewRow();
                        // Columns are copied by name, so every template column must also exist in
                        // the active table, or the row indexer throws.
                        foreach (DataColumn col in tmprow.Table.Columns)
                            row[col.ColumnName] = tmprow[col.ColumnName];

                        int wfnodeid = (int)row["wf_nodeid"];

                        row["wf_eloobjid"] = objectid;
                        row["wf_flowid"] = newflowid;
                        row["wf_locked_owner"] = -1;
                        row["wf_in_use_date"] = -1;
                        row["wf_completion_date"] = -1;
                        row["wf_is_next"] = (wfnodeid == 1) ? 1 : 0;
                        row["wf_terminate"] = (wfnodeid == 0) ? getELODate(DateTime.Now) : -1;
                        row["wf_activate"] = (wfnodeid < 2) ? getELODate(DateTime.Now) : -1;
                        row["wf_flow_name"] = workflowname;
                        row["wf_duedate"] = 0;
                        docs.Rows.Add(row);

                    }

                    dbUpdate(docs);

                    m_transaction.Commit();
                    m_transaction = null;

                    workflowid = newflowid;

                }
                catch (Exception)
                {
                    if (m_transaction != null)
                        m_transaction.Rollback();
                    m_transaction = null;
                    throw;
                }
            }

            return workflowid;
        }
        /// <summary>
        /// Dispatches a save by runtime type. A DmsObject, including a DmsDocument, goes to
        /// updateFSEntry and returns its result; relations and notes are upserted and return true;
        /// any other type is not written but still returns true.
        /// </summary>
        public bool Update(DmsBaseObject obj)
        {
            if (obj is DmsObject)
                return updateFSEntry((DmsObject)obj);

            if (obj is DmsRelation)
                updateRelation((DmsRelation)obj);
            else if (obj is DmsNote)
                updateNote((DmsNote)obj);

            return true;
        }

        public System.Drawing.Bitmap GetIconBitmap()
        {
            throw new NotImplementedException();
        }
        public Stream GetIconBitmapStream()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Author ID that CheckIn and CreateStructure use by default.
        /// </summary>
        public int UserID
        {
            get { return m_userid; }
            set { m_userid = value;}
        }
            #endregion
        }
    }

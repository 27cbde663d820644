/*
 * Builds and fills one set of SQL Server reporting tables per document code: DOC_<code>,
 * DOC_<code>_ANNEX and DOC_<code>_HISTORY. Creating a table first issues a CREATE TABLE with fixed
 * columns, then adds one column for each DOCVALSETUP row of that code, using that row's declared
 * type; history tables also get ranking and aggregate columns. Filling runs in order: AddDocuments
 * replaces header rows from TRANSDOCS, UpdateRegisterItems copies client attributes from CLIENTS,
 * and AddValues sets each value column from SingleActDocValue or DOCSDETAILS, as
 * flxDocTableFieldType classifies it. All SQL is built as text and run through the shared
 * PelraniaBdvr helper, with names and literals escaped by SqlText and SqlName, while caller
 * where-clauses are spliced in verbatim.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;



namespace BriviTec
{
    /// <summary>
    /// The flxDocTables class perform PelraNia Document Tabling routine.
    /// </summary>
    public class FlxDocumentsTables
    {
        /// <summary>
        /// Shared helper through which every statement and lookup in this class runs; both
        /// constructors build it from the same connection string and user id.
        /// </summary>
        PelraniaBdvr _bdvr;
        /// <summary>
        /// Also used directly to open the SqlConnection objects in the value, create and pivot
        /// methods.
        /// </summary>
        string _PelraNiaConnectionString = "";
        
        string _WebUserId = "";
        
        /// <summary>
        /// Overwritten by both constructors, so this initial value only matters if the parameter is
        /// passed as null.
        /// </summary>
        string _PelraNiaUserId = "STANDARD";

        string _PelraNiaAPIToken = "";
       
        
        #region FlxClassInitiation 

        /// <summary>
        /// Sets up the shared helper; the web user id and API token keep their empty-string field
        /// defaults.
        /// </summary>
        public FlxDocumentsTables(string PelraNiaConnectionString, string PelraNiaUserId = "STANDARD")
        {
            _PelraNiaConnectionString = PelraNiaConnectionString;
            _PelraNiaUserId = PelraNiaUserId;
            _bdvr = new PelraniaBdvr(PelraNiaConnectionString, PelraNiaUserId);
           
        }

         /// <summary>
         /// Same as the shorter constructor, but also stores the web user id and API token, which
         /// may be null here.
         /// </summary>
         public FlxDocumentsTables(string PelraNiaConnectionString, string PelraNiaUserId = "STANDARD", string WebUserId = null, string PelraNiaAPIToken=null)
        {
            _PelraNiaConnectionString = PelraNiaConnectionString;
            _PelraNiaUserId = PelraNiaUserId;
            _WebUserId = WebUserId;
            _PelraNiaAPIToken = PelraNiaAPIToken;
            _bdvr = new PelraniaBdvr(PelraNiaConnectionString, PelraNiaUserId);
        }
       
        #endregion

        #region Methods

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, for example it's
        /// becomes it''s; null stays null and adds nothing when concatenated.
        /// </summary>
        static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Doubles closing brackets so the value can sit inside a [...] identifier, for example a]b
        /// becomes a]]b.
        /// </summary>
        static string SqlName(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }

        /// <summary>
        /// Classifies a value name by its VALDATATYPE in DOCVALSETUP, testing text, then date, then
        /// number, with the first match winning. Each test succeeds only when the lookup returns
        /// the field name itself, meaning a setup row with that code and name has a type matching
        /// the patterns. Types matching none of them, such as INT, BIT or BIGINT, and names with no
        /// setup row, fall through to TransDocs_Field, so AddValues fills no column for them.
        /// </summary>
        public flxDocTableFieldTypes flxDocTableFieldType(string DocumentCode,string FieldName)
        {
            flxDocTableFieldTypes result;
            // NUMERIC% and DECIMAL% cover precision forms such as NUMERIC(18,2); LIKE with no
            // wildcard, as for FLOAT, is an exact match.
            string AmountsConditions = "(DOCCODE='" + SqlText(DocumentCode) + "' AND VALUENAME='" + SqlText(FieldName) + "') AND ((VALDATATYPE LIKE 'FLOAT') OR (VALDATATYPE LIKE 'CURRENCY') OR (VALDATATYPE LIKE 'MONEY') OR (VALDATATYPE LIKE 'NUMERIC%')OR (VALDATATYPE LIKE 'DECIMAL%'))";
            string TextConditions = "(DOCCODE='" + SqlText(DocumentCode) + "' AND VALUENAME='" + SqlText(FieldName) + "') AND ((VALDATATYPE LIKE 'NVARCHAR(300)') OR (VALDATATYPE LIKE 'NVARCHAR%') OR (VALDATATYPE LIKE 'VAR%') OR (VALDATATYPE LIKE 'CHAR%'))";
            // %TIME% also catches types such as SMALLDATETIME and TIME.
            string DateConditions = "(DOCCODE='" + SqlText(DocumentCode) + "' AND VALUENAME='" + SqlText(FieldName) + "') AND ((VALDATATYPE LIKE 'DATETIME') OR (VALDATATYPE LIKE 'DATETIME%') OR (VALDATATYPE LIKE 'DATE%') OR (VALDATATYPE LIKE '%TIME%'))";
            
            if (_bdvr.FindvalueText("VALUENAME", "DOCVALSETUP", TextConditions) == FieldName)
            {
                result = flxDocTableFieldTypes.VAlue_Field_Text;
            }

            else if (_bdvr.FindvalueText("VALUENAME", "DOCVALSETUP", DateConditions) == FieldName)
            {
                result = flxDocTableFieldTypes.Value_Field_Date;
            }
            else if (_bdvr.FindvalueText("VALUENAME", "DOCVALSETUP", AmountsConditions) == FieldName)
            {

                result = flxDocTableFieldTypes.Value_Field_Number;
            }
            else
            {

                result = flxDocTableFieldTypes.TransDocs_Field; 
            } 
                    
            return result;
        }

        public string FlxValueNameFieldDataType(string DocumentCode, string FieldName)
        {
            // Returns the raw VALDATATYPE text, for example NVARCHAR(100), for one value name of
            // one document code.
            return _bdvr.FindvalueText("VALDATATYPE", "DOCVALSETUP", "(DOCCODE='" + SqlText(DocumentCode) + "' AND VALUENAME='" + SqlText(FieldName) + "')");
        }


       

        /// <summary>
        /// Creates the fixed-column table for the requested kind, with the kind choosing the name
        /// suffix. The main table has an identity ID and DOCNO as primary key. The annex has no ID
        /// and keeps COUNTER as INT, adding AUTHORISED and APPROVED columns. The history table has
        /// ID as a plain nullable INT and no primary key, so one DOCNO may repeat there. Any other
        /// enum value creates nothing. Value columns are added afterwards by
        /// flxDocTable_Create_ValueFields.
        /// </summary>
        void flxDocTable_Create_DocFields(string myDocument,flxDocTableTypes mydocTableType)
        {
            if (mydocTableType == flxDocTableTypes.Doc_Table_Type)
            {             
            _bdvr.BDVRCommandExecution("CREATE TABLE [DOC_" + SqlName(myDocument) + "](ID INT IDENTITY(1,1) NOT NULL, DOCNO NVARCHAR(50) NOT NULL, CLIENTCODE NVARCHAR(50) NULL, NAME NVARCHAR(50) NULL, DOCCODE NVARCHAR(50) NULL, YEARCODE NVARCHAR(20) NULL, QUARTERCODE NVARCHAR(20) NULL, MONTHCODE NVARCHAR(20) NULL, WEEKCODE NVARCHAR(20) NULL, DATE DATETIME NULL, PARTICULARS NVARCHAR(200) NULL, PROCESSEDBY NVARCHAR(50) NULL, INTREF NVARCHAR(50) NULL, EXTREF NVARCHAR(50) NULL, OTHERREF NVARCHAR(50) NULL, PROCESSEDDATE DATETIME NULL, BATCH NVARCHAR(20) NULL, COUNTER FLOAT NULL,CREDITPERIOD INT NULL, GLSTATUS NVARCHAR(20) NULL, STATUS NVARCHAR(50) NULL,CLIENTTYPEID NVARCHAR(50) NULL,TYPE NVARCHAR(50) NULL, CLIENTREF1 NVARCHAR(50) NULL, CLIENTREF2 NVARCHAR(50) NULL, CLIENTREF3 NVARCHAR(50) NULL, CLIENTREF4 NVARCHAR(50) NULL, CLIENTREF5 NVARCHAR(50) NULL PRIMARY KEY (DOCNO))");
            
            }
            else if (mydocTableType == flxDocTableTypes.Doc_Annex_Type)
            {
                _bdvr.BDVRCommandExecution("CREATE TABLE [DOC_" + SqlName(myDocument) + "_ANNEX] (YEARCODE NVARCHAR(20) NULL, QUARTERCODE NVARCHAR(20) NULL, MONTHCODE NVARCHAR(20) NULL, WEEKCODE NVARCHAR(20) NULL, DOCCODE NVARCHAR(50) NULL, DATE DATETIME NULL, DOCNO NVARCHAR(50) NOT NULL, CLIENTCODE NVARCHAR(50) NULL, NAME NVARCHAR(50) NULL, INTREF NVARCHAR(50) NULL, EXTREF NVARCHAR(50) NULL, OTHERREF NVARCHAR(50) NULL, PARTICULARS NVARCHAR(200) NULL, PROCESSEDBY NVARCHAR(50) NULL, AUTHORISEDBY NVARCHAR(50) NULL, APPROVEDBY NVARCHAR(50) NULL, PROCESSEDDATE DATETIME NULL, AUTHORISEDDATE DATETIME NULL, APPROVEDDATE DATETIME NULL,CREDITPERIOD INT NULL, BATCH NVARCHAR(20) NULL,STATUS NVARCHAR(50) NULL,GLSTATUS NVARCHAR(20) NULL, CLIENTREF1 NVARCHAR(50) NULL,CLIENTREF2 NVARCHAR(50) NULL, CLIENTREF3 NVARCHAR(50) NULL,CLIENTREF4 NVARCHAR(50) NULL, CLIENTREF5 NVARCHAR(50) NULL,COUNTER INT NULL PRIMARY KEY (DOCNO))");
            }
            else if (mydocTableType == flxDocTableTypes.Doc_History_Type)
            {
                _bdvr.BDVRCommandExecution("CREATE TABLE [DOC_" + SqlName(myDocument) + "_HISTORY](ID INT NULL, DOCNO NVARCHAR(50) NOT NULL, CLIENTCODE NVARCHAR(50) NULL, NAME NVARCHAR(50) NULL, DOCCODE NVARCHAR(50) NULL, YEARCODE NVARCHAR(20) NULL, QUARTERCODE NVARCHAR(20) NULL, MONTHCODE NVARCHAR(20) NULL, WEEKCODE NVARCHAR(20) NULL, DATE DATETIME NULL, PARTICULARS NVARCHAR(200) NULL, PROCESSEDBY NVARCHAR(50) NULL, INTREF NVARCHAR(50) NULL, EXTREF NVARCHAR(50) NULL, OTHERREF NVARCHAR(50) NULL, PROCESSEDDATE DATETIME NULL, BATCH NVARCHAR(20) NULL, COUNTER FLOAT NULL,CREDITPERIOD INT NULL, GLSTATUS NVARCHAR(20) NULL, STATUS NVARCHAR(50) NULL,CLIENTTYPEID NVARCHAR(50) NULL,TYPE NVARCHAR(50) NULL, CLIENTREF1 NVARCHAR(50) NULL, CLIENTREF2 NVARCHAR(50) NULL, CLIENTREF3 NVARCHAR(50) NULL, CLIENTREF4 NVARCHAR(50) NULL, CLIENTREF5 NVARCHAR(50) NULL )");
            }
        }

        /// <summary>
        /// Adds one column per DOCVALSETUP row of the document code to the table chosen by
        /// mydocTableType, named by VALUENAME and typed by the VALDATATYPE text as stored. The
        /// table must already exist, so this runs after flxDocTable_Create_DocFields. A value name
        /// equal to a fixed column, such as DOCNO or ID, makes that ALTER fail in SQL Server,
        /// because the column already exists.
        /// </summary>
        void flxDocTable_Create_ValueFields(string myDocument, flxDocTableTypes mydocTableType)
        {
            using SqlConnection conn = new SqlConnection(_PelraNiaConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            string docsetups = "SELECT VALUENAME,VALDATATYPE FROM DOCVALSETUP WHERE DOCCODE='" + SqlText(myDocument) + "'";
            using System.Data.Common.DbDataReader DocSetupsReader = _bdvr.FlxDbDataReader(docsetups);
            // With no setup rows for the code, the table keeps only its fixed columns.
            if (DocSetupsReader.HasRows)
            {
                while (DocSetupsReader.Read())
                {
                    if (mydocTableType == flxDocTableTypes.Doc_History_Type)
                    {
                        // VALDATATYPE goes in unescaped as the type declaration, so it must be
                        // valid SQL Server type text such as DECIMAL(18,2).
                        _bdvr.BDVRCommandExecution("ALTER TABLE [DOC_" + SqlName(myDocument) + "_HISTORY] ADD [" + SqlName((string)DocSetupsReader.GetValue(DocSetupsReader.GetOrdinal("VALUENAME"))) + "]  " + (string)DocSetupsReader.GetValue(DocSetupsReader.GetOrdinal("VALDATATYPE")));
                    }
                    if (mydocTableType == flxDocTableTypes.Doc_Annex_Type)
                    {
                        _bdvr.BDVRCommandExecution("ALTER TABLE [DOC_" + SqlName(myDocument) + "_ANNEX] ADD [" + SqlName((string)DocSetupsReader.GetValue(DocSetupsReader.GetOrdinal("VALUENAME"))) + "]  " + (string)DocSetupsReader.GetValue(DocSetupsReader.GetOrdinal("VALDATATYPE")));
                    }
                    if (mydocTableType == flxDocTableTypes.Doc_Table_Type)
                    {
                        _bdvr.BDVRCommandExecution("ALTER TABLE [DOC_" + SqlName(myDocument) + "] ADD [" + SqlName((string)DocSetupsReader.GetValue(DocSetupsReader.GetOrdinal("VALUENAME"))) + "]  " + (string)DocSetupsReader.GetValue(DocSetupsReader.GetOrdinal("VALDATATYPE")));
                    }                    
                }
            }
        }

        /// <summary>
        /// Adds the ranking and aggregate columns used in reporting to an existing history table.
        /// It runs after the value columns are added, so a value name equal to one of these, such
        /// as RANK, makes the matching ALTER here fail.
        /// </summary>
        void flxDocTable_Create_HistoryFields(string myDocument)
        {
            //Additional Fields for RulesReporting
            string historyTable = "[DOC_" + SqlName(myDocument) + "_HISTORY]";
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD RANKCODE NVARCHAR(50)");
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD RANK BIGINT");
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD OUTOF BIGINT");
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD AGGREGATE_VALUE FLOAT");
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD AGGREGATE_VALUE2 FLOAT");
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD N_ITEMS FLOAT");
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD MAX_VALUES FLOAT");
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD MAX_VALUES2 FLOAT");
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD MIN_VALUES FLOAT");
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD MIN_VALUES2 FLOAT");
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD AVG_VALUES FLOAT");
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD AVG_VALUES2 FLOAT");
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD RANK_AVERAGE FLOAT");
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD RANK_AVERAGE2 FLOAT");
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD RANK_DESCRIPTION NVARCHAR(100)");
            // Gives every history row a distinct number, since ID there is a plain nullable INT
            // and DOCNO is not unique.
            _bdvr.BDVRCommandExecution("ALTER TABLE " + historyTable + " ADD RECORDPK INT IDENTITY(1,1)");
        }
        
        /// <summary>
        /// Creates DOC_&lt;code&gt; with its fixed columns, then one column per value defined for
        /// the code. It must run once before AddDocuments, UpdateRegisterItems and AddValues use
        /// the table.
        /// </summary>
        public void FlxDocTable_Create_DocTable(string ForDocumentCode)
        {
            flxDocTable_Create_DocFields(ForDocumentCode,flxDocTableTypes.Doc_Table_Type);
            flxDocTable_Create_ValueFields(ForDocumentCode, flxDocTableTypes.Doc_Table_Type);
        }

        /// <summary>
        /// Creates DOC_&lt;code&gt;_HISTORY in three steps that must keep this order: fixed
        /// columns, value columns, then ranking columns, each step altering what the previous one
        /// created.
        /// </summary>
        public void FlxDocTable_Create_DocTable_History(string ForDocumentCode)
        {
            flxDocTable_Create_DocFields(ForDocumentCode,flxDocTableTypes.Doc_History_Type);
            flxDocTable_Create_ValueFields(ForDocumentCode, flxDocTableTypes.Doc_History_Type);
            flxDocTable_Create_HistoryFields(ForDocumentCode);
        }
        /// <summary>
        /// Creates DOC_&lt;code&gt;_ANNEX with its fixed columns followed by one column per value
        /// defined for the code.
        /// </summary>
        public void FlxDocTable_Create_DocTable_Annex(string ForDocumentCode)
        {
            flxDocTable_Create_DocFields(ForDocumentCode, flxDocTableTypes.Doc_Annex_Type);
            flxDocTable_Create_ValueFields(ForDocumentCode, flxDocTableTypes.Doc_Annex_Type);
        }              

        /// <summary>
        /// This method drops any existing table specified as a parameter.
        /// </summary>
        /// <param name="dropTableName"></param>
        public void FlxDropAnyTable(string dropTableName)
        {
            // The name is bracket-escaped for the identifier, then quote-escaped as well because
            // it also sits inside the N'...' literal given to OBJECT_ID. Only user tables (type U)
            // are checked, so a missing name or a view of that name does nothing. A dotted name
            // such as dbo.X becomes the single identifier [dbo.X], not a schema and a table.
            string sql = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[" + SqlText(SqlName(dropTableName)) + "]') AND type in (N'U'))" + "  DROP TABLE [" + SqlName(dropTableName) + "]";
            _bdvr.BDVRCommandExecution(sql);
        }

        /// <summary>
        /// This method truncates any existing table specified as a parameter.
        /// </summary>
        /// <param name="dropTableName"></param>
        public void TruncateAnyTable(string dropTableName)
        {
            // Same existence check as FlxDropAnyTable; TRUNCATE removes every row and resets an
            // identity column to its seed.
            string sql = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[" + SqlText(SqlName(dropTableName)) + "]') AND type in (N'U'))" + "  TRUNCATE TABLE [" + SqlName(dropTableName) + "]";
            _bdvr.BDVRCommandExecution(sql);
        }

        /// <summary>
        /// Deletes the rows of DOC_&lt;code&gt; matching the clause, then copies the TRANSDOCS rows
        /// matching the same clause. The clause is applied unqualified to both tables, so it must
        /// use columns both share, for example BATCH='B1'. It is inserted verbatim, so any quotes
        /// inside it must already be escaped. Because DOCNO is the primary key, copying a DOCNO
        /// that is still present outside the clause fails the insert.
        /// </summary>
        public void FlxDocTable_AddDocuments(string SelDocCode, string BdvrWhereClause = "Example BATCH='XXX'")
        {
            string DocTableName = "[Doc_" + SqlName(SelDocCode) + "]";
            //Clear the rows matching the condition from the Table.
            _bdvr.BDVRCommandExecution("DELETE FROM  " + DocTableName + " WHERE " + BdvrWhereClause);
                       
            // Columns map by position to the SELECT list; COUNTER is set to 1 for each row, and
            // NAME, STATUS, CLIENTTYPEID, TYPE and the value columns stay null until the later
            // steps fill them.
            string MyDataTransferQuery = "INSERT INTO " + DocTableName + " (DOCNO,BATCH,YEARCODE,QUARTERCODE,MONTHCODE,WEEKCODE,CLIENTCODE,DATE,PARTICULARS,PROCESSEDBY,PROCESSEDDATE,COUNTER,INTREF,EXTREF,OTHERREF, CLIENTREF1,CLIENTREF2,CLIENTREF3,CLIENTREF4,CLIENTREF5,GLSTATUS,DOCCODE) SELECT DOCNO,BATCH,YEARCODE,QUARTERCODE,MONTHCODE,WEEKCODE,CLIENTCODE,DATE,PARTICULARS,PROCESSEDBY,PROCESSEDDATE,1 AS COUNTER,INTREF,EXTREF,OTHERREF, CLIENTREF1,CLIENTREF2,CLIENTREF3,CLIENTREF4,CLIENTREF5,GLSTATUS,DOCCODE FROM TRANSDOCS  WHERE " + BdvrWhereClause + "";
            _bdvr.BDVRCommandExecution(MyDataTransferQuery);
        }

        /// <summary>
        /// Copies NAME, STATUS, CLIENTTYPEID and TYPE from CLIENTS by CLIENTCODE into every row of
        /// DOC_&lt;code&gt;, not only the rows just added. Rows with no matching client keep their
        /// current values. If CLIENTS holds several rows for one code, UPDATE ... FROM takes any
        /// one of them.
        /// </summary>
        public void FlxDocTable_UpdateRegisterItems(string SelDocCode)
        {
            string myDocTable = "[Doc_" + SqlName(SelDocCode) + "]";
                
            _bdvr.BDVRCommandExecution("UPDATE " + myDocTable + " SET NAME = CLIENTS.NAME FROM CLIENTS WHERE " + myDocTable + ".CLIENTCODE = CLIENTS.CLIENTCODE");
            _bdvr.BDVRCommandExecution("UPDATE " + myDocTable + " SET STATUS = CLIENTS.STATUS FROM CLIENTS WHERE " + myDocTable + ".CLIENTCODE = CLIENTS.CLIENTCODE");
            _bdvr.BDVRCommandExecution("UPDATE " + myDocTable + " SET CLIENTTYPEID = CLIENTS.CLIENTTYPEID FROM CLIENTS WHERE " + myDocTable + ".CLIENTCODE = CLIENTS.CLIENTCODE");
            _bdvr.BDVRCommandExecution("UPDATE " + myDocTable + " SET TYPE = CLIENTS.TYPE FROM CLIENTS WHERE " + myDocTable + ".CLIENTCODE = CLIENTS.CLIENTCODE");
        }

        /// <summary>
        /// Same delete-then-copy as FlxDocTable_AddDocuments, but into the history table, which has
        /// no key on DOCNO, so reloading overlapping documents under a different clause adds
        /// duplicates. ID is left null here.
        /// </summary>
        public void FlxDocTable_AddDocuments_History(string SelDocCode, string BdvrWhereClause = "Example BATCH='XXX'")
        {
            string DocTableName = "[Doc_" + SqlName(SelDocCode) + "_History]";

            //Clear the rows matching the condition from the Table.
            _bdvr.BDVRCommandExecution("DELETE FROM  " + DocTableName + " WHERE " + BdvrWhereClause);

            string MyDataTransferQuery = "INSERT INTO " + DocTableName + " (DOCNO,BATCH,YEARCODE,QUARTERCODE,MONTHCODE,WEEKCODE,CLIENTCODE,DATE,PARTICULARS,PROCESSEDBY,PROCESSEDDATE,COUNTER,INTREF,EXTREF,OTHERREF, CLIENTREF1,CLIENTREF2,CLIENTREF3,CLIENTREF4,CLIENTREF5,GLSTATUS,DOCCODE) SELECT DOCNO,BATCH,YEARCODE,QUARTERCODE,MONTHCODE,WEEKCODE,CLIENTCODE,DATE,PARTICULARS,PROCESSEDBY,PROCESSEDDATE,1 AS COUNTER,INTREF,EXTREF,OTHERREF, CLIENTREF1,CLIENTREF2,CLIENTREF3,CLIENTREF4,CLIENTREF5,GLSTATUS,DOCCODE FROM TRANSDOCS  WHERE " + BdvrWhereClause + "";
            _bdvr.BDVRCommandExecution(MyDataTransferQuery);
        }

        /// <summary>
        /// Same client copy as FlxDocTable_UpdateRegisterItems, applied to every row of the history
        /// table.
        /// </summary>
        public void FlxDocTable_AddDocuments_History_UpdateRegisterItems(string SelDocCode)
        {
            string myDocTable = "[Doc_" + SqlName(SelDocCode) + "_History]";

            _bdvr.BDVRCommandExecution("UPDATE " + myDocTable + " SET NAME = CLIENTS.NAME FROM CLIENTS WHERE " + myDocTable + ".CLIENTCODE = CLIENTS.CLIENTCODE");
            _bdvr.BDVRCommandExecution("UPDATE " + myDocTable + " SET STATUS = CLIENTS.STATUS FROM CLIENTS WHERE " + myDocTable + ".CLIENTCODE = CLIENTS.CLIENTCODE");
            _bdvr.BDVRCommandExecution("UPDATE " + myDocTable + " SET CLIENTTYPEID = CLIENTS.CLIENTTYPEID FROM CLIENTS WHERE " + myDocTable + ".CLIENTCODE = CLIENTS.CLIENTCODE");
            _bdvr.BDVRCommandExecution("UPDATE " + myDocTable + " SET TYPE = CLIENTS.TYPE FROM CLIENTS WHERE " + myDocTable + ".CLIENTCODE = CLIENTS.CLIENTCODE");
        }
        

        /// <summary>
        /// Fills each value column of DOC_&lt;code&gt; for the rows selected by the clause, which
        /// must qualify columns with the table name because the UPDATE also joins a detail table.
        /// Numbers come from SingleActDocValue.BALANCE, and text and dates come from
        /// DOCSDETAILS.VALUETEXT or VALUEDATE, matched on DOCNO and value name. The UPDATE only
        /// touches existing rows, so FlxDocTable_AddDocuments must run first. Failures for one
        /// value are recorded and the loop moves on, and the returned text reports the outcome.
        /// </summary>
        public string FlxDocTable_AddValues(string SelDocCode, string DocTableWhereClause = "Example DOC_DOCCODE.BATCH=<xx>")
        {
            
            string myDocTable = "[Doc_" + SqlName(SelDocCode) + "]";


            string myCommand = "";            
            string myResult = "no final result";
            // Collects one message per failing value, each followed by a space.
            string myErrors = "";

            //Set Connection to pelraNia Compliant Database.
            using SqlConnection conn = new SqlConnection(_PelraNiaConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            
            string docsetups = "SELECT VALUENAME FROM DOCVALSETUP WHERE DOCCODE='" + SqlText(SelDocCode) + "'";
            using System.Data.Common.DbDataReader DocSetupsReader = _bdvr.FlxDbDataReader(docsetups);
            
            if (DocSetupsReader.HasRows)
            {
                while (DocSetupsReader.Read())
                {
                    try
                    {
                        myCommand = "";
                        string s = (string)DocSetupsReader.GetValue(DocSetupsReader.GetOrdinal("VALUENAME"));
                        // Skips a value named id in any case, because the main table's ID is an
                        // identity column that SQL Server will not update.
                        if (s.ToLower() != "id")
                        {

                            // Only one classification can match, so at most one command is built
                            // per value; TransDocs_Field values leave myCommand empty.
                            if (flxDocTableFieldType(SelDocCode, s) == flxDocTableFieldTypes.Value_Field_Number)
                            {
                                // Rows with no matching detail row keep their current value, null
                                // after creation; if several detail rows match one DOCNO, any one
                                // of them is used.
                                myCommand = " UPDATE " + myDocTable + " SET [" + SqlName(s) + "]=SingleActDocValue.BALANCE FROM SingleActDocValue WHERE (SingleActDocValue.VALUENAME ='" + SqlText(s) + "' AND SingleActDocValue.DOCNO=" + myDocTable + ".DOCNO) AND " + DocTableWhereClause + ";";
                            }
                            if (flxDocTableFieldType(SelDocCode, s) == flxDocTableFieldTypes.VAlue_Field_Text)
                            {                                                      
                                myCommand = " UPDATE " + myDocTable + " SET [" + SqlName(s) + "]=VALUETEXT FROM DOCSDETAILS WHERE (DOCSDETAILS.VALUENAME ='" + SqlText(s) + "' AND DOCSDETAILS.DOCNO=" + myDocTable + ".DOCNO) AND " + DocTableWhereClause + ";";
                            }
                            if (flxDocTableFieldType(SelDocCode, s) == flxDocTableFieldTypes.Value_Field_Date)
                            {
                                myCommand = " UPDATE " + myDocTable + " SET [" + SqlName(s) + "]=VALUEDATE FROM DOCSDETAILS WHERE (DOCSDETAILS.VALUENAME ='" + SqlText(s) + "' AND DOCSDETAILS.DOCNO=" + myDocTable + ".DOCNO) AND " + DocTableWhereClause + ";";
                            }
                        }
                        // An empty command counts as success. Any return text other than Process
                        // Completed is recorded as an error, so two failing values give "Not all
                        // values were updated: msg1 msg2 ".
                        string executed = myCommand == "" ? "Process Completed" : _bdvr.BDVRCommandExecution(myCommand);
                        myErrors += executed == "Process Completed" ? "" : executed + " ";
                    }
                    catch (Exception ex)
                    {
                       // An exception, for example a non-string VALUENAME failing the cast, is
                       // recorded and the loop continues with the next value.
                       System.Console.WriteLine( ex.Message);                      
                       myErrors += ex.Message + " ";
                    }
                }
                myResult = myErrors == "" ? "All values were updated" : "Not all values were updated: " + myErrors;
            }
            else
            {
                // Reached when the document code has no DOCVALSETUP rows, so no columns exist to
                // fill.
                myResult = "There were no values to update";
            }
            return myResult;
        }


        /// <summary>
        /// Same flow as FlxDocTable_AddValues against DOC_&lt;code&gt;_History. Here the execute
        /// step sits inside the id check, which gives the same result, since the id case builds no
        /// command either way.
        /// </summary>
        public string FlxDocTable_AddValues_History(string SelDocCode, string DocTableWhereClause = "Example DOC_DOCCODE.BATCH=<xx>")
        {
            string myDocTable = "[Doc_" + SqlName(SelDocCode) + "_History]";


            string myCommand = "";
            string myResult = "no results";
            string myErrors = "";

            //Set Connection to pelraNia Compliant Database.
            using SqlConnection conn = new SqlConnection(_PelraNiaConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            string docsetups = "SELECT VALUENAME FROM DOCVALSETUP WHERE DOCCODE='" + SqlText(SelDocCode) + "'";
            using System.Data.Common.DbDataReader DocSetupsReader = _bdvr.FlxDbDataReader(docsetups);
            
            if (DocSetupsReader.HasRows)
            {
                while (DocSetupsReader.Read())
                {

                    try
                    {
                        myCommand = "";
                        string s = (string)DocSetupsReader.GetValue(DocSetupsReader.GetOrdinal("VALUENAME"));
                        if (s.ToLower() != "id")
                        {

                            if (flxDocTableFieldType(SelDocCode, s) == flxDocTableFieldTypes.Value_Field_Number)
                            {
                                // Joined on DOCNO only; history can hold several rows per DOCNO,
                                // and each of them receives the same value.
                                myCommand = "UPDATE " + myDocTable + " SET [" + SqlName(s) + "]=SingleActDocValue.BALANCE FROM SingleActDocValue WHERE (SingleActDocValue.VALUENAME ='" + SqlText(s) + "' AND SingleActDocValue.DOCNO=" + myDocTable + ".DOCNO) AND " + DocTableWhereClause + ";";
                            }
                            if (flxDocTableFieldType(SelDocCode, s) == flxDocTableFieldTypes.VAlue_Field_Text)
                            {
                                myCommand = "UPDATE " + myDocTable + " SET [" + SqlName(s) + "]=VALUETEXT FROM DOCSDETAILS WHERE (DOCSDETAILS.VALUENAME ='" + SqlText(s) + "' AND DOCSDETAILS.DOCNO=" + myDocTable + ".DOCNO) AND " + DocTableWhereClause + ";";
                            }

                            if (flxDocTableFieldType(SelDocCode, s) == flxDocTableFieldTypes.Value_Field_Date)
                            {
                                myCommand = "UPDATE " + myDocTable + " SET [" + SqlName(s) + "]=VALUEDATE FROM DOCSDETAILS WHERE (DOCSDETAILS.VALUENAME ='" + SqlText(s) + "' AND DOCSDETAILS.DOCNO=" + myDocTable + ".DOCNO) AND " + DocTableWhereClause + ";";
                            }
                            string executed = myCommand == "" ? "Process Completed" : _bdvr.BDVRCommandExecution(myCommand);
                            myErrors += executed == "Process Completed" ? "" : executed + " ";
                        }
                    }
                    catch (Exception ex)
                    {
                       System.Console.WriteLine( ex.Message);                       
                       myErrors += ex.Message + " ";
                    }
                }
                myResult = myErrors == "" ? "All values were updated" : "Not all values were updated: " + myErrors;
            }
            else
            {
                myResult = "There were no values to update";
            }
            return myResult;
            
        }

        #region Pivot Method
        /// <summary>
        /// Runs selectSQLstr, collects the distinct non-empty strings in HeadingsColumn, and
        /// returns SQL that wraps the query in a PIVOT over them. The pivot itself is not run. With
        /// headings Sales and Cost and the defaults, the result is SELECT * FROM (q) AS PivotData
        /// PIVOT (SUM(Balance) FOR ValueName IN ([Sales],[Cost])) AS PivotTable. HeadingsColumn,
        /// valueColumn and Aggregation go in unescaped, so they must be plain column names and an
        /// aggregate such as SUM or MAX.
        /// </summary>
        public string flxDocTable_PivotSql(string selectSQLstr, string HeadingsColumn = "ValueName",string valueColumn="Balance", string Aggregation="SUM")
        {
            using SqlConnection conn = new SqlConnection(_PelraNiaConnectionString);
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            using System.Data.Common.DbDataReader dataReader = _bdvr.FlxDbDataReader(selectSQLstr);
            List<string> vNames = new List<string>();

            if (dataReader.HasRows)
            {
                while (dataReader.Read())
                {
                    // The as string cast yields null for DBNull or non-string values, so those
                    // rows add no heading.
                    if (!string.IsNullOrEmpty(dataReader.GetValue(dataReader.GetOrdinal(HeadingsColumn)) as string))
                    {
                        vNames.Add((string)dataReader.GetValue(dataReader.GetOrdinal(HeadingsColumn)));
                    }
                }
            }
            vNames.Remove("");

            // Distinct compares ordinally, so it is case-sensitive, and it keeps first-seen order,
            // which sets the order of the pivot columns.
            List<string> ListNames = vNames.Distinct().ToList();
            if (ListNames.Count == 0)
            {
                // When no headings are found, including when the query returns no rows, the caller
                // gets the query back unchanged instead of a PIVOT with an empty IN list.
                return selectSQLstr;
            }

            // Each heading becomes a bracketed identifier with ] doubled, so a heading such as Q1
            // ]a becomes [Q1 ]]a].
            string pivotsSql = "[" + SqlName(ListNames[0]) + "]";

            for (int j = 1; j < ListNames.Count; j++)
            {
                pivotsSql = pivotsSql + ",[" + SqlName(ListNames[j]) + "]";
            }
            return @"SELECT *  FROM (" + selectSQLstr + ") AS PivotData PIVOT (" + Aggregation + "(" + valueColumn + ") FOR " + HeadingsColumn + " IN (" + pivotsSql + ")) AS PivotTable";
        }
        #endregion


        #endregion Methods
    }
}

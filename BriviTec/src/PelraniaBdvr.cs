/*
 * Runs SQL Server work against one configured connection string, which the constructor stores
 * after a license check. Every database method opens its own SqlConnection. The stored-procedure
 * wrappers bind typed parameters and read a string @OutputResult; on any exception they return the
 * message plus an Exec text rebuilt for diagnosis. The lookup methods build or take SQL text, read
 * it through FlxDbDataReader, then close the reader, which also closes its connection; most keep
 * only the first column of the last row read. DocumentProcess feeds a text lookup into a procedure
 * call named by its result, and ListExtensions turns a list of objects into a DataTable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using PelraNiaLicenseValidation;
using System.Data.Common;

namespace BriviTec
{
    /// <summary>
    /// No connection stays open between calls. The fields below are fixed at construction; every
    /// method uses the connection string. flx_Automatic_Document_value_WithDocno also sends the
    /// user id, web user id and token, and DocumentProcess sends the user id.
    /// </summary>
    public class PelraniaBdvr
    {
        private string _PelraNiaConnectionString = "";
        /// <summary>
        /// These stay empty strings when the two-argument constructor is used; the four-argument
        /// one may set them to null instead.
        /// </summary>
        private string _WebUserId = "";
        private string _PelraNiaUserId = "STANDARD";
        private string _PelraNiaAPIToken = "";

        /// <summary>
        /// Every two-argument call binds here, because C# prefers an overload that needs no default
        /// values filled in; _WebUserId and the token stay empty.
        /// </summary>
        public PelraniaBdvr(string PelraNiaConnectionString, string PelraNiaUserId)
        {
            _PelraNiaConnectionString = PelraNiaConnectionString;
            _PelraNiaUserId = PelraNiaUserId;
            // The check receives the caller's connection string, before any replacement below.
            LicenseValidation _License = new LicenseValidation(PelraNiaConnectionString);
            if (_License.IsValidLicense() == false)
            {
                // From here on every SqlConnection this instance builds gets this fixed text
                // instead of the supplied string. The resulting failure is returned as text by the
                // procedure wrappers, returns 0 from FlxRecordSum, and is thrown from the other
                // reader-based lookups.
                _PelraNiaConnectionString = "Scrambled";
                Console.WriteLine("Your PelraNia License Failed the test. Please contact PelraNia Developers using support@product-vendor.example");
                // Waits for a line on standard input. The constructor then returns normally, and
                // no exception signals the failed check.
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Chosen only when a third or fourth argument is passed, positionally or by name.
        /// </summary>
        public PelraniaBdvr(string PelraNiaConnectionString, string PelraNiaUserId, string WebUserId = null, string PelraNiaAPIToken = null)
        {
            _PelraNiaConnectionString = PelraNiaConnectionString;
            _PelraNiaUserId = PelraNiaUserId;
            // Omitted arguments arrive as null. SqlClient treats a parameter whose Value is null
            // as not supplied, so the procedure's own default for @WebUserId or @PelraNiaAPIToken
            // applies, or the call fails if the procedure has none.
            _WebUserId = WebUserId;
            _PelraNiaAPIToken = PelraNiaAPIToken;
            LicenseValidation _License = new LicenseValidation(PelraNiaConnectionString);
            if (_License.IsValidLicense() == false)
            {
                _PelraNiaConnectionString = "Scrambled";
                Console.WriteLine("Your PelraNia License Failed the test. Please contact PelraNia Developers using support@product-vendor.example");
                Console.ReadLine();
            }
        }

        public string flx_Automatic_Document_value_WithDocno(BdvrLineInput LineInput)
        {
            string _result = "No Results";
            string _Sql = "";
            try
            {
                // Null or empty document numbers skip the cleanup and are sent unchanged.
                if (!string.IsNullOrEmpty(LineInput.TheDocNo))
                {
                    // Each of the characters / * . # ~ , ^ ' ? % $ & \ ! ` becomes a hyphen, so
                    // "INV/12.5#A" turns into "INV-12-5-A". The result is written back into
                    // LineInput.TheDocNo, and that value is what @DocNo later receives.
                    LineInput.TheDocNo = Regex.Replace(LineInput.TheDocNo, @"[/*\.#~,^'?%\$&\\\\!`\\]", "-");
                }

                using SqlConnection _myconnection = new SqlConnection(_PelraNiaConnectionString);
                _myconnection.Open();
                SqlCommand cmd = _myconnection.CreateCommand();
                // Zero removes the command timeout, so a slow procedure keeps this call waiting
                // instead of failing after a limit.
                cmd.CommandTimeout = 0;
                cmd.CommandText = "flx_Automatic_Document_value_WithDocno";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Clear();

                // _Sql is never executed; it mirrors the parameters so the catch block can show
                // what was sent.
                _Sql = "Exec flx_Automatic_Document_value_WithDocno ";

                DbParameter PelraNiaUserId_parameters = cmd.CreateParameter();
                PelraNiaUserId_parameters.ParameterName = "@PelraNiaUserId";
                PelraNiaUserId_parameters.Value = _PelraNiaUserId;
                PelraNiaUserId_parameters.DbType = DbType.String;
                // SqlClient truncates a longer input string to Size characters, so a user id of
                // more than 50 characters reaches the procedure cut short; the same holds for each
                // sized parameter below.
                PelraNiaUserId_parameters.Size = 50;
                cmd.Parameters.Add(PelraNiaUserId_parameters);
                _Sql = _Sql + "@PelraNiaUserId='" + _PelraNiaUserId + "'";

                DbParameter PelraNiaAPIToken_parameters = cmd.CreateParameter();
                PelraNiaAPIToken_parameters.ParameterName = "@PelraNiaAPIToken";
                PelraNiaAPIToken_parameters.Value = _PelraNiaAPIToken;
                PelraNiaAPIToken_parameters.DbType = DbType.String;
                PelraNiaAPIToken_parameters.Size = 100;
                cmd.Parameters.Add(PelraNiaAPIToken_parameters);
                // The token is masked here, so its value never appears in the error text returned
                // by the catch block.
                _Sql = _Sql + ",@PelraNiaAPIToken='***'";

                DbParameter WebUserId_parameters = cmd.CreateParameter();
                WebUserId_parameters.ParameterName = "@WebUserId";
                WebUserId_parameters.Value = _WebUserId;
                WebUserId_parameters.DbType = DbType.String;
                WebUserId_parameters.Size = 50;
                cmd.Parameters.Add(WebUserId_parameters);
                _Sql = _Sql + ",@WebUserId='" + _WebUserId + "'";

                DbParameter Doccode_parameters = cmd.CreateParameter();
                Doccode_parameters.ParameterName = "@Doccode";
                Doccode_parameters.Value = LineInput.TheDoccode;
                Doccode_parameters.DbType = DbType.String;
                Doccode_parameters.Size = 50;
                cmd.Parameters.Add(Doccode_parameters);
                _Sql = _Sql + ",@Doccode='" + LineInput.TheDoccode + "'";

                DbParameter Valuenumber_parameters = cmd.CreateParameter();
                Valuenumber_parameters.ParameterName = "@Valuenumber";
                Valuenumber_parameters.Value = LineInput.TheValueNumber;
                Valuenumber_parameters.DbType = DbType.String;
                Doccode_parameters.Size = 50;
                cmd.Parameters.Add(Valuenumber_parameters);
                _Sql = _Sql + ",@Valuenumber='" + LineInput.TheValueNumber + "'";

                // Dates are sent as strings, not as a date type, so their format is exactly what
                // the caller put in LineInput.
                DbParameter Valuedate_parameters = cmd.CreateParameter();
                Valuedate_parameters.ParameterName = "@Valuedate";
                Valuedate_parameters.Value = LineInput.TheValueDate;
                Valuedate_parameters.DbType = DbType.String;
                Valuedate_parameters.Size = 50;
                cmd.Parameters.Add(Valuedate_parameters);
                _Sql = _Sql + ",@Valuedate='" + LineInput.TheValueDate + "'";

                DbParameter Valuetext_parameters = cmd.CreateParameter();
                Valuetext_parameters.ParameterName = "@Valuetext";
                Valuetext_parameters.Value = LineInput.TheValueText;
                Valuetext_parameters.DbType = DbType.String;
                Valuetext_parameters.Size = 300;
                cmd.Parameters.Add(Valuetext_parameters);
                _Sql = _Sql + ",@Valuetext='" + LineInput.TheValueText + "'";

                DbParameter Valuename_parameters = cmd.CreateParameter();
                Valuename_parameters.ParameterName = "@Valuename";
                Valuename_parameters.Value = LineInput.TheValueName;
                Valuename_parameters.DbType = DbType.String;
                Valuename_parameters.Size = 100;
                cmd.Parameters.Add(Valuename_parameters);
                _Sql = _Sql + ",@Valuename='" + LineInput.TheValueName + "'";

                DbParameter Description_parameters = cmd.CreateParameter();
                Description_parameters.ParameterName = "@Description";
                Description_parameters.Value = LineInput.TheDescription;
                Description_parameters.DbType = DbType.String;
                Description_parameters.Size = 100;
                cmd.Parameters.Add(Description_parameters);
                _Sql = _Sql + ",@Description='" + LineInput.TheDescription + "'";

                DbParameter Clientcode_parameters = cmd.CreateParameter();
                Clientcode_parameters.ParameterName = "@Clientcode";
                Clientcode_parameters.Value = LineInput.TheClientCode;
                Clientcode_parameters.DbType = DbType.String;
                Clientcode_parameters.Size = 50;
                cmd.Parameters.Add(Clientcode_parameters);
                _Sql = _Sql + ",@Clientcode='" + LineInput.TheClientCode + "'";

                DbParameter ClientRef1_parameters = cmd.CreateParameter();
                ClientRef1_parameters.ParameterName = "@ClientRef1";
                ClientRef1_parameters.Value = LineInput.TheClientRef1;
                ClientRef1_parameters.DbType = DbType.String;
                ClientRef1_parameters.Size = 50;
                cmd.Parameters.Add(ClientRef1_parameters);
                _Sql = _Sql + ",@ClientRef1='" + LineInput.TheClientRef1 + "'";

                DbParameter ClientRef2_parameters = cmd.CreateParameter();
                ClientRef2_parameters.ParameterName = "@ClientRef2";
                ClientRef2_parameters.Value = LineInput.TheClientRef2;
                ClientRef2_parameters.DbType = DbType.String;
                ClientRef2_parameters.Size = 50;
                cmd.Parameters.Add(ClientRef2_parameters);
                _Sql = _Sql + ",@ClientRef2='" + LineInput.TheClientRef2 + "'";

                DbParameter ClientRef3_parameters = cmd.CreateParameter();
                ClientRef3_parameters.ParameterName = "@ClientRef3";
                ClientRef3_parameters.Value = LineInput.TheClientRef3;
                ClientRef3_parameters.DbType = DbType.String;
                ClientRef3_parameters.Size = 50;
                cmd.Parameters.Add(ClientRef3_parameters);
                _Sql = _Sql + ",@ClientRef3='" + LineInput.TheClientRef3 + "'";

                DbParameter ClientRef4_parameters = cmd.CreateParameter();
                ClientRef4_parameters.ParameterName = "@ClientRef4";
                ClientRef4_parameters.Value = LineInput.TheClientRef4;
                ClientRef4_parameters.DbType = DbType.String;
                ClientRef4_parameters.Size = 50;
                cmd.Parameters.Add(ClientRef4_parameters);
                _Sql = _Sql + ",@ClientRef4='" + LineInput.TheClientRef4 + "'";

                DbParameter ClientRef5_parameters = cmd.CreateParameter();
                ClientRef5_parameters.ParameterName = "@ClientRef5";
                ClientRef5_parameters.Value = LineInput.TheClientRef5;
                ClientRef5_parameters.DbType = DbType.String;
                ClientRef5_parameters.Size = 50;
                cmd.Parameters.Add(ClientRef5_parameters);
                _Sql = _Sql + ",@ClientRef5='" + LineInput.TheClientRef5 + "'";

                DbParameter TransRef_parameters = cmd.CreateParameter();
                TransRef_parameters.ParameterName = "@TransRef";
                TransRef_parameters.Value = LineInput.TheTransRef;
                TransRef_parameters.DbType = DbType.String;
                TransRef_parameters.Size = 50;
                cmd.Parameters.Add(TransRef_parameters);
                _Sql = _Sql + ",@TransRef='" + LineInput.TheTransRef + "'";

                DbParameter IntRef_parameters = cmd.CreateParameter();
                IntRef_parameters.ParameterName = "@IntRef";
                IntRef_parameters.Value = LineInput.TheIntRef;
                IntRef_parameters.DbType = DbType.String;
                IntRef_parameters.Size = 50;
                cmd.Parameters.Add(IntRef_parameters);
                _Sql = _Sql + ",@IntRef='" + LineInput.TheIntRef + "'";

                DbParameter ExtRef_parameters = cmd.CreateParameter();
                ExtRef_parameters.ParameterName = "@ExtRef";
                ExtRef_parameters.Value = LineInput.TheExtRef;
                ExtRef_parameters.DbType = DbType.String;
                ExtRef_parameters.Size = 50;
                cmd.Parameters.Add(ExtRef_parameters);
                _Sql = _Sql + ",@ExtRef='" + LineInput.TheExtRef + "'";

                DbParameter CreditPeriod_parameters = cmd.CreateParameter();
                CreditPeriod_parameters.ParameterName = "@CreditPeriod";
                CreditPeriod_parameters.Value = LineInput.TheCreditPeriod;
                // Sent as Int32, so TheCreditPeriod must convert to an integer. In the Exec text
                // it is still quoted like the string values.
                CreditPeriod_parameters.DbType = DbType.Int32;
                cmd.Parameters.Add(CreditPeriod_parameters);
                _Sql = _Sql + ",@CreditPeriod='" + LineInput.TheCreditPeriod.ToString() + "'";

                DbParameter Particulars_parameters = cmd.CreateParameter();
                Particulars_parameters.ParameterName = "@Particulars";
                Particulars_parameters.Value = LineInput.TheParticulars;
                Particulars_parameters.DbType = DbType.String;
                Particulars_parameters.Size = 300;
                cmd.Parameters.Add(Particulars_parameters);
                _Sql = _Sql + ",@Particulars='" + LineInput.TheParticulars + "'";

                DbParameter DocDate_parameters = cmd.CreateParameter();
                DocDate_parameters.ParameterName = "@DocDate";
                DocDate_parameters.Value = LineInput.TheDocDate;
                DocDate_parameters.DbType = DbType.String;
                DocDate_parameters.Size = 50;
                cmd.Parameters.Add(DocDate_parameters);
                _Sql = _Sql + ",@DocDate='" + LineInput.TheDocDate + "'";

                DbParameter OptionalBatch_parameters = cmd.CreateParameter();
                OptionalBatch_parameters.ParameterName = "@OptionalBatch";
                OptionalBatch_parameters.Value = LineInput.TheOptionalBatch;
                OptionalBatch_parameters.DbType = DbType.String;
                OptionalBatch_parameters.Size = 50;
                cmd.Parameters.Add(OptionalBatch_parameters);
                _Sql = _Sql + ",@OptionalBatch='" + LineInput.TheOptionalBatch + "'";

                DbParameter OptionalDocNo_parameters = cmd.CreateParameter();
                OptionalDocNo_parameters.ParameterName = "@OptionalDocNo";
                OptionalDocNo_parameters.Value = LineInput.TheOptionalDocno;
                OptionalDocNo_parameters.DbType = DbType.String;
                OptionalDocNo_parameters.Size = 50;
                cmd.Parameters.Add(OptionalDocNo_parameters);
                _Sql = _Sql + ",@OptionalDocNo='" + LineInput.TheOptionalDocno + "'";

                DbParameter DocNo_parameters = cmd.CreateParameter();
                DocNo_parameters.ParameterName = "@DocNo";
                DocNo_parameters.Value = LineInput.TheDocNo;
                DocNo_parameters.DbType = DbType.String;
                DocNo_parameters.Size = 50;
                cmd.Parameters.Add(DocNo_parameters);
                _Sql = _Sql + ",@DocNo='" + LineInput.TheDocNo + "'";

                DbParameter OutputResult_parameters = cmd.CreateParameter();
                OutputResult_parameters.ParameterName = "@OutputResult";
                OutputResult_parameters.DbType = DbType.String;
                // The procedure's value is read back through this parameter. With Size 50, a
                // longer result is truncated to 50 characters.
                OutputResult_parameters.Direction = ParameterDirection.Output;
                OutputResult_parameters.Size = 50;
                cmd.Parameters.Add(OutputResult_parameters);

                // The output parameter holds the procedure's value only after ExecuteNonQuery
                // returns.
                cmd.ExecuteNonQuery();

                _result = Convert.ToString(OutputResult_parameters.Value);
            }
            catch (Exception ex)
            {
                // _Sql holds only what was appended before the failure. A failed Open therefore
                // shows empty brackets, while an error inside the procedure shows the full Exec
                // text.
                _result = ex.Message + "["+ _Sql +"]";
            }
            return _result;
        }

        public string BDVRUtilityExecution(string UtilityProcedure, string MainUtilityParameter = null, string PelraNiaUserId = null)
        {
            string _result = "Process Started";
            // _Sql starts with the procedure name before the try. Even a failed Open therefore
            // reports, for example, "...[Exec MyProc]".
            string _Sql = "Exec " + UtilityProcedure;
            try
            {
                using SqlConnection _myconnection = new SqlConnection(_PelraNiaConnectionString);
                _myconnection.Open();
                SqlCommand cmd = _myconnection.CreateCommand();
                cmd.CommandTimeout = 0;
                // With CommandType.StoredProcedure the bare name is sent as a procedure call, not
                // run as SQL text.
                cmd.CommandText = UtilityProcedure;
                cmd.CommandType = CommandType.StoredProcedure;

                DbParameter MainUtilityParameter_parameters = cmd.CreateParameter();
                MainUtilityParameter_parameters.ParameterName = "@MainUtilityParameter";
                MainUtilityParameter_parameters.Value = MainUtilityParameter;
                MainUtilityParameter_parameters.DbType = DbType.String;
                MainUtilityParameter_parameters.Size = 4000;
                cmd.Parameters.Add(MainUtilityParameter_parameters);
                _Sql = _Sql + " @MainUtilityParameter='" + MainUtilityParameter + "'";

                DbParameter PelraNiaUserId_parameters = cmd.CreateParameter();
                PelraNiaUserId_parameters.ParameterName = "@PelraNiaUserId";
                // This is the method argument, not _PelraNiaUserId. Leaving it null means the
                // parameter is not supplied.
                PelraNiaUserId_parameters.Value = PelraNiaUserId;
                PelraNiaUserId_parameters.DbType = DbType.String;
                PelraNiaUserId_parameters.Size = 50;
                cmd.Parameters.Add(PelraNiaUserId_parameters);
                _Sql = _Sql + ",@PelraNiaUserId='" + PelraNiaUserId + "'";

                DbParameter OutputResult_parameters = cmd.CreateParameter();
                OutputResult_parameters.ParameterName = "@OutputResult";
                OutputResult_parameters.DbType = DbType.String;
                OutputResult_parameters.Direction = ParameterDirection.Output;
                // Size -1 declares nvarchar(max), so unlike the 50-character output of the method
                // above, this result is not truncated.
                OutputResult_parameters.Size = -1;
                cmd.Parameters.Add(OutputResult_parameters);

                cmd.ExecuteNonQuery();

                _result = Convert.ToString(OutputResult_parameters.Value);
            }
            catch (Exception ex)
            {
                _result = ex.Message + "[" + _Sql + "]";
            }
            return _result;
        }

        /// <summary>
        /// Executes CommandTextSql as a text batch and discards the affected-row count. Returns
        /// "Process Completed" on success, or the message plus the full SQL on failure.
        /// </summary>
        public string BDVRCommandExecution(string CommandTextSql)
        {
            string _result = "Process Started";
            try
            {
                using SqlConnection _myconnection = new SqlConnection(_PelraNiaConnectionString);
                _myconnection.Open();
                DbCommand cmd = _myconnection.CreateCommand();
                cmd.CommandTimeout = 0;
                cmd.CommandText = CommandTextSql;
                cmd.CommandType = CommandType.Text;


                cmd.ExecuteNonQuery();

                _result = "Process Completed";
            }
            catch (Exception ex)
            {
                _result = ex.Message + "[" + CommandTextSql + "]";
            }
            return _result;
        }

        /// <summary>
        /// Opens a new connection on each call and returns a reader created with
        /// CommandBehavior.CloseConnection, so closing the reader also closes that connection. The
        /// caller owns the reader and must close it; each lookup below does so once its read loop
        /// ends.
        /// </summary>
        public DbDataReader FlxDbDataReader(string SQLString)
        {
            SqlConnection _myconnection = new SqlConnection(_PelraNiaConnectionString);
            if (_myconnection.State == ConnectionState.Closed)
            {
                _myconnection.Open();
            }
            SqlCommand cmd = _myconnection.CreateCommand();
            cmd.CommandText = SQLString;
            cmd.CommandTimeout = 0;
            DbDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            return dr;
        }

        public double FindvalueNumber(string flxRequiredField, string flxTable, string flxWhereClause)
        {
            double _result = 0;
            // For example, ("qty", "stock", "id=5") gives select qty from stock where (id=5).
            string _Sql = "select " + flxRequiredField + " from " + flxTable + " where (" + flxWhereClause + ")";
            DbDataReader dr = FlxDbDataReader(_Sql);
            if (dr.HasRows)
            {
                // Every row is read, but each one overwrites _result, so only the last row's first
                // column is kept.
                while (dr.Read())
                {
                    _result = dr.IsDBNull(0) ? 0 : Convert.ToDouble(dr.GetValue(0));
                }
            }
            else
            {
                _result = 0;
            }
            dr.Close();

            return _result;
        }

        /// <summary>
        /// Reads like FindvalueNumber but runs the caller's whole query. A SUM over no matching
        /// rows yields one NULL row, which becomes 0.
        /// </summary>
        public double FindvalueNumberSum(string SelectSumSql)
        {
            double _result = 0;
            DbDataReader dr = FlxDbDataReader(SelectSumSql);
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    _result = dr.IsDBNull(0) ? 0 : Convert.ToDouble(dr.GetValue(0));
                }
            }
            else
            {
                _result = 0;
            }
            dr.Close();

            return _result;
        }

        /// <summary>
        /// Three outcomes can be told apart: the value itself, "Not Found" when the matching row
        /// holds NULL, and "" when no row matches. DocumentProcess relies on the last two.
        /// GetString needs a text result, so a non-text field throws.
        /// </summary>
        public string FindvalueText(string flxRequiredField, string flxTable, string flxWhereClause)
        {
            string _result = "0";
            // With ("doccode", "transdocs", "docno='A1'") this becomes select
            // coalesce(doccode,'Not Found') as myData from transdocs where (docno='A1').
            string _Sql = "select coalesce(" + flxRequiredField + ",'Not Found') as myData from " + flxTable + " where (" + flxWhereClause + ")";
            DbDataReader dr = FlxDbDataReader(_Sql);
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    _result = dr.GetString(0);
                }
            }
            else
            {
                _result = "";
            }
            dr.Close();

            return _result;
        }

        /// <summary>
        /// Runs ProcedureExecSql as text and returns the first column of the last row of its first
        /// result set as a string, or "" when that set is empty.
        /// </summary>
        public string FindvalueTextSingleValueProcedure(string ProcedureExecSql)
        {
            string _result = "0";
            DbDataReader dr = FlxDbDataReader(ProcedureExecSql);
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    _result = dr.GetString(0);
                }
            }
            else
            {
                _result = "";
            }
            dr.Close();

            return _result;
        }

        /// <summary>
        /// SQL Server returns a FOR XML result as one column split across several rows. Every row
        /// is therefore concatenated here, unlike the other lookups, which keep only the last row.
        /// </summary>
        public string FindvalueTextXML(string BasicSQLQuery)
        {
            string _result = "";
            // The caller's query must end where a FOR XML clause can follow. Each source row
            // becomes a <row> element inside the named root element.
            string _Sql = BasicSQLQuery + " for xml path, root('PelraNiaData')";
            DbDataReader dr = FlxDbDataReader(_Sql);
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    _result += dr.GetString(0);
                }
            }
            else
            {
                _result = "";
            }
            dr.Close();

            return _result;
        }

        /// <summary>
        /// Returns the first column of every row as strings in read order. An empty result gives
        /// null rather than an empty list, so callers must check for null before enumerating. A
        /// NULL value in any row makes GetString throw.
        /// </summary>
        public IEnumerable<string> GetIEnumerableSingleValueList(string BasicSQLQuery)
        {
            List<string> _List = new List<string>();
            DbDataReader dr = FlxDbDataReader(BasicSQLQuery);
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    _List.Add(dr.GetString(0));
                }
            }
            else
            {
                _List = null;
            }
            dr.Close();

            return _List;
        }

        /// <summary>
        /// GetInt32 performs no conversion, so the column must be SQL int. A smallint, bigint or
        /// decimal value throws, and so does NULL, whereas FindvalueNumber would convert the value
        /// or return 0.
        /// </summary>
        public int FindvalueInt32(string flxRequiredField, string flxTable, string flxWhereClause)
        {
            int _result = 0;
            string _Sql = "select " + flxRequiredField + " from " + flxTable + " where (" + flxWhereClause + ")";
            DbDataReader dr = FlxDbDataReader(_Sql);
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    _result = dr.GetInt32(0);
                }
            }
            else
            {
                _result = 0;
            }
            dr.Close();

            return _result;
        }

        /// <summary>
        /// Same pattern with GetInt64, which needs a bigint column; an int column throws rather
        /// than widening.
        /// </summary>
        public long FindvalueInt64(string flxRequiredField, string flxTable, string flxWhereClause)
        {
            long _result = 0;
            string _Sql = "select " + flxRequiredField + " from " + flxTable + " where (" + flxWhereClause + ")";
            DbDataReader dr = FlxDbDataReader(_Sql);
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    _result = dr.GetInt64(0);
                }
            }
            else
            {
                _result = 0;
            }
            dr.Close();

            return _result;
        }

        /// <summary>
        /// Returns only the date part, so a stored value at 14:30 comes back as midnight of the
        /// same day. No rows gives null, but a NULL column value throws from GetDateTime.
        /// </summary>
        public DateTime? FindvalueDate(string flxRequiredField, string flxTable, string flxWhereClause)
        {
            DateTime? _result = null;
            string _Sql = "select " + flxRequiredField + " from " + flxTable + " where (" + flxWhereClause + ")";
            DbDataReader dr = FlxDbDataReader(_Sql);
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    _result = dr.GetDateTime(0).Date;
                }
            }
            else
            {
                _result = null;
            }
            dr.Close();

            return _result;
        }

        /// <summary>
        /// Looks up the document's doccode in transdocs, then runs the stored procedure named by
        /// that doccode, passing the document number and the instance user id. Returns 0 when the
        /// lookup finds no row ("") or a NULL doccode ("Not Found"), and 1 once the procedure
        /// completes. There is no catch, so lookup and execution errors reach the caller.
        /// </summary>
        public int DocumentProcess(string ProcessDocNo)
        {
            // Quotes are doubled before the number is embedded in the WHERE text, so A'1 becomes
            // docno='A''1'. A null number searches for docno=''.
            string _Sql = FindvalueText("doccode", "transdocs", "docno='" + (ProcessDocNo ?? "").Replace("'", "''") + "'");
            if (_Sql == "" || _Sql == "Not Found")
            {
                return 0;
            }
            using SqlConnection _myconnection = new SqlConnection(_PelraNiaConnectionString);
            if (_myconnection.State == ConnectionState.Closed)
            {
                _myconnection.Open();
            }
            SqlCommand cmd = _myconnection.CreateCommand();
            // The doccode from transdocs is used directly as the procedure name, so each document
            // code must name a procedure that accepts these two parameters.
            cmd.CommandText = _Sql;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 0;
            cmd.Parameters.Clear();

            DbParameter ProcessDocNo_parameters = cmd.CreateParameter();
            ProcessDocNo_parameters.DbType = DbType.String;
            ProcessDocNo_parameters.Size = 50;
            ProcessDocNo_parameters.ParameterName = "@ProcessDocNo";
            // The unescaped ProcessDocNo is sent here; the quote doubling applied only to the
            // lookup text.
            ProcessDocNo_parameters.Value = ProcessDocNo;
            cmd.Parameters.Add(ProcessDocNo_parameters);

            DbParameter PelraniaUserId_parameters = cmd.CreateParameter();
            PelraniaUserId_parameters.DbType = DbType.String;
            PelraniaUserId_parameters.Size = 50;
            PelraniaUserId_parameters.ParameterName = "@PelraniaUserId";
            PelraniaUserId_parameters.Value = _PelraNiaUserId;
            cmd.Parameters.Add(PelraniaUserId_parameters);

            cmd.ExecuteNonQuery();

            // 1 means only that ExecuteNonQuery returned; nothing the procedure reports is read.
            return 1;
        }

        /// <summary>
        /// Expects a first column of SQL int, as select count(*) gives. COUNT_BIG returns bigint
        /// and would make GetInt32 throw.
        /// </summary>
        public int FlxRecordCount(string SelectCountSqlstring)
        {
            int _result = 0;
            DbDataReader dr = FlxDbDataReader(SelectCountSqlstring);
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    _result = dr.GetInt32(0);
                }
            }
            else
            {
                _result = 0;
            }
            dr.Close();

            return _result;
        }

        /// <summary>
        /// Reads like FindvalueNumberSum, but any exception, from a bad query to a failed
        /// connection, is caught and gives 0. A failure and a zero sum therefore look the same to
        /// the caller.
        /// </summary>
        public double FlxRecordSum(string SelectSumSqlstring)
        {
            double _result = 0;
            try
            {
                DbDataReader dr = FlxDbDataReader(SelectSumSqlstring);
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        _result = dr.IsDBNull(0) ? 0 : Convert.ToDouble(dr.GetValue(0));
                    }
                }
                else
                {
                    _result = 0;
                }
                dr.Close();
            }
            catch (Exception)
            {
                _result = 0;
            }
            return _result;
        }
    }

    public static class ListExtensions
    {
        /// <summary>
        /// Builds one column per property of the declared type T, in descriptor order, and one row
        /// per item in list order. An empty list yields the columns with no rows, and a null list
        /// throws when enumerated.
        /// </summary>
        public static DataTable ToDataTable<T>(this List<T> iList)
        {
            DataTable dataTable = new DataTable();
            PropertyDescriptorCollection propertyDescriptorCollection =
                TypeDescriptor.GetProperties(typeof(T));
            for (int i = 0; i < propertyDescriptorCollection.Count; i++)
            {
                PropertyDescriptor propertyDescriptor = propertyDescriptorCollection[i];
                Type type = propertyDescriptor.PropertyType;

                // DataColumn cannot take a Nullable<> type, so an int? property becomes an int
                // column.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                    type = Nullable.GetUnderlyingType(type);


                dataTable.Columns.Add(propertyDescriptor.Name, type);
            }
            // One array is reused for all items, with every slot refilled before each Rows.Add.
            // Values line up with columns because both loops index the same descriptor collection.
            object[] values = new object[propertyDescriptorCollection.Count];
            foreach (T iListItem in iList)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = propertyDescriptorCollection[i].GetValue(iListItem);
                }
                dataTable.Rows.Add(values);
            }
            return dataTable;
        }
    }
}

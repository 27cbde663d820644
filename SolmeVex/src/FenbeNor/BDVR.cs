/*
 * Sends one named document value, or a raw SQL batch, to SQL Server and returns the text of an
 * @OutputResult output parameter. An instance keeps a connection string and a caller identity
 * (user id, web user id, API token), and Automatic_Document_Value sends that identity on every
 * call. BDVRCommandExecution takes its user id as an argument instead. Each method opens its own
 * connection, adds typed parameters, runs the command with no time limit and reads the output
 * after execution. Neither method throws to its caller: a failure comes back as the exception
 * message followed by a bracketed Exec text built for logging.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace FenbeNor
{
    /// <summary>
    /// Holds only settings; each method opens and disposes its own connection inside its try block,
    /// so nothing is shared between calls except these fields.
    /// </summary>
    class BDVR
    {
        private string _PelraNiaConnectionString = "";
        private string _WebUserId = "";
        /// <summary>
        /// Starts as STANDARD, and the one-argument constructor leaves it at that value.
        /// </summary>
        private string _PelraNiaUserId = "STANDARD";
        private string _PelraNiaAPIToken = "";

        /// <summary>
        /// A call with just a connection string binds here rather than to the overloads with
        /// optional parameters, so the web user id and token stay as empty strings.
        /// </summary>
        public BDVR(string PelraNiaConnectionString)
        {
            _PelraNiaConnectionString = PelraNiaConnectionString;
        }
        /// <summary>
        /// A call with two arguments binds here, so the web user id and token keep their
        /// empty-string starting values.
        /// </summary>
        public BDVR(string PelraNiaConnectionString, string PelraNiaUserId = "STANDARD")
        {
            _PelraNiaConnectionString = PelraNiaConnectionString;
            _PelraNiaUserId= PelraNiaUserId;
        }

        /// <summary>
        /// WebUserId and PelraNiaAPIToken default to null here, not to the empty strings the fields
        /// start with, and whatever is stored is later passed to the procedure as it is.
        /// </summary>
        public BDVR(string PelraNiaConnectionString, string PelraNiaUserId = "STANDARD", string WebUserId=null, string PelraNiaAPIToken=null)
        {
            _PelraNiaConnectionString = PelraNiaConnectionString;
            _PelraNiaUserId = PelraNiaUserId;
            _WebUserId = WebUserId;
            _PelraNiaAPIToken = PelraNiaAPIToken;
        }

       
        public string Automatic_Document_Value(string TheDoccode,
                                        string TheClientCode,                                    
                                        string TheTransRef,
                                        string TheValueName,

                                        string TheIntRef = null,
                                        string TheDocNo = null,
                                        string TheDocDate = null,
                                        string TheValueNumber = null,
                                        string TheValueText = null,
                                        string TheValueDate = null,
                                        string TheParticulars = null,
                                        string TheClientRef1 = null,
                                        string TheClientRef2 = null,
                                        string TheClientRef3 = null,
                                        string TheClientRef4 = null,
                                        string TheClientRef5 = null,
                                        string TheExtRef = null,
                                        string TheOptionalBatch = null,
                                        int TheCreditPeriod = 0)
        {
            string retvalString = "No Results";
            // Mirrors the parameters as a readable Exec statement that is only used in the error
            // text and never executed. If Open fails it is still empty, giving a result such as
            // "<message>[]".
            string sSQL = "";
            if (!string.IsNullOrEmpty(TheDocNo))
            {
                // Replaces each character in the set / * . # ~ , ^ ' ? % $ & \ ! ` with a hyphen,
                // one for one, so "A/B.7" becomes "A-B-7". Null or empty document numbers pass
                // through unchanged.
                TheDocNo = Regex.Replace(TheDocNo, @"[/*\.#~,^'?%\$&\\\\!`\\]", "-");
            }
            try
            {
                using SqlConnection MyConnection = new SqlConnection(_PelraNiaConnectionString);
                // The using declaration above disposes the connection when the try block ends,
                // whether the call succeeded or threw.
                MyConnection.Open();
                SqlCommand MyCommand = MyConnection.CreateCommand();
                // Zero means no command timeout, so a long-running procedure blocks this call
                // until it finishes.
                MyCommand.CommandTimeout = 0;
                MyCommand.CommandText = "flx_Automatic_Document_value";
                // With a stored procedure call the parameters are bound by name, so the order they
                // are added below does not matter to the server.
                MyCommand.CommandType = CommandType.StoredProcedure;

                MyCommand.Parameters.Clear();
                sSQL = "Exec flx_Automatic_Document_value ";
                DbParameter dbParameter1 = MyCommand.CreateParameter();
                dbParameter1.ParameterName = "@PelraNiaUserId";
                dbParameter1.Value = _PelraNiaUserId;
                dbParameter1.DbType = System.Data.DbType.String;
                dbParameter1.Size = 50;
                MyCommand.Parameters.Add(dbParameter1);
                // Values are pasted into sSQL inside quotes without escaping; this text only feeds
                // the error message, while the real values travel in the parameters.
                sSQL = sSQL + "@PelraNiaUserId='" + _PelraNiaUserId + "'";

                DbParameter dbParameter2 = MyCommand.CreateParameter();
                dbParameter2.ParameterName = "@PelraNiaAPIToken";
                dbParameter2.Value = _PelraNiaAPIToken;
                dbParameter2.DbType = System.Data.DbType.String;
                dbParameter2.Size= 100;
                MyCommand.Parameters.Add(dbParameter2);
                // The token's value is never copied into sSQL, so error messages carry *** in its
                // place.
                sSQL = sSQL + ",@PelraNiaAPIToken='***'";


                DbParameter dbParameter3 = MyCommand.CreateParameter();
                dbParameter3.ParameterName = "@WebUserId";
                dbParameter3.Value = _WebUserId;
                dbParameter3.DbType = System.Data.DbType.String;
                dbParameter3.Size = 50;
                MyCommand.Parameters.Add(dbParameter3);
                sSQL = sSQL + ",@WebUserId='" + _WebUserId + "'";


                DbParameter dbParameter4 = MyCommand.CreateParameter();
                dbParameter4.ParameterName = "@Doccode";
                dbParameter4.Value = TheDoccode;
                dbParameter4.DbType = System.Data.DbType.String;
                dbParameter4.Size = 50;
                MyCommand.Parameters.Add(dbParameter4);
                sSQL = sSQL + ",@Doccode='" + TheDoccode + "'";


                DbParameter dbParameter5 = MyCommand.CreateParameter();
                dbParameter5.ParameterName = "@Valuenumber";
                dbParameter5.Value = TheValueNumber;
                dbParameter5.DbType = System.Data.DbType.String;
                dbParameter4.Size = 50;
                MyCommand.Parameters.Add(dbParameter5);
                sSQL = sSQL + ",@Valuenumber='" + TheValueNumber + "'";


                DbParameter dbParameter6 = MyCommand.CreateParameter();
                dbParameter6.ParameterName = "@Valuedate";
                dbParameter6.Value = TheValueDate;
                dbParameter6.DbType = System.Data.DbType.String;
                dbParameter6.Size = 50;
                MyCommand.Parameters.Add(dbParameter6);
                sSQL = sSQL + ",@Valuedate='" + TheValueDate + "'";


                DbParameter dbParameter7 = MyCommand.CreateParameter();
                dbParameter7.ParameterName = "@Valuetext";
                dbParameter7.Value = TheValueText;
                dbParameter7.DbType = System.Data.DbType.String;
                dbParameter7.Size = 300;
                MyCommand.Parameters.Add(dbParameter7);
                sSQL = sSQL + ",@Valuetext='" + TheValueText + "'";


                DbParameter dbParameter8 = MyCommand.CreateParameter();
                dbParameter8.ParameterName = "@Valuename";
                dbParameter8.Value = TheValueName;
                dbParameter8.DbType = System.Data.DbType.String;
                dbParameter8.Size = 100;
                MyCommand.Parameters.Add(dbParameter8);
                sSQL = sSQL + ",@Valuename='" + TheValueName + "'";


                DbParameter dbParameter9 = MyCommand.CreateParameter();
                dbParameter9.ParameterName = "@Clientcode";
                dbParameter9.Value = TheClientCode;
                dbParameter9.DbType = System.Data.DbType.String;
                dbParameter9.Size = 50;
                MyCommand.Parameters.Add(dbParameter9);
                sSQL = sSQL + ",@Clientcode='" + TheClientCode + "'";


                DbParameter dbParameter10 = MyCommand.CreateParameter();
                dbParameter10.ParameterName = "@ClientRef1";
                dbParameter10.Value = TheClientRef1;
                dbParameter10.DbType = System.Data.DbType.String;
                dbParameter10.Size = 50;
                MyCommand.Parameters.Add(dbParameter10);
                sSQL = sSQL + ",@ClientRef1='" + TheClientRef1 + "'";


                DbParameter dbParameter11 = MyCommand.CreateParameter();
                dbParameter11.ParameterName = "@ClientRef2";
                dbParameter11.Value = TheClientRef2;
                dbParameter11.DbType = System.Data.DbType.String;
                dbParameter11.Size = 50;
                MyCommand.Parameters.Add(dbParameter11);
                sSQL = sSQL + ",@ClientRef2='" + TheClientRef2 + "'";


                DbParameter dbParameter12 = MyCommand.CreateParameter();
                dbParameter12.ParameterName = "@ClientRef3";
                dbParameter12.Value = TheClientRef3;
                dbParameter12.DbType = System.Data.DbType.String;
                dbParameter12.Size = 50;
                MyCommand.Parameters.Add(dbParameter12);
                sSQL = sSQL + ",@ClientRef3='" + TheClientRef3 + "'";


                DbParameter dbParameter13 = MyCommand.CreateParameter();
                dbParameter13.ParameterName = "@ClientRef4";
                dbParameter13.Value = TheClientRef4;
                dbParameter13.DbType = System.Data.DbType.String;
                dbParameter13.Size = 50;
                MyCommand.Parameters.Add(dbParameter13);
                sSQL = sSQL + ",@ClientRef4='" + TheClientRef4 + "'";


                DbParameter dbParameter14 = MyCommand.CreateParameter();
                dbParameter14.ParameterName = "@ClientRef5";
                dbParameter14.Value = TheClientRef5;
                dbParameter14.DbType = System.Data.DbType.String;
                dbParameter14.Size = 50;
                MyCommand.Parameters.Add(dbParameter14);
                sSQL = sSQL + ",@ClientRef5='" + TheClientRef5 + "'";


                DbParameter dbParameter15 = MyCommand.CreateParameter();
                dbParameter15.ParameterName = "@TransRef";
                dbParameter15.Value = TheTransRef;
                dbParameter15.DbType = System.Data.DbType.String;
                dbParameter15.Size = 50;
                MyCommand.Parameters.Add(dbParameter15);
                sSQL = sSQL + ",@TransRef='" + TheTransRef + "'";


                DbParameter dbParameter16 = MyCommand.CreateParameter();
                dbParameter16.ParameterName = "@IntRef";
                dbParameter16.Value = TheIntRef;
                dbParameter16.DbType = System.Data.DbType.String;
                dbParameter16.Size = 50;
                MyCommand.Parameters.Add(dbParameter16);
                sSQL = sSQL + ",@IntRef='" + TheIntRef + "'";


                DbParameter dbParameter17 = MyCommand.CreateParameter();
                dbParameter17.ParameterName = "@ExtRef";
                dbParameter17.Value = TheExtRef;
                dbParameter17.DbType = System.Data.DbType.String;
                dbParameter17.Size = 50;
                MyCommand.Parameters.Add(dbParameter17);
                sSQL = sSQL + ",@ExtRef='" + TheExtRef + "'";


                DbParameter dbParameter18 = MyCommand.CreateParameter();
                dbParameter18.ParameterName = "@CreditPeriod";
                // The only non-string input is sent as Int32, although sSQL shows it quoted, e.g.
                // @CreditPeriod='30' for 30.
                dbParameter18.Value = TheCreditPeriod;
                dbParameter18.DbType = System.Data.DbType.Int32;
                MyCommand.Parameters.Add(dbParameter18);
                sSQL = sSQL + ",@CreditPeriod='" + TheCreditPeriod.ToString() + "'";


                DbParameter dbParameter19 = MyCommand.CreateParameter();
                dbParameter19.ParameterName = "@Particulars";
                dbParameter19.Value = TheParticulars;
                dbParameter19.DbType = System.Data.DbType.String;
                dbParameter19.Size = 300;
                MyCommand.Parameters.Add(dbParameter19);
                sSQL = sSQL + ",@Particulars='" + TheParticulars + "'";


                DbParameter dbParameter20 = MyCommand.CreateParameter();
                dbParameter20.ParameterName = "@DocDate";
                dbParameter20.Value = TheDocDate;
                dbParameter20.DbType = System.Data.DbType.String;
                dbParameter20.Size = 50;
                MyCommand.Parameters.Add(dbParameter20);
                sSQL = sSQL + ",@DocDate='" + TheDocDate + "'";


                DbParameter dbParameter21 = MyCommand.CreateParameter();
                dbParameter21.ParameterName = "@OptionalBatch";
                dbParameter21.Value = TheOptionalBatch;
                dbParameter21.DbType = System.Data.DbType.String;
                dbParameter21.Size = 50;
                MyCommand.Parameters.Add(dbParameter21);
                sSQL = sSQL + ",@OptionalBatch='" + TheOptionalBatch + "'";


                DbParameter dbParameter22 = MyCommand.CreateParameter();
                dbParameter22.ParameterName = "@OptionalDocNo";
                // Carries TheDocNo after the hyphen substitution at the top of the method, under
                // the procedure's @OptionalDocNo name.
                dbParameter22.Value = TheDocNo;
                dbParameter22.DbType = System.Data.DbType.String;
                dbParameter22.Size = 50;
                MyCommand.Parameters.Add(dbParameter22);
                sSQL = sSQL + ",@OptionalDocNo='" + TheDocNo + "'";

                // Output only, so no value is set. A string output parameter needs a non-zero
                // Size, and 50 also caps what the procedure can return.
                DbParameter dbParameter23 = MyCommand.CreateParameter();
                dbParameter23.ParameterName = "@OutputResult";
                dbParameter23.DbType = System.Data.DbType.String;
                dbParameter23.Direction = System.Data.ParameterDirection.Output;
                dbParameter23.Size = 50;
                MyCommand.Parameters.Add(dbParameter23);


                // ExecuteNonQuery is enough because only the output parameter is read, and its
                // value is available once the call returns.
                MyCommand.ExecuteNonQuery();

                // If the procedure leaves @OutputResult unset, it comes back as DBNull, which
                // Convert.ToString turns into an empty string.
                retvalString = System.Convert.ToString(dbParameter23.Value);
            }
            catch (Exception ex)
            {
                // Joins the message and the Exec text, e.g. "<message>[Exec
                // flx_Automatic_Document_value
                // @PelraNiaUserId='STANDARD',@PelraNiaAPIToken='***',...]", listing only the
                // parameters added before the failure.
                retvalString = ex.Message + "[" + sSQL + "]";            
            }
            return retvalString;
        }

        public string BDVRCommandExecution(string UtilityProcedure,
                                            string MainUtilityParameter = null,
                                            string PelraNiaUserId = null)
        {

            string retvalString = "Process Started";
            // The logged text begins with the whole batch, so for a batch such as an INSERT the
            // error text repeats that statement and then the parameter list.
            string sSQL = "Exec " + UtilityProcedure;

            try
            {
                using SqlConnection MyConnection = new SqlConnection(_PelraNiaConnectionString);
                MyConnection.Open();
                SqlCommand MyCommand = MyConnection.CreateCommand();
                MyCommand.CommandTimeout = 0;
                // The argument is the entire batch, not just a procedure name, and it runs exactly
                // as written.
                MyCommand.CommandText = UtilityProcedure;
                // With CommandType.Text the batch must refer to the parameters by name, for
                // example "Exec proc @MainUtilityParameter, @PelraNiaUserId, @OutputResult
                // OUTPUT", or the output stays empty.
                MyCommand.CommandType = CommandType.Text;

                DbParameter MainUtilityParameter_parameters = MyCommand.CreateParameter();
                MainUtilityParameter_parameters.ParameterName = "@MainUtilityParameter";
                MainUtilityParameter_parameters.Value = MainUtilityParameter;
                MainUtilityParameter_parameters.DbType = System.Data.DbType.String;
                MainUtilityParameter_parameters.Size = 100;
                MyCommand.Parameters.Add(MainUtilityParameter_parameters);
                sSQL = sSQL + " @MainUtilityParameter='" + MainUtilityParameter + "'";

                DbParameter PelraNiaUserId_parameters = MyCommand.CreateParameter();
                PelraNiaUserId_parameters.ParameterName = "@PelraNiaUserId";
                PelraNiaUserId_parameters.Value = PelraNiaUserId;
                PelraNiaUserId_parameters.DbType = System.Data.DbType.String;
                PelraNiaUserId_parameters.Size = 50;
                MyCommand.Parameters.Add(PelraNiaUserId_parameters);
                sSQL = sSQL + ",@PelraNiaUserId='" + PelraNiaUserId + "'";

                DbParameter OutputResult_parameters = MyCommand.CreateParameter();
                OutputResult_parameters.ParameterName = "@OutputResult";
                OutputResult_parameters.DbType = System.Data.DbType.String;
                OutputResult_parameters.Direction = System.Data.ParameterDirection.Output;
                OutputResult_parameters.Size = 50;
                MyCommand.Parameters.Add(OutputResult_parameters);

                // Any result sets or row counts the batch produces are discarded; only
                // @OutputResult is read afterwards.
                MyCommand.ExecuteNonQuery();


                // Comes back empty when the batch never assigns @OutputResult, for example a plain
                // INSERT that does not mention it.
                retvalString = System.Convert.ToString(OutputResult_parameters.Value);
            }
            catch (Exception ex)
            {
                retvalString = ex.Message + "[" + sSQL + "]";
            }
            return retvalString;

        }
    }   
}

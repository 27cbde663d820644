/*
 * Maps one question document onto a sequence of named value postings, and looks up banking text by
 * profile id. Both go through one PelraniaBdvr created in the constructor from the given
 * connection string and user id. Both methods return a string in every case and report exceptions
 * as message text instead of throwing.
 */
using BriviTec;
using System;

namespace SolmeVex
{
    /// <summary>
    /// Entry point for posting quiz questions and reading banking details through a single
    /// PelraniaBdvr built from the connection string and user id.
    /// </summary>
    public class UniverseDataEntry
    {
        private PelraniaBdvr _bdvr;

        private string _PelraNiaConnectionString = "";
        private string _PelraNiaUserId = "STANDARD";

        public UniverseDataEntry(string PelraNiaConnectionString,
                                string PelraNiaUserId="STANDARD")
        {
            _PelraNiaConnectionString = PelraNiaConnectionString;
            _PelraNiaUserId = PelraNiaUserId;
            // This one instance serves every later call made on this object.
            _bdvr = new PelraniaBdvr(_PelraNiaConnectionString, _PelraNiaUserId);

        }

        /// <summary>
        /// Sends eight values for one document, reusing a single input object and changing only
        /// TheValueName and TheValueText, so all eight share the same document keys. Each reply is
        /// appended after a space; if one call throws, the later values are not sent and the
        /// message is appended instead. The prefix's trailing space yields a double space, e.g.
        /// "Started Bdvr:  r1 r2".
        /// </summary>
        public string PostQuestionToPelrania(SingleDocument JsonFileDocno)
        {
            string retVal = "Started Bdvr: ";
            try
            {
                BdvrLineInput bdvrInput = new BdvrLineInput();
                bdvrInput.TheDocNo = JsonFileDocno.DOCNO;
                bdvrInput.TheDoccode = JsonFileDocno.DOCCODE;
                bdvrInput.TheClientCode = JsonFileDocno.CLIENTCODE;
                bdvrInput.TheDocDate = JsonFileDocno.DATE;
                bdvrInput.TheClientRef1 = JsonFileDocno.CLIENTREF1;
                bdvrInput.TheClientRef2 = JsonFileDocno.CLIENTREF2;
                bdvrInput.TheClientRef3 = JsonFileDocno.CLIENTREF3;
                bdvrInput.TheClientRef4 = JsonFileDocno.CLIENTREF4;
                bdvrInput.TheClientRef5 = JsonFileDocno.CLIENTREF5;
                bdvrInput.TheIntRef = JsonFileDocno.INTREF;
                bdvrInput.TheParticulars = JsonFileDocno.PARTICULARS;

                bdvrInput.TheValueName = "Question";
                bdvrInput.TheValueText = JsonFileDocno.Question;
                retVal = retVal + " " + _bdvr.flx_Automatic_Document_value_WithDocno(bdvrInput);

                bdvrInput.TheValueName = "Option_A";
                bdvrInput.TheValueText = JsonFileDocno.Option_A;
                retVal = retVal + " " + _bdvr.flx_Automatic_Document_value_WithDocno(bdvrInput);

                bdvrInput.TheValueName = "Option_B";
                bdvrInput.TheValueText = JsonFileDocno.Option_B;
                retVal = retVal + " " + _bdvr.flx_Automatic_Document_value_WithDocno(bdvrInput);

                bdvrInput.TheValueName = "Option_C";
                bdvrInput.TheValueText = JsonFileDocno.Option_C;
                retVal = retVal + " " + _bdvr.flx_Automatic_Document_value_WithDocno(bdvrInput);

                bdvrInput.TheValueName = "Option_D";
                bdvrInput.TheValueText = JsonFileDocno.Option_D;
                retVal = retVal + " " + _bdvr.flx_Automatic_Document_value_WithDocno(bdvrInput);

                bdvrInput.TheValueName = "Option_E";
                bdvrInput.TheValueText = JsonFileDocno.Option_E;
                retVal = retVal + " " + _bdvr.flx_Automatic_Document_value_WithDocno(bdvrInput);

                bdvrInput.TheValueName = "Correct_Option";
                bdvrInput.TheValueText = JsonFileDocno.Correct_Option;
                retVal = retVal + " " + _bdvr.flx_Automatic_Document_value_WithDocno(bdvrInput);

                bdvrInput.TheValueName = "Option_Reason";
                bdvrInput.TheValueText = JsonFileDocno.Option_Reason;
                retVal = retVal + " " + _bdvr.flx_Automatic_Document_value_WithDocno(bdvrInput);

            }
            catch (Exception ex)
            {
                retVal = retVal + " " + ex.Message;
            }


            return retVal;
            
        }


        public string GetAccountBankingInformation(string ProfileId)
        {
            
            string retVal = "";
            try
            {

                // Quotes in ProfileId and the user id are doubled, and null becomes empty, before
                // they go into the Exec text, so "a'b" is sent as 'a''b'.
                retVal = _bdvr.FindvalueTextSingleValueProcedure("Exec dbo.flx_utility_UniquizDataBankInfo @MainUtilityParameter='" + (ProfileId ?? "").Replace("'", "''") + "',@PelraNiaUserId='" + (_PelraNiaUserId ?? "").Replace("'", "''") + "'");

            }
            catch (Exception ex)
            {
                // On failure the caller gets only the exception message, which has the same type
                // as a normal result.
                retVal = ex.Message;
            }
            return retVal;

        }


    }
}

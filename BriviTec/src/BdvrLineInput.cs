/*
 * A plain data holder with one settable property per field of a document line, and no behaviour of
 * its own. Every value, numbers and dates such as TheValueNumber and TheDocDate included, is
 * carried as a string, with TheCreditPeriod as the single exception.
 */
namespace BriviTec
{
    public class BdvrLineInput
    {
        public string TheDocNo { get; set; }
        public string TheDoccode { get; set; }
        public string TheClientCode { get; set; }
        public string TheValueName { get; set; }
        public string TheValueNumber { get; set; }
        public string TheValueText { get; set; }
        public string TheValueDate { get; set; }
        public string TheDescription { get; set; }
        public string TheIntRef { get; set; }
        public string TheTransRef { get; set; }
        public string TheDocDate { get; set; }
        public string TheParticulars { get; set; }
        public string TheClientRef1 { get; set; }
        public string TheClientRef2 { get; set; }
        public string TheClientRef3 { get; set; }
        public string TheClientRef4 { get; set; }
        public string TheClientRef5 { get; set; }
        public string TheExtRef { get; set; }
        public string TheOptionalBatch { get; set; }
        public string TheOptionalDocno { get; set; }
        /// <summary>
        /// The only non-string property, so an unset instance holds 0 here, not null.
        /// </summary>
        public int TheCreditPeriod { get; set; }

    }
}

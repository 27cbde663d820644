/*
 * Codes 1–4 mark a field as TransDocs, number, date or text.
 */
namespace BriviTec
{
    public enum flxDocTableFieldTypes
    {
        TransDocs_Field = 1,
        Value_Field_Number = 2,
        Value_Field_Date = 3,
        VAlue_Field_Text = 4,
    }
}

/*
 * Codes 1–3 distinguish table, history and annex document table kinds.
 */
namespace BriviTec
{
    public enum flxDocTableTypes
    {
        Doc_Table_Type = 1,
        Doc_History_Type = 2,
        Doc_Annex_Type = 3,
    }
}

/*
 * Plain property classes with no behaviour, nested into one tree: NavigationModel holds lists of
 * LibraryFile, each LibraryFile lists LibraryContent, each LibraryContent carries a
 * QuestionFolder, and that folder's QuestionExtract holds SingleDocument records. No class has a
 * constructor or initializer, so every list and nested object is null until a caller assigns it.
 */
using System.Collections.Generic;


namespace SolmeVex
{
    public class QuestionFolder
    {
        /// <summary>
        /// Null until assigned, so code reading FlxData through this property must check it first.
        /// </summary>
        public QuestionExtract FlxJsonFile { get; set; }

        public string QnImage { get; set; }
        public string AnsImage { get; set; }
        public string QnImageBase64String { get; set; }
        public string AnsImageBase64String { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class QuestionExtract
    {
        public List<SingleDocument> FlxData { get; set; }

    }
    /// <summary>
    /// Every field, DATE included, is a plain string, so nothing here parses, checks or defaults a
    /// value.
    /// </summary>
    public class SingleDocument
    {
        public string DOCNO { get; set; }
        public string CLIENTCODE { get; set; }
        public string CLIENTREF1 { get; set; }
        public string CLIENTREF2 { get; set; }
        public string CLIENTREF3{ get; set; }
        public string CLIENTREF4 { get; set; }
        public string CLIENTREF5 { get; set; }
        public string DOCCODE { get; set; }
        public string DATE { get; set; }
        public string PARTICULARS { get; set; }
        public string INTREF { get; set; }
        public string Question { get; set; }
        public string Option_A { get; set; }
        public string Option_B { get; set; }
        public string Option_C { get; set; }
        public string Option_D { get; set; }
        public string Option_E { get; set; }
        /// <summary>
        /// Stored as given, with no check that it matches one of the option fields above.
        /// </summary>
        public string Correct_Option { get; set; }
        public string Option_Reason { get; set; }
    }

    public class LibraryFiles
    {
        public string UniverseLibDir { get; set; }
        public List<LibraryFile> UniverseLibs { get; set; }
    }

    public class LibraryFile
    {
        public string LibraryFileName { get; set; }
        public string LibraryDirectory { get; set; }
        public string PublishDirectory { get; set; }
        public string Library { get; set; }
        public List<LibraryContent> QuestionList { get; set; }
    }

    public class LibraryContent
    {
        public string Docno { get; set; }
        public string Particulars { get; set; }
        public string PublishDirectory { get; set; }
        /// <summary>
        /// Links a library entry to the full question data model.
        /// </summary>
        public QuestionFolder QuestionFolderContent { get; set; }
    }

    /// <summary>
    /// All three lists share the LibraryFile type and are independent, possibly null, properties.
    /// </summary>
    public class NavigationModel
    {
        public List<LibraryFile> NavLibraryFiles { get; set; }
        public List<LibraryFile> NavPublishedFilesContent { get; set; }
        public List<LibraryFile> NavLibraryFilesContent { get; set; }

    }
}

/*
 * Tests Universe's C# file handling without Python. Each test gets its own temporary base folder
 * containing wwwroot/question, and Universe is built from the base path and the question path.
 * Question folders hold FlxJsonFile_*_DOCNO.txt records and optional images. Library files under
 * Universe/Libraries and published files under Universe/published are read back into entry lists,
 * with each question's folder content attached.
 */
using System.IO;
using System.Linq;
using SolmeVex;
using Xunit;

namespace PelraNia.Tests
{
    /// <summary>Universe's own C#: question folders, extracts, libraries and published files.</summary>
    public class UniverseContentTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with a fresh, empty
        /// base folder.
        /// </summary>
        readonly string _base = Directory.CreateTempSubdirectory().FullName;
        readonly string _questions;

        public UniverseContentTests()
        {
            // Questions sit under wwwroot/question, and image paths come back as web paths rooted
            // at /question.
            _questions = Path.Combine(_base, "wwwroot", "question");
            Directory.CreateDirectory(_questions);
        }

        /// <summary>
        /// Builds the JSON shape of a question record file: an FlxData array holding one document
        /// with the given DOCNO and PARTICULARS.
        /// </summary>
        static string Record(string docno, string particulars) =>
            "{\"FlxData\":[{\"DOCNO\":\"" + docno + "\",\"PARTICULARS\":\"" + particulars + "\",\"CLIENTREF5\":\"BASIC\",\"Question\":\"What is 2+2?\",\"Correct_Option\":\"B\"}]}";

        [Fact]
        public void GetQuestionContentOfAMissingFolderGivesTheDefaultRecord()
        {
            // No Q404 folder exists. Instead of failing, the call returns a filled-in default
            // record with DOCNO DEFAULT, subject SCIENCE and image Default.
            QuestionFolder content = new Universe(_base, _questions).GetQuestionContent("Q404");

            Assert.Equal("DEFAULT", content.FlxJsonFile.FlxData.Single().DOCNO);
            Assert.Equal("SCIENCE", content.FlxJsonFile.FlxData[0].CLIENTREF4);
            Assert.Equal("Default", content.QnImage);
            Assert.Equal("No Error", content.ErrorMessage);
        }

        [Fact]
        public void GetQuestionContentReadsTheFolderRecordAndImageWebPaths()
        {
            string folder = Directory.CreateDirectory(Path.Combine(_questions, "Q1")).FullName;
            File.WriteAllText(Path.Combine(folder, "FlxJsonFile_1_Q1.txt"), Record("Q1", "Sums"));
            // Empty files are enough here, since the test checks only the web paths returned for
            // the images.
            File.WriteAllText(Path.Combine(folder, "QnImage.png"), "");
            File.WriteAllText(Path.Combine(folder, "AnsImage.png"), "");

            QuestionFolder content = new Universe(_base, _questions).GetQuestionContent("Q1");

            Assert.Equal("Sums", content.FlxJsonFile.FlxData.Single().PARTICULARS);
            Assert.Equal("/question/Q1/QnImage.png", content.QnImage);
            Assert.Equal("/question/Q1/AnsImage.png", content.AnsImage);
            Assert.Equal("No Error", content.ErrorMessage);
        }

        [Fact]
        public void CreateQuestionExtractIsReadBackAndLeavesOnlyTheNewestDataFile()
        {
            string folder = Directory.CreateDirectory(Path.Combine(_questions, "Q2")).FullName;
            File.WriteAllText(Path.Combine(folder, "FlxJsonFile_old_Q2.txt"), Record("Q2", "Old"));
            var universe = new Universe(_base, _questions);
            var extract = Newtonsoft.Json.JsonConvert.DeserializeObject<QuestionExtract>(Record("Q2", "New"));

            universe.CreateQuestionExtract(extract, "Q2");

            Assert.Equal("New", universe.GetQuestionContent("Q2").FlxJsonFile.FlxData.Single().PARTICULARS);
            // Single() throws if more than one file remains, so this line also checks that the
            // older data file was removed.
            string newest = Directory.GetFiles(folder).Single();
            Assert.DoesNotContain("_old_", newest);
        }

        [Fact]
        public void LibraryAndPublishedFilesAreReadInTheirLineFormats()
        {
            Directory.CreateDirectory(Path.Combine(_questions, "Q1"));
            File.WriteAllText(Path.Combine(_questions, "Q1", "FlxJsonFile_1_Q1.txt"), Record("Q1", "Sums"));
            string libraries = Directory.CreateDirectory(Path.Combine(_base, "Universe", "Libraries")).FullName;
            // Each library line is a tuple of docno, particulars and level. The second line has
            // level ADVANCED, and no Q9 folder exists.
            File.WriteAllLines(Path.Combine(libraries, "Science.basic.txt"), new[] { "(\"Q1\",\"Sums\",\"BASIC\")", "(\"Q9\",\"Other\",\"ADVANCED\")" });
            string published = Directory.CreateDirectory(Path.Combine(_base, "Universe", "published", "set1")).FullName;
            File.WriteAllLines(Path.Combine(published, "quiz.txt"), new[] { "{\"Q1\":\"Sums\"}" });
            var universe = new Universe(_base, _questions);

            // Index 1 is read because real entries follow a leading Default entry, which is all
            // that remains when nothing is read.
            var library = universe.GetLibraryFilesContent("science", "basic")[1];
            var publishedFile = universe.GetPublishedFilesContent(Path.Combine(published, "quiz.txt"))[1];

            Assert.Equal("Science.basic", library.LibraryFileName);
            Assert.Equal(new[] { "Q1", "Q9" }, library.QuestionList.Select(q => q.Docno));
            Assert.Equal("Sums", library.QuestionList[0].QuestionFolderContent.FlxJsonFile.FlxData[0].PARTICULARS);
            // A line of another syllabus stays in the list without its question content.
            Assert.Null(library.QuestionList[1].QuestionFolderContent);
            // The publish directory comes from the library file name split at the dot, so
            // Science.basic gives published/Science/basic.
            Assert.Equal(Path.Combine(_base, "Universe", "published", "Science", "basic"), library.QuestionList[0].PublishDirectory);
            Assert.Equal("quiz", publishedFile.LibraryFileName);
            Assert.Equal("Q1", publishedFile.QuestionList.Single().Docno);
            Assert.Equal("Sums", publishedFile.QuestionList[0].Particulars);
            Assert.Equal("Sums", publishedFile.QuestionList[0].QuestionFolderContent.FlxJsonFile.FlxData[0].PARTICULARS);
        }

        [Fact]
        public void APublishedPathOutsideThePublishedFolderGivesOnlyTheDefaultEntry()
        {
            // The file sits directly in the base folder, not under Universe/published.
            string outside = Path.Combine(_base, "elsewhere.txt");
            File.WriteAllLines(outside, new[] { "{\"Q1\":\"Sums\"}" });

            var files = new Universe(_base, _questions).GetPublishedFilesContent(outside);

            Assert.Equal("Default", files.Single().LibraryFileName);
        }
    }
}

/*
 * Runs the Python-backed parts of Universe and ProfileOperation with a script loaded from the test
 * output folder. Each test gets a temporary base with two question folders, Q1 and Q2. The tests
 * build Universe.json, search it and turn it into a library. They also organize and display
 * questions through key files and show, copy and delete plain files. Finally they take a profile
 * from question set through answer sheet to marksheet and publishing.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SolmeVex;
using Xunit;

namespace PelraNia.Tests
{
    /// <summary>Universe and ProfileOperation through Universe.py under IronPython.</summary>
    public class UniversePythonTests
    {
        /// <summary>
        /// Backslashes become forward slashes so that paths built here by string concatenation
        /// match the paths the script returns, such as the profile folder.
        /// </summary>
        readonly string _base = Directory.CreateTempSubdirectory().FullName.Replace("\\", "/");
        readonly string _questions;
        readonly Universe _universe;

        public UniversePythonTests()
        {
            _questions = _base + "/question";
            Question("Q1", "Sums", "What is 2+2?", "B");
            Question("Q2", "Motion", "What is a force?", "A");
            _universe = new Universe(_base, _questions);
            // The script is set once, before any test calls a Python-backed method.
            _universe.SetPythonFile(Path.Combine(AppContext.BaseDirectory, "Universe.py"));
        }

        void Question(string docno, string particulars, string question, string correct)
        {
            // Writes a full record with answer fields, so tests can tell the with-answer and
            // no-answer variants apart.
            string record = JsonConvert.SerializeObject(new QuestionExtract
            {
                FlxData = new() { new SingleDocument { DOCNO = docno, PARTICULARS = particulars, CLIENTREF4 = "SCIENCE", CLIENTREF5 = "BASIC",
                    Question = question, Option_A = "Four", Option_B = "Five", Correct_Option = correct, Option_Reason = "Because" } }
            });
            Directory.CreateDirectory(Path.Combine(_questions, docno));
            File.WriteAllText(Path.Combine(_questions, docno, "FlxJsonFile_1_" + docno + ".txt"), record);
        }

        /// <summary>
        /// Parses JSON text returned by Universe back into a QuestionExtract for field-level
        /// assertions.
        /// </summary>
        static QuestionExtract Extract(string json) => JsonConvert.DeserializeObject<QuestionExtract>(json);

        [Fact]
        public void TheUniverseIsCreatedSearchedAndMadeIntoALibrary()
        {
            string universe = _universe.CreateUniverse();

            Assert.Equal(Path.Combine(_base, "Universe", "Universe.json"), universe);
            Assert.Equal(new[] { "Q1", "Q2" }, Extract(File.ReadAllText(universe)).FlxData.Select(q => q.DOCNO));
            // SUMS and science match Sums and SCIENCE in a different case, so matching ignores
            // case. Only Q1 contains both words, so every word must match.
            var withAnswer = Extract(_universe.SearchUniverse_with_answer(universe, "SUMS science")).FlxData.Single();
            Assert.Equal(("Q1", "B", "Because"), (withAnswer.DOCNO, withAnswer.Correct_Option, withAnswer.Option_Reason));
            var noAnswer = Extract(_universe.SearchUniverse_no_answer(universe, "force")).FlxData.Single();
            // The no-answer search keeps the document but blanks Correct_Option and Option_Reason
            // to empty strings.
            Assert.Equal(("Q2", "", ""), (noAnswer.DOCNO, noAnswer.Correct_Option, noAnswer.Option_Reason));
            // An empty search term matches both questions.
            Assert.Equal(2, Extract(_universe.SearchUniverse_no_answer(universe, "")).FlxData.Count);

            // The name "Science basic" becomes the file Science.basic.txt under
            // Universe/Libraries.
            string library = _universe.LibraryOrganizer(universe, "Science basic");

            Assert.Equal(Path.Combine(_base, "Universe", "Libraries", "Science.basic.txt"), library);
            // The lower-case name science.basic is expected to find Science.basic.txt, and index 1
            // skips the leading entry.
            var read = _universe.GetLibraryFilesContent("science.basic")[1];
            Assert.Equal(new[] { "Q1", "Q2" }, read.QuestionList.Select(q => q.Docno));
            Assert.Equal("Motion", read.QuestionList[1].Particulars);
            Assert.Equal("What is a force?", read.QuestionList[1].QuestionFolderContent.FlxJsonFile.FlxData[0].Question);
        }

        [Fact]
        public void QuestionsAreOrganizedAndDisplayedByKeyFile()
        {
            string keys = _base + "/keys.txt";
            // One JSON object per line maps a docno to its particulars. Q404 has no question
            // folder.
            File.WriteAllLines(keys, new[] { "{\"Q2\":\"Motion\"}", "{\"Q404\":\"Gone\"}", "{\"Q1\":\"Sums\"}" });

            Assert.Equal(new[] { "Q1", "Q2" }, Extract(_universe.QuestionOrganizer_with_answer(_questions)).FlxData.Select(q => q.DOCNO));
            Assert.Equal("", Extract(_universe.QuestionOrganizer_no_answer(_questions)).FlxData[0].Correct_Option);
            // Every key is listed in file order, Q404 included.
            Assert.Equal("[\"Q2\",\"Q404\",\"Q1\"]", _universe.QuestionsListFromFolderAsKeys(keys));
            var all = Extract(_universe.DisplayQuestionsFolderAsKeys_with_answer(keys)).FlxData;
            // Display keeps the key-file order and drops Q404, which has no folder.
            Assert.Equal(new[] { "Q2", "Q1" }, all.Select(q => q.DOCNO));
            Assert.Equal("A", all[0].Correct_Option);
            Assert.Equal("", Extract(_universe.DisplayQuestionsFolderAsKeys_no_answer(keys)).FlxData[0].Correct_Option);
            Assert.Equal("B", Extract(_universe.DisplayQuestionsFolderAsKeys_with_answer_one_ans(keys, "Q1")).FlxData.Single().Correct_Option);
            Assert.Equal("", Extract(_universe.DisplayQuestionsFolderAsKeys_no_answer_one_ans(keys, "Q1")).FlxData.Single().Correct_Option);
            // A docno absent from the key file gives an empty FlxData list, not an error.
            Assert.Empty(Extract(_universe.DisplayQuestionsFolderAsKeys_with_answer_one_ans(keys, "Q3")).FlxData);
        }

        [Fact]
        public void FilesAreShownListedCopiedAndDeleted()
        {
            string file = _base + "/note.txt";
            File.WriteAllText(file, "a note");

            Assert.Equal("a note", _universe.DisplayFileContent(file));
            Assert.Equal("[\"Q1\",\"Q2\"]", _universe.ListFolderContent(_questions));
            // The copies folder does not exist beforehand. The call returns the path of the copy.
            string copy = _universe.CopyFileToDirectory(file, _base + "/copies");
            Assert.Equal("a note", File.ReadAllText(copy));
            _universe.DeleteExistingFile(copy);
            Assert.False(File.Exists(copy));
            // Deleting a file that is already gone returns a message containing "not found"
            // instead of throwing.
            Assert.Contains("not found", _universe.DeleteExistingFile(copy));
        }

        [Fact]
        public void AProfileGoesFromQuestionSetToMarksheetAndIsPublished()
        {
            ProfileOperation profile = _universe.UniverseProfileOperation("students", "tutor", "pupil1");
            string folder = profile.CreateProfile();
            string set = profile.CreateQuestionSet("set1");
            profile.AddQuestion("set1.txt", "Q1");
            profile.AddQuestion("set1.txt", "Q2");
            // Adding Q1 a second time leaves the set unchanged, as the asserted set file holds
            // each question once.
            profile.AddQuestion("set1.txt", "Q1");
            string sheet = profile.CreateAnswerSheetForQuestionSet("answers1", set);
            // The answer carries spaces and lower case, yet marking reads it as option B and
            // scores a PASS.
            profile.AddAnswer("answers1.txt", "Q1", " b ");
            // Q2's correct option is A, so this answer fails, giving 1 pass and 1 fail out of 2,
            // which is 50 percent.
            profile.AddAnswer("answers1.txt", "Q2", "B");

            string marksheet = profile.AddMarkingScript("marks1", sheet);

            Assert.Equal(_base + "/students/tutor/pupil1", folder);
            Assert.Equal(new[] { "{\"Q1\":\"Sums\"}", "{\"Q2\":\"Motion\"}" }, File.ReadAllLines(set));
            Assert.Equal(new[] { "{\"Q1\":\" b \"}", "{\"Q2\":\"B\"}" }, File.ReadAllLines(sheet));
            Assert.Equal("[\"answers1.txt\",\"marks1.txt\",\"set1.txt\"]", profile.ListProfileContent());
            var marks = new ReadMarksheet("in", "out").QuestionFileData(marksheet);
            Assert.Equal(("pupil1", "students", sheet), (marks.Reference.profileid, marks.Reference.profiletype, marks.Reference.answersetfile));
            Assert.Equal(("PASS", "B", "Five", "Five"), (marks.Questions[0].result, marks.Questions[0].candidateoption, marks.Questions[0].correctanswer, marks.Questions[0].candidateanswer));
            Assert.Equal(("FAIL", "A", "Four", "Five"), (marks.Questions[1].result, marks.Questions[1].correctoption, marks.Questions[1].correctanswer, marks.Questions[1].candidateanswer));
            Assert.Equal(("50", "1", "1", "2"), (marks.Result.percentagepass, marks.Result.passes, marks.Result.fails, marks.Result.answers));
            // The marksheet date is today's date in yyyy-MM-dd form.
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), marks.Result.date);

            string published = _base + "/Universe/published/science";
            // Publish returns the path of the copy inside the given published folder.
            Assert.Equal(published + "/set1.txt", profile.Publish("set1.txt", published));
            // Here a directory is passed rather than a file, and index 1 again skips the leading
            // entry.
            Assert.Equal(new[] { "Q1", "Q2" }, _universe.GetPublishedFilesContent(published)[1].QuestionList.Select(q => q.Docno));
            profile.Unpublish("set1.txt", published);
            Assert.False(File.Exists(published + "/set1.txt"));
        }

        [Fact]
        public void AnUnknownQuestionAndAnEscapingNameAreRefused()
        {
            ProfileOperation profile = _universe.UniverseProfileOperation("students", "tutor", "pupil1");
            string set = profile.CreateQuestionSet("set1");

            // An unknown docno is refused with a message naming it, and nothing is written to the
            // set file.
            Assert.Contains("Q404", profile.AddQuestion("set1.txt", "Q404"));
            Assert.Empty(File.ReadAllLines(set));
            // A name that climbs out with ../ is refused. Publish returns the argument error text
            // instead of throwing.
            Assert.Equal("The file name must refer to a file inside the profile directory. (Parameter 'shortfilenamewithext')",
                profile.Publish("../../../secret.txt", _base + "/Universe/published"));
        }
    }
}

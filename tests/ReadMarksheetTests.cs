/*
 * Checks how ReadMarksheet.QuestionFileData parses a marksheet holding one JSON object per line.
 * The first line is the reference record and the later lines are questions. The last line also
 * supplies the result summary. A missing file yields empty parts instead of an error.
 */
using System.IO;
using SolmeVex;
using Xunit;

namespace PelraNia.Tests
{
    public class ReadMarksheetTests
    {
        [Fact]
        public void QuestionFileDataReadsReferenceQuestionsAndResult()
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "marks.txt");
            File.WriteAllLines(file, new[]
            {
                "{\"basename\":\"base\",\"profileReferences\":\"tutor\",\"profileid\":\"t1\",\"profiletype\":\"staff\",\"marksheetfile\":\"m1\",\"answersetfile\":\"a1\"}",
                "{\"docno\":\"Q1\",\"result\":\"PASS\",\"correctoption\":\"A\",\"candidateoption\":\"A\"}",
                "{\"docno\":\"Q2\",\"result\":\"FAIL\",\"correctoption\":\"B\",\"candidateoption\":\"C\"}",
                "{\"date\":\"2026-01-01\",\"percentagepass\":\"50\",\"passes\":\"1\",\"fails\":\"1\",\"answers\":\"2\"}",
            });

            var data = new ReadMarksheet("in", "out").QuestionFileData(file);

            Assert.Equal("tutor", data.Reference.profileReferences);
            Assert.Equal("a1", data.Reference.answersetfile);
            // Every line after the first is read as a question, the result line included.
            Assert.Equal(3, data.Questions.Count);
            // Questions[1] is the second line after the reference, the Q2 record whose candidate
            // chose C against a correct B.
            Assert.Equal("FAIL", data.Questions[1].result);
            Assert.Equal("50", data.Result.percentagepass);
            Assert.Equal("2", data.Result.answers);
        }

        [Fact]
        public void QuestionFileDataOfAMissingFileGivesNulls()
        {
            // The path does not exist. The call returns an object whose three parts are all null
            // and does not throw, so callers must check for null before using any part.
            var data = new ReadMarksheet("in", "out").QuestionFileData(Path.Combine(Path.GetTempPath(), "no-such-marksheet.txt"));

            Assert.Null(data.Reference);
            Assert.Null(data.Questions);
            Assert.Null(data.Result);
        }
    }
}

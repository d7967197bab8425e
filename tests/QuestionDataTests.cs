/*
 * Checks how DhDataInfoManager.LoadAll turns a spreadsheet TextAsset into per-grade question rows.
 * The shipped QuestionTable file is checked two ways: every row's generated question must match
 * its answer, and each quiz grid must have enough rows. A small workbook built in memory by
 * Workbook.Make checks which rows are dropped by their grade. LoadAll must run before
 * DhNetDataCenter.InitDatas reads the quizzes and before QuestionDatas is read. Workbook.Make
 * writes only the package parts that link the root to the workbook and on to each sheet.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using Zensator.DinoHatchery;

namespace Tests
{
    /// <summary>
    /// Joins the "Game" collection so xUnit runs these tests one after another with the other game
    /// tests, since they all change static data such as QuestionDatas.
    /// </summary>
    [Collection("Game")]
    public class QuestionDataTests
    {
        /// <summary>
        /// Reads the table from Application.dataPath on every call, so each test loads the real
        /// file itself.
        /// </summary>
        private static TextAsset questionTable() =>
            new TextAsset(File.ReadAllBytes(Path.Combine(Application.dataPath, "Data/00. DataInfo/QuestionTable.txt")));

        [Fact]
        public void LoadAllReadsGradesThreeToSixWithEnoughRowsForEachGrid()
        {
            DhDataInfoManager.LoadAll(questionTable());
            DhNetDataCenter.InitDatas();

            Assert.Equal(new[] { 3, 4, 5, 6 }, DhDataInfoManager.QuestionDatas.Keys.OrderBy(k => k));
            foreach (var quiz in DhNetDataCenter.Quizzes)
            {
                var blocks = quiz.BlockCountX * quiz.BlockCountY;
                var rows = DhDataInfoManager.QuestionDatas[(int)quiz.Grade].Count(q => q.Stage == quiz.Stage);
                // blocks / 2 + blocks % 2 rounds half the grid up: a 3 × 3 grid of 9 blocks needs
                // 4 + 1 = 5 rows of that grade and stage, because each row yields a question block
                // and an answer block.
                Assert.True(blocks / 2 + blocks % 2 <= rows, $"grade {quiz.Grade} stage {quiz.Stage}: {rows} rows");
            }
        }

        [Fact]
        public void EveryQuestionPairsWithItsOwnAnswer()
        {
            DhDataInfoManager.LoadAll(questionTable());

            foreach (var row in DhDataInfoManager.QuestionDatas.Values.SelectMany(r => r))
            {
                DhBlockData question = null, answer = null;
                // Compare must accept the pair MakeAnswerText builds for each row; the message
                // names the failing row by grade, stage and text.
                row.MakeAnswerText(ref question, ref answer);
                Assert.True(DhStageQuizData.Compare(question, answer), $"{row.Grade}-{row.Stage} {row.Question}");
            }
        }

        [Fact]
        public void RowsOutsideGradesThreeToSixAreLeftOut()
        {
            // The Grade column decides the key, not the sheet name: on Grade3 the row for grade 2
            // is dropped and grade 3 kept, and on Grade6 grade 7 is dropped and grade 4 kept.
            var book = Workbook.Make(("Grade3", new[] { new object[] { 2, 1, "Int", "1+1" }, new object[] { 3, 1, "Int", "2+2" } }),
                ("Grade6", new[] { new object[] { 7, 1, "Df", "1.5+0.3" }, new object[] { 4, 2, "Vf", "1/4+2/4" } }));

            DhDataInfoManager.LoadAll(new TextAsset(book));

            // Only grades 3 and 4 remain, each with the single row that survived.
            Assert.Equal(new[] { 3, 4 }, DhDataInfoManager.QuestionDatas.Keys.OrderBy(k => k));
            Assert.Equal("2+2", DhDataInfoManager.QuestionDatas[3].Single().Question);
            Assert.Equal(eQuestionType.Vf, DhDataInfoManager.QuestionDatas[4].Single().QuestionType);
        }
    }

    /// <summary>Writes a small .xlsx workbook: a title row, then the given rows on each sheet.</summary>
    internal static class Workbook
    {
        /// <summary>
        /// The archive leaves the stream open (last constructor argument) because the central
        /// directory is only written when the archive is disposed, so the bytes are copied out
        /// after the using block ends.
        /// </summary>
        public static byte[] Make(params (string name, object[][] rows)[] sheets)
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                void write(string path, string xml)
                {
                    // Disposing the writer closes the entry, and in Create mode only one entry may
                    // be open at a time, so each write must finish before the next one. The
                    // encoding has no byte order mark, so the XML declaration is the first thing
                    // in each part.
                    using var writer = new StreamWriter(zip.CreateEntry(path).Open(), new UTF8Encoding(false));
                    writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml);
                }
                const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
                const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
                write("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                    + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                    + "<Default Extension=\"xml\" ContentType=\"application/xml\"/></Types>");
                write("_rels/.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"r1\" Type=\"{rel}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                // Sheet i gets sheetId i + 1 and relationship r{i + 1}, the same ids the workbook
                // relationships below map to worksheets/sheet{i + 1}.xml.
                write("xl/workbook.xml", $"<workbook xmlns=\"{main}\" xmlns:r=\"{rel}\"><sheets>"
                    + string.Concat(sheets.Select((s, i) => $"<sheet name=\"{s.name}\" sheetId=\"{i + 1}\" r:id=\"r{i + 1}\"/>")) + "</sheets></workbook>");
                write("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                    + string.Concat(sheets.Select((s, i) => $"<Relationship Id=\"r{i + 1}\" Type=\"{rel}/worksheet\" Target=\"worksheets/sheet{i + 1}.xml\"/>")) + "</Relationships>");
                for (int i = 0; i < sheets.Length; i++)
                {
                    // A title row goes ahead of the data, and the test's expected rows leave it
                    // out. An int becomes a numeric cell and anything else an inline string. Cells
                    // carry no references, so columns follow their order in the row.
                    var rows = sheets[i].rows.Prepend(new object[] { "Grade", "Stage", "QuestionType", "Question" });
                    write($"xl/worksheets/sheet{i + 1}.xml", $"<worksheet xmlns=\"{main}\"><sheetData>"
                        + string.Concat(rows.Select(r => "<row>" + string.Concat(r.Select(cell => cell is int n
                            ? $"<c><v>{n}</v></c>" : $"<c t=\"inlineStr\"><is><t>{cell}</t></is></c>")) + "</row>"))
                        + "</sheetData></worksheet>");
                }
            }
            return stream.ToArray();
        }
    }
}

/*
 * Exercises question parsing and answer building on single DhDataInfo_Question rows, as well as
 * DhStageQuizData.Compare pairing and DhUtil.CalculateFraction arithmetic. The make helper fills a
 * grade 3, stage 1 row, calls MakeAnswerText and hands back the question and answer blocks. The
 * tests inspect those blocks field by field or feed them to Compare.
 */
using System.Globalization;
using Xunit;
using Zensator.DinoHatchery;

namespace Tests
{
    [Collection("Game")]
    public class QuestionTests
    {
        private static (DhBlockData question, DhBlockData answer) make(eQuestionType type, string text)
        {
            DhBlockData question = null, answer = null;
            new DhDataInfo_Question { Grade = 3, Stage = 1, QuestionType = type, Question = text }
                .MakeAnswerText(ref question, ref answer);
            return (question, answer);
        }

        [Fact]
        public void IntQuestionMakesItsSumAsAnswer()
        {
            var (question, answer) = make(eQuestionType.Int, "12 + 7");

            Assert.Equal(eSeparatorType.Add, question.SeparatorType);
            // IntValue1 holds both operands in the question, while the answer keeps the sum in its
            // first item: 12 + 7 gives 19.
            Assert.Equal((12, 7), question.IntValue1);
            Assert.Equal(eSeparatorType.None, answer.SeparatorType);
            Assert.Equal(19, answer.IntValue1.first);
        }

        [Fact]
        public void MixedFractionQuestionMakesAReducedMixedAnswer()
        {
            // The bracketed 2 is the whole part, and 1/3 + 1/4 = 4/12 + 3/12 = 7/12, so the answer
            // keeps 2 and 7/12.
            var (question, answer) = make(eQuestionType.Vf, "(2)1/3+1/4");

            Assert.Equal(2, question.Value1);
            Assert.Equal((1, 3), question.IntValue1);
            Assert.Equal((1, 4), question.IntValue2);
            Assert.Equal(eQuestionType.Vf, answer.QuestionType);
            Assert.Equal(2, answer.Value1);
            Assert.Equal((7, 12), answer.IntValue1);
        }

        [Fact]
        public void DecimalQuestionMakesItsSumAsAnswerWhereACommaIsTheDecimalMark()
        {
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE a comma is the decimal mark, so a culture-dependent parse of "1.5" would
            // give a wrong value. The finally block restores the culture for the tests that
            // follow.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var (question, answer) = make(eQuestionType.Df, "1.5+0.3");

                Assert.Equal((1, 5), question.IntValue1);
                Assert.Equal(1.8f, answer.FloatValue.Item1);
                Assert.Equal("1", answer.LeftWord);
                Assert.Equal("8", answer.RightWord);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CompareMatchesEachQuestionWithItsOwnAnswerOnly()
        {
            var pairs = new[]
            {
                make(eQuestionType.Int, "12+7"),
                make(eQuestionType.Int, "56÷7"),
                make(eQuestionType.Vf, "(2)1/3+1/4"),
                make(eQuestionType.Vf, "1/4+2/4"),
                make(eQuestionType.Df, "1.5+0.3"),
            };

            for (int i = 0; i < pairs.Length; i++)
            {
                for (int j = 0; j < pairs.Length; j++)
                {
                    // Each question matches only its own answer, in either argument order, and
                    // never matches itself.
                    Assert.Equal(i == j, DhStageQuizData.Compare(pairs[i].question, pairs[j].answer));
                    Assert.Equal(i == j, DhStageQuizData.Compare(pairs[j].answer, pairs[i].question));
                }
                Assert.False(DhStageQuizData.Compare(pairs[i].question, pairs[i].question));
            }
        }

        [Fact]
        public void WrongAnswerDoesNotMatchItsQuestion()
        {
            DhBlockData question = null, answer = null;
            new DhDataInfo_Question { QuestionType = eQuestionType.Int, Question = "7×8" }
                .MakeAnswerText(ref question, ref answer, false);

            Assert.False(DhStageQuizData.Compare(question, answer));
        }

        [Fact]
        public void CalculateFractionReducesAndSplitsOutTheWholePart()
        {
            // Results are (whole, numerator, denominator): 1/4 + 1/6 = 5/12; 1 2/3 + 2/3 = 7/3 = 2
            // 1/3; 1/2 ÷ 1/4 = 2 gives (2, 0, 1); 3/4 - 2/4 = 1/4.
            Assert.Equal((0, 5, 12), DhUtil.CalculateFraction(0, (1, 4), 0, (1, 6), '+'));
            Assert.Equal((2, 1, 3), DhUtil.CalculateFraction(1, (2, 3), 0, (2, 3), '+'));
            Assert.Equal((2, 0, 1), DhUtil.CalculateFraction(0, (1, 2), 0, (1, 4), '÷'));
            Assert.Equal((0, 1, 4), DhUtil.CalculateFraction(0, (3, 4), 0, (2, 4), '-'));
        }
    }
}

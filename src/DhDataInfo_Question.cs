/*
 * Turns one question row from a sheet into block data for the question and for its answer, and
 * holds the arithmetic helpers that do this. MakeAnswerText splits the text at its operator and
 * then reads the operands by QuestionType: whole numbers, fractions or mixed fractions, or
 * decimals. It computes the result through DhUtil and can shift that result on purpose to make a
 * wrong answer. Fraction results come back as a whole part, a numerator and a denominator reduced
 * by CalculateGcd. A call also rewrites Question without its spaces.
 */
using Zensator.DinoHatchery.Data;
using FlexFramework.Excel;
using System;
using UnityEngine;

namespace Zensator.DinoHatchery
{
    /// <summary>
    /// The Column attributes bind the fields by index to a row's columns, in the order Grade,
    /// Stage, QuestionType, Question.
    /// </summary>
    [Serializable]
    [Table(new int[] { 0 })]
    public class DhDataInfo_Question : JDataInfo
    {
        [Column(0)]
        public int Grade;
        [Column(1)]
        public int Stage;
        [Column(2)]
        public eQuestionType QuestionType;
        [Column(3)]
        public string Question;

        // Splits Question at the first operator found in DhRoot.Separator, with spaces removed on
        // both sides. It then fills both block datas. When isAnswer is false, the answer is
        // shifted by a random amount so it is wrong. Example: "12 + 7" gives left "12", right "7"
        // and '+'.
        public void MakeAnswerText(ref DhBlockData questionBlockData, ref DhBlockData answerBlockData, bool isAnswer = true)
        {
            // The space is only a placeholder. It stays only when no operator is found, and that
            // case returns below.
            var separator = ' ';
            var left = "";
            var right = "";
            var found = false;

            // Only the first operator splits the text. Everything after it, including more
            // operators, goes into right. An operator at the first non-space position is taken as
            // the split, so a leading '-' leaves left empty.
            for (int i = 0; i < Question.Length; ++i)
            {
                if (Question[i] == ' ')
                {
                    continue;
                }

                for (int j = 0; j < DhRoot.Separator.Length; ++j)
                {
                    if (Question[i] == DhRoot.Separator[j])
                    {
                        separator = DhRoot.Separator[j];

                        // Skip the operator so it goes into neither word. This inner loop runs to
                        // the end of the text, so the outer loop has nothing left once found is
                        // set.
                        ++i;
                        for (; i < Question.Length; ++i)
                        {
                            if (Question[i] == ' ')
                            {
                                continue;
                            }

                            right += Question[i];
                        }

                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    break;
                }

                left += Question[i];
            }

            // With no operator the error is logged and the method returns, leaving both ref
            // arguments as the caller passed them.
            if (!found)
            {
                Debug.LogError(string.Format("Data Error!! [{0}학년 {1}스테이지 {2}타입 {3}문제]", Grade, Stage, QuestionType, Question));
                return;
            }

            questionBlockData = new DhBlockData
            {
                QuestionType = QuestionType,
                LeftWord = left,
                RightWord = right,
                Separator = separator,
            };

            // Keeps the spaceless form, so "12 + 7" is stored as "12+7" and a later call splits it
            // the same way.
            Question = left + separator + right;
            switch (separator)
            {
                case '+'://Add
                    questionBlockData.SeparatorType = eSeparatorType.Add;
                    break;
                case '-'://Min
                    questionBlockData.SeparatorType = eSeparatorType.Min;
                    break;
                case '×'://Mul
                    questionBlockData.SeparatorType = eSeparatorType.Mul;
                    break;
                case '÷'://Div
                    questionBlockData.SeparatorType = eSeparatorType.Div;
                    break;
                case ' ':
                    questionBlockData.SeparatorType = eSeparatorType.None;
                    break;
                default:
                    questionBlockData.SeparatorType = eSeparatorType.None;
                    break;
            }

            answerBlockData = new DhBlockData()
            {
                QuestionType = QuestionType
            };

            char splitter;
            switch (QuestionType)
            {
                case eQuestionType.Int:
                    // Both words are read with ToInt into IntValue1, and the answer's second slot
                    // is fixed at 1. With '÷' CalculateInt uses integer division, so 7÷2 gives 3.
                    questionBlockData.IntValue1 = (left.ToInt(), right.ToInt());

                    if (isAnswer)
                    {
                        answerBlockData.IntValue1 = (DhUtil.CalculateInt(questionBlockData.IntValue1.first, questionBlockData.IntValue1.second, separator), 1);
                    }
                    else
                    {
                        // Unity's integer Random.Range leaves out its upper bound, so the offset
                        // is 1 to 9. It never equals the true answer: 12+7 with an offset of 4
                        // gives 23.
                        int random = UnityEngine.Random.Range(1, 10);
                        answerBlockData.IntValue1 = (DhUtil.CalculateInt(questionBlockData.IntValue1.first, questionBlockData.IntValue1.second, separator) + random, 1);
                    }
                    break;
                case eQuestionType.Vf:
                    var leftmixLV = 0;
                    var leftmixRV = 0;
                    var leftmixRightLV = 1;

                    var rightmixLV = 0;
                    var rightmixRV = 0;
                    var rightmixRightLV = 1;

                    string mixLV, mixRV;
                    string LV, RV;
                    var isLeftMixed = false;
                    // A mixed fraction is written with the whole part before ')'. For "(2)3/4",
                    // IsMixedFraction gives "2" and "3/4", so Value1 takes the whole part 2 and
                    // IntValue1 takes (3, 4).
                    if (DhUtil.IsMixedFraction(out mixLV, out mixRV, in left))
                    {
                        splitter = '/';
                        if (DhUtil.IsFraction(out LV, out RV, mixRV, splitter))
                        {
                            leftmixLV = mixLV.ToInt();
                            leftmixRV = LV.ToInt();
                            leftmixRightLV = RV.ToInt();

                            questionBlockData.Value1 = leftmixLV;
                            questionBlockData.IntValue1 = (leftmixRV, leftmixRightLV);
                            isLeftMixed = true;
                        }
                    }

                    // Without a usable mixed form, "3/4" becomes (3, 4) and a plain whole number
                    // becomes (n, 1), so every operand reaches CalculateFraction with a
                    // denominator.
                    if (!isLeftMixed)
                    {
                        splitter = '/';
                        if (DhUtil.IsFraction(out LV, out RV, left, splitter))
                        {
                            leftmixRV = LV.ToInt();
                            leftmixRightLV = RV.ToInt();

                            questionBlockData.IntValue1 = (leftmixRV, leftmixRightLV);
                        }
                        else
                        {
                            leftmixRV = left.ToInt();
                            questionBlockData.IntValue1 = (leftmixRV, 1);
                        }
                    }

                    var isRightMixed = false;
                    if (DhUtil.IsMixedFraction(out mixLV, out mixRV, in right))
                    {
                        splitter = '/';
                        if (DhUtil.IsFraction(out LV, out RV, mixRV, splitter))
                        {
                            rightmixLV = mixLV.ToInt();
                            rightmixRV = LV.ToInt();
                            rightmixRightLV = RV.ToInt();

                            questionBlockData.Value2 = rightmixLV;
                            questionBlockData.IntValue2 = (rightmixRV, rightmixRightLV);
                            isRightMixed = true;
                        }
                    }

                    if (!isRightMixed)
                    {
                        splitter = '/';
                        if (DhUtil.IsFraction(out LV, out RV, right, splitter))
                        {
                            rightmixRV = LV.ToInt();
                            rightmixRightLV = RV.ToInt();

                            questionBlockData.IntValue2 = (rightmixRV, rightmixRightLV);
                        }
                        else
                        {
                            rightmixRV = right.ToInt();
                            questionBlockData.IntValue2 = (rightmixRV, 1);
                        }
                    }

                    if (isAnswer)
                    {
                        // CalculateFraction first folds the whole parts into the numerators. It
                        // then returns (whole, remainder numerator, denominator), which is split
                        // here into Value1 and IntValue1.
                        var tempData = DhUtil.CalculateFraction(questionBlockData.Value1, questionBlockData.IntValue1, questionBlockData.Value2
                            , questionBlockData.IntValue2, separator);

                        answerBlockData.Value1 = tempData.first;

                        answerBlockData.IntValue1 = (tempData.second, tempData.third);

                        // A denominator of 1 means the result is whole. The whole part is folded
                        // into first and the type becomes Int. Example: 1/2+1/2 gives (1, 0, 1),
                        // so first = 0 + 1*1 = 1.
                        if (1 == answerBlockData.IntValue1.second)
                        {
                            answerBlockData.IntValue1.first += answerBlockData.Value1 * answerBlockData.IntValue1.second;
                            answerBlockData.QuestionType = eQuestionType.Int;
                        }
                    }
                    else
                    {
                        // The wrong answer adds 1 to 9 to the left numerator before the
                        // calculation. Example: 1/2+1/2 with an offset of 3 computes 4/2+1/2 = 5/2
                        // and returns (2, 1, 2), so Value1 is 2 and IntValue1 is (1, 2).
                        int random = UnityEngine.Random.Range(1, 10);

                        var tempData = DhUtil.CalculateFraction(questionBlockData.Value1, (random + questionBlockData.IntValue1.first, questionBlockData.IntValue1.second), questionBlockData.Value2
                            , questionBlockData.IntValue2, separator);

                        answerBlockData.Value1 = tempData.first;

                        answerBlockData.IntValue1 = (tempData.second, tempData.third);

                        if (1 == answerBlockData.IntValue1.second)
                        {
                            answerBlockData.IntValue1.first += answerBlockData.Value1 * answerBlockData.IntValue1.second;
                            answerBlockData.QuestionType = eQuestionType.Int;
                        }
                    }
                    break;
                case eQuestionType.Df:
                    float leftDF;
                    // The decimals are parsed with the invariant culture, so '.' is always the
                    // decimal point. On failure both block datas are already assigned, so the
                    // caller is left with the split words and an answer that has only its type
                    // set.
                    if (!float.TryParse(left, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out leftDF))
                    {
                        Debug.LogError("QuestionType: Df [" + left + "] Error!!");
                        return;
                    }

                    float rightDF;
                    if (!float.TryParse(right, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out rightDF))
                    {
                        Debug.LogError("QuestionType: Df [" + right + "] Error!!");
                        return;
                    }

                    string tempIntRight, tempIntLeft;

                    splitter = '.';
                    // The words are split at '.' into integer and fraction digits, so "3.25"
                    // becomes the ToInt values of "3" and "25". A word without a point becomes (n,
                    // 0).
                    if (DhUtil.IsFraction(out tempIntLeft, out tempIntRight, left, splitter))
                    {
                        questionBlockData.IntValue1 = (tempIntLeft.ToInt(), tempIntRight.ToInt());
                    }
                    else
                    {
                        questionBlockData.IntValue1 = (left.ToInt(), 0);
                    }

                    splitter = '.';
                    if (DhUtil.IsFraction(out tempIntLeft, out tempIntRight, right, splitter))
                    {
                        questionBlockData.IntValue2 = (tempIntLeft.ToInt(), tempIntRight.ToInt());
                    }
                    else
                    {
                        questionBlockData.IntValue2 = (right.ToInt(), 0);
                    }

                    questionBlockData.FloatValue = (leftDF, rightDF);

                    string answer = "";
                    if (isAnswer)
                    {
                        var result = DhUtil.CalculateFloat(leftDF, rightDF, separator);
                        // The result is rounded to two decimals, so float error such as 0.1+0.2
                        // reaches the text as "0.3".
                        result = (float)System.Math.Round(result, 2);
                        answer = result.ToString(System.Globalization.CultureInfo.InvariantCulture);

                        answerBlockData.FloatValue = (result, 0);
                    }
                    else
                    {
                        // The wrong answer adds 0.1 to 0.9 and rounds again. For example, 1.5 with
                        // 0.3 gives 1.8.
                        var rnd = UnityEngine.Random.Range(1, 10) * 0.1f;

                        var result = DhUtil.CalculateFloat(leftDF, rightDF, separator);
                        result = (float)System.Math.Round(result, 2);
                        result += rnd;
                        result = (float)System.Math.Round(result, 2);

                        answer = result.ToString(System.Globalization.CultureInfo.InvariantCulture);

                        answerBlockData.FloatValue = (result, 0);
                    }

                    var tempAnswerLeft = "";
                    var tempAnswerRight = "";
 

                    // The answer text is split at its decimal point, so "2.75" sets LeftWord "2"
                    // and RightWord "75". Text without a point leaves both words unset on the
                    // answer.
                    for (int i = 0; i < answer.Length; ++i)
                    {
                        if (answer[i] == '.')
                        {
                            for(int j =0; j < i; ++j)
                            {
                                tempAnswerLeft += answer[j];
                            }

                            for (int j = i + 1; j < answer.Length; ++j)
                            {
                                tempAnswerRight += answer[j];
                            }

                            answerBlockData.LeftWord = tempAnswerLeft;
                            answerBlockData.RightWord = tempAnswerRight;
                            break;
                        }
                    }

                    // For a whole result such as "4", no point was found, so the whole text
                    // becomes the integer part.
                    if(string.IsNullOrEmpty(tempAnswerLeft))
                    {
                        tempAnswerLeft = answer;
                    }
                    
                    // The answer becomes Int when its fraction digits are all zeros or there are
                    // none. "4" has an empty right part, so 0 >= 0 holds and the answer is (4, 0),
                    // while "2.75" stays a decimal with (2, 75).
                    var zeroCount = 0;
                    for(int i =0; i < tempAnswerRight.Length; ++i)
                    {
                        if(tempAnswerRight[i] == '0')
                        {
                            zeroCount += 1;
                        }
                    }

                    if(zeroCount >= tempAnswerRight.Length)
                    {
                        answerBlockData.QuestionType = eQuestionType.Int;

                        answerBlockData.IntValue1 = (tempAnswerLeft.ToInt(), 0);
                    }
                    else
                    {
                        answerBlockData.IntValue1 = (tempAnswerLeft.ToInt(), tempAnswerRight.ToInt());
                    }
                    break;    
            }
        }
    }

    /// <summary>
    /// Static text splitters and arithmetic for the question parser. Fractions are passed as
    /// (numerator, denominator) pairs, with any whole part kept separately.
    /// </summary>
    public static class DhUtil
    {
        /// <summary>
        /// Splits at the first ')' after the first character and drops the first character of the
        /// left part. So "(2)3/4" gives lv "2" and rv "3/4". When there is no such ')', both
        /// outputs are empty and the result is false.
        /// </summary>
        public static bool IsMixedFraction(out string lv, out string rv, in string word)
        {
            char splitter = ')';
            if (IsFraction(out lv, out rv, in word, in splitter))
            {
                var leftWord = lv;
                lv = "";
                for (int i = 1; i < leftWord.Length; ++i)
                {
                    lv += leftWord[i];
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splits at the first separator after index 0 only. "1/2/3" gives "1" and "2/3", and a
        /// leading separator such as "/3" does not count and returns false with both outputs empty.
        /// </summary>
        public static bool IsFraction(out string lV, out string rV, in string word, in char separator = '/')
        {
            lV = "";
            rV = "";

            for (int i = 0; i < word.Length; ++i)
            {
                if (0 < i && word[i] == separator)
                {
                    for (int j = 0; j < i; ++j)
                    {
                        lV += word[j];
                    }

                    for (int j = i + 1; j < word.Length; ++j)
                    {
                        rV += word[j];
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any character other than the four operators gives 0. Division truncates toward zero.
        /// </summary>
        public static int CalculateInt(int left, int right, char separator)
        {
            switch (separator)
            {
                case '+':
                    return left + right;
                case '-':
                    return left - right;
                case '×':
                    return left * right;
                case '÷':
                    return left / right;
            }
            return 0;
        }

        /// <summary>
        /// Float division by zero follows IEEE rules and gives infinity or NaN rather than
        /// throwing.
        /// </summary>
        public static float CalculateFloat(float left, float right, char separator)
        {
            switch (separator)
            {
                case '+':
                    return left + right;
                case '-':
                    return left - right;
                case '×':
                    return left * right;
                case '÷':
                    return left / right;
            }
            return 0;
        }

        /// <summary>
        /// Returns (whole part, remainder numerator, denominator) for a op b, where a and b are the
        /// whole parts of mixed numbers and fa and fb are their fractions.
        /// </summary>
        public static (int first, int second, int third) CalculateFraction(int a, (int first, int second) fa, int b, (int first, int second) fb, char separator)
        {
            int aa = fa.first;
            int ab = fa.second;

            int ba = fb.first;
            int bb = fb.second;

            // A whole part is folded into its numerator only when it is positive. So 1 and 1/2
            // becomes 3/2, and a whole part of zero or below is ignored.
            if (0 < a)
            {
                aa += a * ab;
            }

            if (0 < b)
            {
                ba += b * bb;
            }

            switch (separator)
            {
                // The fractions are added over the reduced common denominator. Example: 1/4+1/6
                // has a gcd of 2, so rv = 1*3 + 1*2 = 5 and lv = 12. 5/12 is already reduced, so
                // the result is (0, 5, 12). For 1 1/2 + 2/3 the sum is 13/6, which gives (2, 1,
                // 6).
                case '+'://Add
                    {
                        var v = CalculateGcd(ab, bb); //최대약분
                        var rv = (aa * (bb / v)) + (ba * (ab / v));
                        var lv = ab * (bb / v);

                        v = CalculateGcd(rv, lv); //최대약분

                        rv /= v;
                        lv /= v;

                        var lvn = rv / lv;
                        rv = rv % lv;

                        return (lvn, rv, lv);
                    }
                // This is the same as addition with the second term subtracted. A zero result such
                // as 1/2-1/2 gives gcd(0, 4) = 4 and so (0, 0, 1).
                case '-'://Min
                    {
                        var v = CalculateGcd(ab, bb); //최대약분
                        var rv = (aa * (bb / v)) - (ba * (ab / v));
                        var lv = ab * (bb / v);

                        v = CalculateGcd(rv, lv); //최대약분
                        rv /= v;
                        lv /= v;

                        var lvn = rv / lv;
                        rv = rv % lv;

                        return (lvn, rv, lv);
                    }
                // The numerators are multiplied together, as are the denominators. Example:
                // 2/3×3/4 gives 6/12, which the gcd of 6 reduces to (0, 1, 2).
                case '×'://Mul
                    {
                        var rv = aa * ba;
                        var lv = ab * bb;

                        var v = CalculateGcd(rv, lv); //최대약분
                        rv /= v;
                        lv /= v;

                        var lvn = rv / lv;
                        rv = rv % lv;

                        return (lvn, rv, lv);
                    }
                // Division multiplies by the inverted second fraction. Example: 1/2÷1/4 gives 4/2,
                // which reduces to 2/1, so the result is (2, 0, 1).
                case '÷'://Div
                    {
                        var rv = aa * bb;
                        var lv = ab * ba;

                        var v = CalculateGcd(rv, lv); //최대약분
                        rv /= v;
                        lv /= v;

                        var lvn = rv / lv;
                        rv = rv % lv;

                        return (lvn, rv, lv);
                    }
            }
            // An unknown operator gives (0, 0, 0).
            return (0, 0, 0);
        }

        /// <summary>
        /// This is Euclid's remainder loop. gcd(12, 18) goes 18,12 then 12,6 then 6,0 and returns
        /// 6. A num2 of 0 returns num1 unchanged, and the sign follows the operands, so gcd(-1, 2)
        /// returns -1.
        /// </summary>
        public static int CalculateGcd(int num1, int num2)
        {
            for (var temp = 0; num2 != 0; num2 = temp)
            {
                temp = num1 % num2;
                num1 = num2;
            }

            return num1;
        }

        /// <summary>
        /// A denominator of 1 prints only the numerator, so (3, 1) gives "3" and (3, 4) gives
        /// "3/4".
        /// </summary>
        public static string FractionToString(this (int first, int second) fraction)
        {
            if (1 == fraction.second)
            {
                return fraction.first.ToString();
            }
            else
            {
                return fraction.first + "/" + fraction.second;
            }
        }
    }
}

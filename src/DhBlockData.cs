/*
 * Plain data holder with no behaviour: one block's question, separator and block types, its left
 * and right words, and integer and float value pairs, where Value1 holds the answer and Value2 the
 * question value.
 */
#region using


using UnityEngine;
using UnityEngine.Events;

using Newtonsoft.Json;

#endregion

namespace Zensator.DinoHatchery
{
    // 기획 데이터 참조 클래스
    public class DhBlockData
    {
        public eQuestionType QuestionType;
        public eSeparatorType SeparatorType;
        public eBlockType BlockType;
        public char Separator;
        public string LeftWord;
        public string RightWord;
        public int Value1;                          // 정답값
        public (int first, int second) IntValue1;
        public int Value2;                          // 문제값
        public (int, int) IntValue2;
        public (float, float) FloatValue;
    }
}

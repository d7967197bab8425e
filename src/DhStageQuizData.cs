/*
 * Turns one network quiz row into a playable board. It dequeues block texts in matching pairs and
 * shuffles their positions. It then freezes some blocks next to IceNeighbor blocks that unlock
 * them, marks trap blocks, and raises AnswerCount to the number of pairs Compare can find. Compare
 * is the single match rule: one block carries a separator and the other none, and the evaluated
 * expression must equal the result. BlockDatas is row-major with BlockCountX columns, the same
 * layout DhStageQuiz uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zensator.DinoHatchery
{
	public class DhStageQuizData
	{
		public eQuizType QuizType;
		public string Question;
		public DhBlockData[] BlockDatas;
		public int TrapBlockCount = 1;
		public int IceBlockCount = 1;
		public int BlockCountX = 1;
		public int BlockCountY = 1;
		public int AnswerCount = 1;

		public DhStageQuizData(DhNetData_Quiz netData)
		{
			QuizType = netData.QuizType;
			Question = netData.Question;
			BlockCountX = netData.BlockCountX;
			BlockCountY = netData.BlockCountY;
			AnswerCount = netData.AnswerCount;
            // SubStage is used 1-based here; a stage setting without traps or ice zeroes those
            // counts regardless of the row.
            var stageSetting = DhRoot.Instance.StageSetting[DhNetDataCenter.SubStage - 1];
			TrapBlockCount = stageSetting.UseTrapBlock ? netData.TrapBlockCount : 0;
            IceBlockCount = stageSetting.UseIceBlock ? netData.IceBlockCount : 0;
            
            int blockCount = BlockCountX * BlockCountY;
			// Number of pairs. Each dequeued entry fills slot i and its partner i + answerCount,
			// so a 3x3 board dequeues 4 entries for pairs plus 1 for the odd cell.
			int answerCount = blockCount / 2;

			BlockDatas = new DhBlockData[blockCount];
			var iceProvableQuestions = new List<(DhBlockData,DhBlockData)>();

			int pairCount = 0;
			{
				for (int i = 0; i < answerCount; i++)
				{
					var copyBlockData = DhNetData_Quiz.s_CopyBlockDatas.Dequeue();
					bool isIceProvable = true;
					copyBlockData.MakeAnswerText(ref BlockDatas[i], ref BlockDatas[i + answerCount], isIceProvable);
					// Every generated pair is recorded as an ice candidate.
					if (isIceProvable)
					{
						iceProvableQuestions.Add((BlockDatas[i], BlockDatas[i + answerCount]));
					}
				}
				if (blockCount % 2 == 1)
				{
					var copyBlockData = DhNetData_Quiz.s_CopyBlockDatas.Dequeue();
					DhBlockData null_block = null;
					// The odd cell gets a block whose partner slot is a local null, so it has no
					// pair on the board.
					copyBlockData.MakeAnswerText(ref BlockDatas[blockCount - 1], ref null_block, true);
				}
			}

			// A shuffled visiting order for trap placement, separate from the shuffle of
			// BlockDatas.
			var cardIndexs = new List<int>();
			for (int i = 0; i < blockCount; i++)
				cardIndexs.Add(i);
			JUtil.Shuffle(cardIndexs);
            JUtil.Shuffle(BlockDatas);
			#region IceBlocks
			// Each ice consumes two candidate pairs. One member of the first pair becomes Ice; the
			// second pair is the key, and its members next to the ice become IceNeighbor so
			// answering them thaws it. Placement stops once fewer than two candidates remain.
			for (int i = IceBlockCount; i > 0 && iceProvableQuestions.Count > 1; i-- )
			{
				JUtil.Shuffle(iceProvableQuestions);
				var iceBlock = iceProvableQuestions[0];
				iceProvableQuestions.RemoveAt(0);
				var nonIceBlock = iceProvableQuestions[0];
				iceProvableQuestions.RemoveAt(0);
				var iceData = UnityEngine.Random.Range(0, 2) == 0 ? iceBlock.Item1 : iceBlock.Item2;
				if (iceData == null)
				{
					UnityEngine.Debug.LogWarning("blockData is null!!");
					break;
				}
					

				var neighborList = new List<int>();
				for (int j = 0; j < blockCount; j++)
				{
					if(BlockDatas[j] == iceData)
					{
						if (0 <= j - BlockCountX)
							neighborList.Add(j - BlockCountX);
						if (j + BlockCountX < blockCount)
							neighborList.Add(j + BlockCountX);
						if (0 < j % BlockCountX)
							neighborList.Add(j - 1);
						if (j % BlockCountX < BlockCountX - 1)
							neighborList.Add(j + 1);
						break;
					}
				}
				// Blocks already frozen or thawing an earlier ice keep their role and place.
				neighborList.RemoveAll(idx => BlockDatas[idx].BlockType != eBlockType.None);
				if (neighborList.Count > 0)
				{
					iceData.BlockType = eBlockType.Ice;
					int origCount = neighborList.Count;
					JUtil.Shuffle(neighborList);
					int n = 0;
					while (n < neighborList.Count)
					{
						int neighborIdx = neighborList[n];
						if (BlockDatas[neighborIdx] == nonIceBlock.Item1 || BlockDatas[neighborIdx] == nonIceBlock.Item2)
						{
							BlockDatas[neighborIdx].BlockType = eBlockType.IceNeighbor;
							neighborList.RemoveAt(n);
						}
						else
							n++;
					}


					// If no neighbour belonged to the key pair, one key member is swapped into the
					// first neighbour cell. In both branches, every remaining free neighbour
					// becomes IceNeighbor.
					if (origCount == neighborList.Count)
					{
						var nonChangableBlock = UnityEngine.Random.Range(0, 2) == 1 ? nonIceBlock.Item1 : nonIceBlock.Item2;
						var nonChangableIdx = 0;
						for(; nonChangableIdx < blockCount; nonChangableIdx++)
							if(BlockDatas[nonChangableIdx] == nonChangableBlock)
								break;
						var temp = BlockDatas[neighborList[0]];
						BlockDatas[neighborList[0]] = BlockDatas[nonChangableIdx];
						BlockDatas[nonChangableIdx] = temp;
						foreach (var idx in neighborList)
							BlockDatas[idx].BlockType = eBlockType.IceNeighbor;
					}
					else
					{
						foreach (var idx in neighborList)
							BlockDatas[idx].BlockType = eBlockType.IceNeighbor;
					}
				}
			}
			#endregion

			{
				int indexIndex = 0;
				// Walks cells in shuffled order, marking the first TrapBlockCount cells still of
				// type None; e.g. with order 5, 0, 3 and cell 5 iced, cells 0 and 3 become traps
				// when two are needed.
				for (int i = 0; i < TrapBlockCount; indexIndex++)
				{
					if (cardIndexs.Count <= indexIndex || BlockDatas.Length <= indexIndex)
						break;

					var index = cardIndexs[indexIndex];
					if (BlockDatas[index].BlockType == eBlockType.None)
					{
						BlockDatas[index].BlockType = eBlockType.Trap;
						i++;
					}
				}

				pairCount = 0;

				// Greedy matching on a copy: each matched pair is nulled so no block counts twice.
				// pairCount includes ice and trap blocks.
				var bdList = new List<DhBlockData>();
				foreach (var bd in BlockDatas)
					bdList.Add(bd);
				for (int i = 0; i < bdList.Count; ++i)
				{
					var dataA = bdList[i];
					if (null != dataA)
					{
						for (int j = 0; j < bdList.Count; ++j)
						{
							var dataB = bdList[j];
							if (null != dataB)
							{
								if (i != j)
								{
									if (true == Compare(dataA, dataB))
                                    {
										bdList[i] = bdList[j] = null;
										pairCount++;
										break;
									}
								}
							}
						}
					}
				}
				// The row's AnswerCount acts as a floor; a board with more findable pairs raises
				// it.
				AnswerCount = UnityEngine.Mathf.Max(netData.AnswerCount, pairCount);
			}
        }

		/// <summary>
		/// Symmetric in a and b. The first test rejects two results, two expressions, or equal
		/// separators. Df rounds the computed value to two places with Math.Round's default
		/// round-half-to-even rule before an exact float comparison.
		/// </summary>
		public static bool Compare(DhBlockData a, DhBlockData b)
		{
			if (a.SeparatorType == b.SeparatorType || (eSeparatorType.None != a.SeparatorType && eSeparatorType.None != b.SeparatorType) || (eSeparatorType.None == a.SeparatorType && eSeparatorType.None == b.SeparatorType))
				return false;

			DhBlockData expression, result;
			if (eSeparatorType.None == a.SeparatorType)
			{
				expression = b;
				result = a;
			}
			else
			{
				expression = a;
				result = b;
			}

			switch (expression.QuestionType)
			{
				case eQuestionType.Int:
					if (eQuestionType.Int != result.QuestionType)
						return false;
					// E.g. if CalculateInt on the expression's two ints and separator yields 12,
					// the expression matches a result block whose first int is 12.
					return DhUtil.CalculateInt(expression.IntValue1.Item1, expression.IntValue1.Item2, expression.Separator) == result.IntValue1.Item1;
				case eQuestionType.Vf:
					var replaceValue = DhUtil.CalculateFraction(expression.Value1, expression.IntValue1, expression.Value2, expression.IntValue2, expression.Separator);
					// All three parts of the computed fraction must equal the result's Value1 and
					// both IntValue1 parts.
					if (replaceValue.Item1 == result.Value1 && replaceValue.Item2 == result.IntValue1.Item1 && replaceValue.Item3 == result.IntValue1.Item2)
						return true;
					return false;
				case eQuestionType.Df:
					if ((float)Math.Round(DhUtil.CalculateFloat(expression.FloatValue.Item1, expression.FloatValue.Item2, expression.Separator), 2) == result.FloatValue.Item1)
						return true;
					return false;
				default:
					return false;
			}
		}
	}
}

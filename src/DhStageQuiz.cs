/*
 * Runs the quiz board. InitStage turns network quiz rows for the current grade and stage into
 * DhStageQuizData. BuildNextBlocks then lays out the first quiz, and a later one once the current
 * quiz has no answers left or no matching pair remains. Blocks are instantiated on the first build
 * and when the grid size changes; otherwise the existing blocks flip face down diagonal by
 * diagonal, take the new data and flip back, driven by Update. CheckQuizAnswer judges two selected
 * blocks, and the hint, shuffle and fever-colour helpers all read _blocks as a row-major grid
 * sized by _prevBlockCountX and _prevBlockCountY.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Zensator.DinoHatchery
{
	public class DhStageQuiz : DhBaseObject
	{
		public Transform QuestionRoot;
		public Transform WrongRoot;
		public GameObject QuestionTextPrefab;
		public GameObject QuestionBlankPrefab;
		public GameObject StageBlockPrefab;
		public Transform StageBlockRoot;

		/// <summary>
		/// Row-major board: the block at row i, column j sits at j + i * _prevBlockCountX. Every
		/// index calculation in this class depends on the order BuildBlocks creates.
		/// </summary>
		private List<DhStageQuizBlock> _blocks = new List<DhStageQuizBlock>();
		/// <summary>
		/// Filled by CheckQuizAnswer in grid order, one slot per side of the candidate pair.
		/// </summary>
		private DhStageQuizBlock[] _selectBlocks = new DhStageQuizBlock[2];
		/// <summary>
		/// The pair shown by the last hint activation, kept so SetHintBlocks(false) can hide it.
		/// </summary>
		private DhStageQuizBlock[] _hintBlocks = new DhStageQuizBlock[2];
		private List<Text> _questionTexts = new List<Text>();
		/// <summary>
		/// Text components inside instantiated blank prefabs; a wrong answer clears their text.
		/// </summary>
		private List<Text> _blankTexts = new List<Text>();
		private List<DhStageQuizData> QuizDatas = new List<DhStageQuizData>();

		/// <summary>
		/// Fever checkerboard phase; flipping it on each interval swaps Fever1 and Fever2 on every
		/// block.
		/// </summary>
		private bool _isPoppingSwap = false;
		private float _poppingSwapDelay = 0.0f;
		/// <summary>
		/// Seconds of scaled time between fever colour swaps.
		/// </summary>
		private const float PoppingSwapItv = 0.5f;

		/// <summary>
		/// Diagonal groups for the staged flip. ReverseAllBlocks appends its groups and indexes
		/// them from zero, so the list must be empty when a flip starts; it is cleared in InitStage
		/// and when the staging action finishes.
		/// </summary>
		List<List<DhStageQuizBlock>> _stageQuizBlockGroupList = new List<List<DhStageQuizBlock>>();
		
		/// <summary>
		/// Size of the grid currently held in _blocks, which can differ from CurrentQuiz until the
		/// board is rebuilt.
		/// </summary>
		private int _prevBlockCountX = 1, _prevBlockCountY = 1;
		private int _quizIndex = 0, _prevQuizIndex = 0;
		public List<DhStageQuizBlock> Blocks { get { return _blocks; } }
		public bool IsActiveHint { get; set; } = false;

		/// <summary>
		/// _createBlock makes BuildBlocks destroy and instantiate blocks instead of flipping the
		/// existing ones; _changeBlock makes BuildNextBlocks build the quiz at _quizIndex without
		/// searching the board.
		/// </summary>
		private bool _createBlock = false, _changeBlock = false;
		
		public DhStageQuizData CurrentQuiz
		{
			get
			{
				// Null once _quizIndex has moved past the last quiz; the methods below return
				// early on null.
				if (QuizCount > _quizIndex)
					return QuizDatas[_quizIndex];

				return null;
			}
		}

		public int QuizCount { get { return QuizDatas.Count; } }

		public int AllAnswerCount { get; set; } = 0;

		private JScheduledEvent _poppingBlockSE;
		float _trapColorDelay = 0.0f;
		JScheduledEvent _trapColorSE;

		public void Awake()
		{
			// The fever timer is only created here, not started; SetPoppingBlocks starts and stops
			// it.
			if (_poppingBlockSE == null)
			{
				_poppingBlockSE = new JScheduledEventInst(0.015f, () =>
				{
					// Advances by the game time scale, so fever swaps slow down or speed up with
					// DhScene_MainGame.TimeScale.
					_poppingSwapDelay += 0.015f * DhScene_MainGame.TimeScale;
					if (_poppingSwapDelay > PoppingSwapItv)
					{
						int size = _prevBlockCountY * _prevBlockCountX;
						for (int i = 0; i < size; i++)
						{
							var block = _blocks[i];
							if (null == block)
								continue;

							// With an odd column count, plain index parity already alternates
							// across rows; e.g. with 3 columns, indexes 0,1,2 / 3,4,5 give colours
							// A,B,A / B,A,B.
							if (1 == _prevBlockCountX % 2)
							{
								block.SetBlockColorType((_isPoppingSwap ? i % 2 : (i + 1) % 2) == 0 
									? DhStageQuizBlock.eBlockColorType.Fever1 
									: DhStageQuizBlock.eBlockColorType.Fever2);
							}
							else if (1 == i / _prevBlockCountX % 2)	
							{
								block.SetBlockColorType((_isPoppingSwap ? i % 2 : (i + 1) % 2) == 0
									? DhStageQuizBlock.eBlockColorType.Fever1
									: DhStageQuizBlock.eBlockColorType.Fever2);
							}
							else
							{
								block.SetBlockColorType((_isPoppingSwap ? (i + 1) % 2 : i % 2) == 0
									? DhStageQuizBlock.eBlockColorType.Fever1
									: DhStageQuizBlock.eBlockColorType.Fever2);
							}

							// Blocks still in play shake on each swap; answered ones stay still.
							if (false == block.IsAnswer)
								block.Shake(0.2f, 15f, 30);
						}
						DhRoot.Instance.Manager.Scene_MainGame.GuiSetting.ShakeFeverGui();

						// Resetting to zero instead of subtracting drops any overshoot past the
						// interval.
						_poppingSwapDelay = 0.0f;
						_isPoppingSwap = !_isPoppingSwap;
					}
				});
			}

			if (_trapColorSE == null)
			{
				// Repeats every 0.015 s without time scaling. The shared trap alpha pulses as |cos
				// t| clamped to 0.1–0.4, and is 0 while the correction timer runs, which this
				// class sets during board flips and shuffles.
				_trapColorSE = JScheduler.Instance.Repeat(0.015f, () => 
				{
					_trapColorDelay += 0.015f;
					DhStageQuizBlock.TrapBlockAlpha = DhRoot.Instance.Manager.Scene_MainGame.State.IsCorrectionTimer ? 0.0f : Mathf.Min(Mathf.Max(Mathf.Abs(Mathf.Cos(_trapColorDelay)), 0.1f), 0.4f);
				});
			}
		}

		public void InitStage(List<DhNetData_Quiz> netdatas)
		{
			// Drops any staged flip and fever timer left from a previous stage before the new
			// quizzes are loaded.
			_updateLateActiveBlocks = null;
			_stageQuizBlockGroupList.Clear();
			_poppingBlockSE?.Stop();
			_trapColorDelay = 0.0f;

			AllAnswerCount = 20;
			// Both flags are set so the first quiz is instantiated fresh rather than flipped in,
			// and no pair search runs on the old board.
			_createBlock = _changeBlock = true;

			var quizDatas = netdatas.Where(n => n.Grade == DhNetDataCenter.Grade && n.Stage == DhNetDataCenter.Stage).ToList();
			{
				QuizDatas.Clear();

				foreach (var data in quizDatas)
				{
					// Called before each DhStageQuizData is built, because its constructor
					// dequeues block entries from DhNetData_Quiz.s_CopyBlockDatas.
					DhNetData_Quiz.CopyAndShuffleBlockTexts(DhNetDataCenter.Grade, DhNetDataCenter.Stage);
					QuizDatas.Add(new DhStageQuizData(data));
				}
			}
			_prevQuizIndex = -1;
			_quizIndex = 0;

			// With _changeBlock set, this builds quiz 0, or quiz 1 if quiz 0 already has no
			// answers left.
			BuildNextBlocks();
		}

		private System.Action _updateLateActiveBlocks;
		private int _lateActiveGroupIndex;
		private float _lateActiveDelay = 0.0f;
		private const float LateActiveItv = 0.15f;

		public void Update()
		{
			// Advances the staged diagonal flip by one frame while one is in progress.
			_updateLateActiveBlocks?.Invoke();
		}

		public void ClearBlocks(bool destroyBlocks)
		{
			// Question texts and blanks are rebuilt for every quiz. Blocks are destroyed only when
			// a new grid will be instantiated; otherwise they are reused and flipped.
			for (int i = 0; i < 2; ++i)
				_selectBlocks[i] = null;

			if (destroyBlocks)
			{
				foreach (var block in _blocks)
					Destroy(block.gameObject);
				_blocks.Clear();
			}

			foreach(var text in _questionTexts)
				Destroy(text.gameObject);
			_questionTexts.Clear();

			foreach (var text in _blankTexts)
				Destroy(text.transform.parent.gameObject);
			_blankTexts.Clear();
		}

		public void BuildBlocks(DhStageQuizData quizData)
		{
			ClearBlocks(_createBlock);

			if (_createBlock)
			{
				int quizIndex = 0;
				// Cells are sized for the new grid before blocks are added. Blocks are created row
				// by row, so BlockDatas[k] lands at _blocks[k].
				StageBlockRoot.GetComponent<AutoResizeGridLayoutGroup>().CalculateCellSize(quizData.BlockCountX, quizData.BlockCountY);
				for (int i = 0; i < quizData.BlockCountY; i++)
				{
					for (int j = 0; j < quizData.BlockCountX; j++)
					{
						var block = Instantiate(StageBlockPrefab, StageBlockRoot).GetComponent<DhStageQuizBlock>();
						block.Initialize(quizData.BlockDatas[quizIndex++]);
						_blocks.Add(block);
					}
				}
				_prevBlockCountX = quizData.BlockCountX;
				_prevBlockCountY = quizData.BlockCountY;

				// Blocks created during fever get the same checkerboard the swap timer would draw,
				// so the pattern does not jump on its next tick.
				if (DhRoot.Instance.Scene_MainGame.Fever.IsFever)
				{
					for (int i = 0; i < _prevBlockCountY; ++i)
					{
						for (int j = 0; j < _prevBlockCountX; ++j)
						{
							int index = j + i * _prevBlockCountX;
							var block = _blocks[index];
							if (null == block)
								continue;
							// With an even column count, even rows are inverted as in the swap.
							int parity = (0 == _prevBlockCountX % 2 && 0 == i % 2) ? index + 1 : index;

							block.SetBlockColorType((_isPoppingSwap ? parity % 2 : (parity + 1) % 2) == 0
								? DhStageQuizBlock.eBlockColorType.Fever1
								: DhStageQuizBlock.eBlockColorType.Fever2);
						}
					}
				}
			}
			else ReverseAllBlocks(false, quizData);
			// An existing board is flipped face down instead, and the new data is loaded when that
			// flip ends. Either way, later builds flip unless a size change sets _createBlock
			// again.
			_createBlock = false;

			// The question text is built immediately, even while the board is still flipping.
			BuildQuestionText(quizData);
		}

		/// <summary>
		/// Returns true while a quiz remains to be played, and false once the stage's quizzes are
		/// exhausted.
		/// </summary>
		public bool BuildNextBlocks()
		{
			if (CurrentQuiz == null)
				return false;

			// A quiz ends either when its answer count reaches zero or when no open, non-ice pair
			// on the board matches; a board still to be built is not searched.
			if (CurrentQuiz.AnswerCount <= 0)
			{
				_quizIndex++;
				_changeBlock = true;
			}
			else if (!_changeBlock)
			{
				// Trap blocks count as playable in this search, but ice blocks do not.
				bool canAnswer = false;
				foreach (var block1 in _blocks)
				{
					if (block1.IsAnswer || block1.BlockData.BlockType == eBlockType.Ice)
						continue;        
					
					foreach (var block2 in _blocks)
					{
						if (block1 == block2)
							continue;

						if (block2.IsAnswer || block2.BlockData.BlockType == eBlockType.Ice)
							continue;

						if (DhStageQuizData.Compare(block1.BlockData, block2.BlockData))
						{
							canAnswer = true;
							break;
						}
					}

					if (canAnswer)
						break;
				}

				if (!canAnswer)
				{
					_quizIndex++;
					_changeBlock = true;
				}
			}

			// Only one quiz is skipped per call, so the following quiz is built even if its
			// AnswerCount is already zero.
			if (QuizCount <= _quizIndex)
				return false;

			if (_changeBlock)
			{
				BuildBlocks(QuizDatas[_quizIndex]);
				_changeBlock = false;
			}
			return true;
		}

		public void BuildQuestionText(DhStageQuizData quizData)
		{
			switch (quizData.QuizType)
			{
				case eQuizType.Type1:
					{
						var text = Instantiate(QuestionTextPrefab, QuestionRoot).GetComponentInChildren<Text>();
						text.text = quizData.Question;
						_questionTexts.Add(text);
						break;
					}
				case eQuizType.Type2:
					{
						// "3 + # = 5" splits into "3 + " and " = 5", giving text, blank, text.
						// "A#" splits into "A" and "", giving text and blank, and the empty last
						// piece adds nothing.
						var questions = quizData.Question.Split('#');
						bool isLast = '#' == quizData.Question.LastOrDefault();
						for (int i = 0; i < questions.Length; i++)
						{
							string question = questions[i];
							if (i == questions.Length - 1 && question.IsEmpty())
								break;
							
							var text = Instantiate(QuestionTextPrefab, QuestionRoot).GetComponentInChildren<Text>();
							text.text = question;
							_questionTexts.Add(text);

							if (isLast || i < questions.Length - 1)
							{
								var blank = Instantiate(QuestionBlankPrefab, QuestionRoot).GetComponentInChildren<Text>();
								_blankTexts.Add(blank);
							}
						}
						// Forces the layout now, so the new texts and blanks are sized in the same
						// frame.
						LayoutRebuilder.ForceRebuildLayoutImmediate(QuestionRoot.GetComponent<RectTransform>());
						break;
					}
			}
			_prevQuizIndex = _quizIndex;
		}

		/// <summary>
		/// Returns true only for a correct pair. False with isWrong unset means fewer than two
		/// blocks are selected; false with isWrong set means a mismatch. Expects at most two
		/// selected blocks, since both arrays have room for two.
		/// </summary>
		public bool CheckQuizAnswer(out bool isWrong)
		{
			int findCount = 0;
			isWrong = false;

			for (int i = 0; i < 2; ++i)
				_selectBlocks[i] = null;
			// Grid positions of the picks, needed to find the ice around IceNeighbor blocks.
			int[] blockIndexes = { -1, -1 };
			for (int i = 0; i < _blocks.Count; i++)
			{
				var block = _blocks[i];
				if (block.IsSelected)
				{
					blockIndexes[findCount] = i;
					_selectBlocks[findCount++] = block;
				}
			}

			if (2 == findCount) // Check
			{
				isWrong = !DhStageQuizData.Compare(_selectBlocks[0].BlockData, _selectBlocks[1].BlockData);
				if (isWrong)
				{
					// A wrong pair that includes a trap gets an extra wrong effect placed near the
					// trap block.
					if (_selectBlocks[0].BlockData.BlockType == eBlockType.Trap || _selectBlocks[1].BlockData.BlockType == eBlockType.Trap)
					{
						var wrongEffect = DhEffectManager.Instance.Add<DhEffectWrong>(DhEffectManager.Instance.Prefabs.Wrong, WrongRoot);
						var block = (_selectBlocks[0].BlockData.BlockType == eBlockType.Trap ? _selectBlocks[0] : _selectBlocks[1]);
						wrongEffect.RandomPosition(block.transform.position);
					}

					// Outside fever the picks shake; in fever the popping timer already shakes
					// every unanswered block.
					if (false == DhRoot.Instance.Manager.Scene_MainGame.Fever.IsFever)
					{
						foreach (var block in _selectBlocks)
						{
							if (null != block)
								block.Shake(0.2f, 15f, 30);
						}
					}

					// Input stays off until the reset 0.3 s later, which clears every selection
					// and blank text.
					DhStageQuizBlock.s_canClick = false;
					JScheduler.Instance.Schedule(0.3f, () =>
					{
						_blocks.ForEach(b => { b.ResetSelection(); });
						_blankTexts.ForEach(t => { t.text = ""; });

						DhStageQuizBlock.s_canClick = true;
					});
					return false;
				}

				// When AnswerCount reaches zero, BuildNextBlocks moves to the next quiz.
				CurrentQuiz.AnswerCount--;

				foreach (var block in _selectBlocks)
					block.Answer();

				{
					// A set, so ice touching both picks is thawed only once.
					HashSet<DhStageQuizBlock> results = new HashSet<DhStageQuizBlock>();
					if (eBlockType.IceNeighbor == _selectBlocks[0].BlockData.BlockType)
					{
						findIceBlocks(ref results, blockIndexes[0]);
						// Turned to None so the same neighbour cannot thaw ice again.
						_selectBlocks[0].BlockData.BlockType = eBlockType.None;
					}

					if (eBlockType.IceNeighbor == _selectBlocks[1].BlockData.BlockType)
					{
						findIceBlocks(ref results, blockIndexes[1]);
						_selectBlocks[1].BlockData.BlockType = eBlockType.None;
					}

					foreach (var block in results)
					{
						DhEffectManager.Instance.Add<DhEffectBase>(DhEffectManager.Instance.Prefabs.IceExplosion).transform.position = new Vector3(block.transform.position.x, block.transform.position.y, 5.0f);

						block.IceImage.DOFade(0.0f, 1.0f).onComplete += () => {
							block.IceImage.gameObject.SetActive(false);
						};
						// Thawed ice becomes a normal block, so the pair search and hints include
						// it again.
						block.BlockData.BlockType = eBlockType.None;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds the orthogonal neighbours of grid index ni that are ice. E.g. with 4 columns, ni =
		/// 5 checks 1, 9, 4 and 6; ni = 4 (first column) skips the left side and ni = 7 (last
		/// column) skips the right side.
		/// </summary>
		private void findIceBlocks(ref HashSet<DhStageQuizBlock> results, int ni)
		{
			int index = ni - _prevBlockCountX;
			if (0 <= index && _blocks[index].BlockData.BlockType == eBlockType.Ice)
				results.Add(_blocks[index]);

			index = ni + _prevBlockCountX;
			if (index < _blocks.Count && _blocks[index].BlockData.BlockType == eBlockType.Ice)
				results.Add(_blocks[index]);

			index = ni - 1;
			if (0 < (ni % _prevBlockCountX) && _blocks[index].BlockData.BlockType == eBlockType.Ice)
				results.Add(_blocks[index]);

			index = ni + 1;
			if ((ni % _prevBlockCountX) < (_prevBlockCountX - 1) && _blocks[index].BlockData.BlockType == eBlockType.Ice)
				results.Add(_blocks[index]);
		}

		/// <summary>
		/// Activation picks a matching pair among unanswered non-ice blocks and shows it;
		/// deactivation hides the pair from the last activation. If no pair exists, nothing is
		/// shown.
		/// </summary>
		public void SetHintBlocks(bool active)
		{
			if (CurrentQuiz == null)
				return;
			
			IsActiveHint = active;

			if (IsActiveHint)
			{
				for (int i = 0; i < 2; ++i)
					_hintBlocks[i] = null;

				var selectBlocks = new List<DhStageQuizBlock>();
				foreach (var block in _blocks)
				{
					if (false == block.IsAnswer)
						selectBlocks.Add(block);
				}
				// Shuffled so repeated hints do not always point at the same pair.
				JUtil.Shuffle(selectBlocks);

				bool found = false;
				foreach (var block in selectBlocks)
				{
					if (block.BlockData.BlockType == eBlockType.Ice)
						continue;
					
					foreach (var block2 in selectBlocks)
					{
						if (block == block2)
							continue;

						if (block2.BlockData.BlockType == eBlockType.Ice)
							continue;

						if (DhStageQuizData.Compare(block.BlockData, block2.BlockData))
						{
							_hintBlocks[0] = block;
							_hintBlocks[1] = block2;
							found = true;
							break;
						}
					}

					if (found)
						break;
				}
			}
			_hintBlocks[0]?.ShowHint(IsActiveHint);
			_hintBlocks[1]?.ShowHint(IsActiveHint);
		}

		public void SetPoppingBlocks(bool active)
		{
			if (active)
			{
				_poppingSwapDelay = PoppingSwapItv; // 초기화 되도록 PoppingSwapItv 이상의 수치로 설정.
				_isPoppingSwap = false;
				_poppingBlockSE.Repeat();
			}
			else
			{
				// Stopping restores the default colour across the recorded grid.
				_poppingBlockSE.Stop();

				if (CurrentQuiz != null)
				{
					for (int i = 0; i < _prevBlockCountY; ++i)
					{
						for (int j = 0; j < _prevBlockCountX; ++j)
						{
							int index = j + i * _prevBlockCountX;
							var block = _blocks[index];
							if (null == block)
								continue;

							block.SetBlockColorType(DhStageQuizBlock.eBlockColorType.Default);
						}
					}
				}
			}
		}

		private bool isSameBlockCount()
		{
			if (_prevBlockCountX != CurrentQuiz.BlockCountX || _prevBlockCountY != CurrentQuiz.BlockCountY)
				return false;
			return true;
		}
		
		/// <summary>
		/// Flips the board in waves along anti-diagonals: X + Y - 1 groups, with Update starting
		/// one group every 0.15 s. Face down (isFront false) runs from the top-right toward the
		/// bottom-left, group = (X-1-j) + i. Face up runs from the bottom-left toward the
		/// top-right, group = (Y-1-i) + j. With 3 columns and 2 rows, the face-down groups as (row,
		/// column) are {(0,2)}, {(0,1),(1,2)}, {(0,0),(1,1)}, {(1,0)}.
		/// </summary>
		public void ReverseAllBlocks(bool isFront, DhStageQuizData quizData = null)
		{
			_lateActiveDelay = 0.0f;
			_lateActiveGroupIndex = 0;
			int groupCount = _prevBlockCountX + _prevBlockCountY - 1;
			for (int i = 0; i < groupCount; ++i)
			{
				_stageQuizBlockGroupList.Add(new List<DhStageQuizBlock>());
			}

			if (false == isFront)
			{
				// Input and trap pulsing stay off until the face-up pass completes.
				DhStageQuizBlock.s_canClick = false;
				DhRoot.Instance.Scene_MainGame.State.IsCorrectionTimer = true;

				int endCount = _prevBlockCountX - 1;
				for (int i = 0; i < _prevBlockCountY; ++i)
				{
					for (int j = endCount; j > -1; --j)
					{
						int startgroupIx = endCount - j + i;
						int index = j + i * _prevBlockCountX;
						_stageQuizBlockGroupList[startgroupIx].Add(_blocks[index]);
					}
				}
				var lastGroup = _stageQuizBlockGroupList[groupCount - 1];
				int count = lastGroup.Count;
				if (count > 0)
				{
					// The last block added to the last group marks the end of the pass. If the new
					// quiz needs a different grid, it is instantiated here while face down, and
					// then the face-up pass starts.
					lastGroup[count - 1].OnCompleteReverse = () => 
					{
						if (false == isSameBlockCount())
						{
							_createBlock = true;
							BuildBlocks(quizData);
						}
						ReverseAllBlocks(true);
					};
				}
			}
			else
			{
				int endCount = _prevBlockCountY - 1;
				for (int i = endCount; i > -1; --i)
				{
					for (int j = 0; j < _prevBlockCountX; ++j)
					{
						int startgroupIx = endCount - i + j;

						int index = j + i * _prevBlockCountX;
						_stageQuizBlockGroupList[startgroupIx].Add(_blocks[index]);
					}
				}
				var lastGroup = _stageQuizBlockGroupList[groupCount - 1];
				int count = lastGroup.Count;
				if (count > 0)
				{
					// The end of the face-up pass restores input and restarts every block.
					lastGroup[count - 1].OnCompleteReverse = () =>
					{
						DhStageQuizBlock.s_canClick = true;
						DhRoot.Instance.Scene_MainGame.State.IsCorrectionTimer = false;

						_blocks.ForEach(b => { b.StartBlock(); });
					};
				}
			}

			// Only installed when no staging action is running; an action already running keeps
			// the isFront and quizData it captured.
			if (null == _updateLateActiveBlocks)
			{
				_updateLateActiveBlocks = () => 
				{
					_lateActiveDelay += DhScene_MainGame.DeltaTime;

					if (CurrentQuiz == null || (_prevBlockCountX + _prevBlockCountY - 1) <= _lateActiveGroupIndex)
					{
						_stageQuizBlockGroupList.Clear();
						_updateLateActiveBlocks = null;

						// After a face-down pass on an unchanged grid size, the new quiz data is
						// loaded into the existing blocks in index order.
						if (false == isFront && CurrentQuiz != null && null != quizData)
						{
							if (true == isSameBlockCount())
							{
								int count = _blocks.Count;
								for (int i = 0; i < count; ++i)
								{
									_blocks[i].ChangeBlockData(quizData.BlockDatas[i]);
								}
							}
						}
					}
					else if (DhStageQuiz.LateActiveItv < _lateActiveDelay)
					{
						_lateActiveDelay = 0.0f;
						foreach (DhStageQuizBlock block in _stageQuizBlockGroupList[_lateActiveGroupIndex++])
						{
							block.ReverseBlock(false, isFront);
						}
					}
				};
			}
		}

		/// <summary>
		/// Shuffles half of the free blocks (unanswered, unhinted, neither ice nor ice neighbour):
		/// they flip down, exchange data, wait 0.5 s and flip up. At least four free blocks are
		/// needed so that shuffleCount exceeds 1; e.g. 9 free blocks give a shuffleCount of 4.
		/// </summary>
		public void BlockShuffle()
		{
            if (CurrentQuiz == null)
            {
	            return;
            }

            int size = _prevBlockCountX * _prevBlockCountY;
			List<int> numbers = new List<int>();
			for (int i = 0; i < size; ++i)
			{
				var block = _blocks[i];
				if (block.IsAnswer || block.IsShowHint || block.BlockData.BlockType == eBlockType.Ice || block.BlockData.BlockType == eBlockType.IceNeighbor)
					continue;

				if (block.Selection.activeSelf)
					block.Selection.SetActive(false);

				numbers.Add(i);
			}

			int shuffleCount = numbers.Count / 2;
			if (1 < shuffleCount)
			{
				JUtil.Shuffle(numbers);

				DhStageQuizBlock.s_canClick = false;
				DhRoot.Instance.Scene_MainGame.State.IsCorrectionTimer = true;

				for (int i = 0; i < shuffleCount; ++i)
				{
					_blocks[numbers[i]].ReverseBlock(false, false);
				}

				// Data is swapped once the last flipped block finishes turning.
				_blocks[numbers[shuffleCount - 1]].OnCompleteReverse = () =>
				{
					// Neighbours in the shuffled list swap pairwise, and an odd count's leftover
					// swaps with the first; for 5, the swaps are (0,1), (2,3), then (0,4).
					for (int i = 0;i< shuffleCount/2; ++i)
					{
						swapBlockData(_blocks[numbers[i*2]], _blocks[numbers[i*2 + 1]]);
                    }
					if (shuffleCount%2 == 1)
						swapBlockData(_blocks[numbers[0]], _blocks[numbers[shuffleCount - 1]]);

					JScheduler.Instance.Schedule(0.5f, () =>
					{
						for (int i = 0; i < shuffleCount; ++i)
						{
							_blocks[numbers[i]].ReverseBlock(false, true);
						}
						
						_blocks[numbers[shuffleCount-1]].OnCompleteReverse = () =>
						{
							DhStageQuizBlock.s_canClick = true;
							DhRoot.Instance.Scene_MainGame.State.IsCorrectionTimer = false;

							_blocks.ForEach(b => { b.StartBlock(); });
						};
					});
				};
			}
		}

        internal static void swapBlockData(DhStageQuizBlock a, DhStageQuizBlock b)
        {
            // The first BlockData is held before the first call replaces it.
            var temp = a.BlockData;
            a.ChangeBlockData(b.BlockData);
			b.ChangeBlockData(temp);
		}
	}
}

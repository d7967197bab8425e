/*
 * Holds shared session state in static fields: quiz layouts per grade and stage, a grade × stage ×
 * sub-stage progress table, the signed-in user, and the current grade, stage and sub-stage
 * selection. InitDatas fills the progress table and appends the fixed quiz layouts, while
 * ResetStageInfo clears only the current selection. CopyAndShuffleBlockTexts reads question rows
 * loaded by DhDataInfoManager, so that data must be loaded before it is called. The lobby writes
 * Grade, Stage and SubStage, and uses Stage - 1 and the sub-stage index as table indices.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zensator.DinoHatchery
{
	public class DhNetData : JNetData { }

	/// <summary>
	/// Layout of one quiz round: board size in blocks, answer count, trap and ice block counts, and
	/// the prompt text.
	/// </summary>
	public class DhNetData_Quiz : DhNetData
	{
		public eGrade		Grade				;
		public int			Stage				;
		public eQuizType	QuizType			;
		public string		Question			;
		/// <summary>
		/// These counts default to 1; the grade 3 and 4 layouts in InitDatas set neither
		/// TrapBlockCount nor IceBlockCount, so both stay 1 there.
		/// </summary>
		public int			TrapBlockCount = 1	;
		public int			IceBlockCount = 1	;
		public int			BlockCountX = 1		;
		public int			BlockCountY = 1		;
		public int			AnswerCount = 1		;

		/// <summary>
		/// Static queue refilled by CopyAndShuffleBlockTexts, so every caller sees the same queue.
		/// </summary>
		public static Queue<DhDataInfo_Question> s_CopyBlockDatas = new Queue<DhDataInfo_Question>();
		public static void CopyAndShuffleBlockTexts(eGrade grade, int stage)
		{
			s_CopyBlockDatas.Clear();
			List<DhDataInfo_Question> _questionDatas;
			// The key is (int)grade, and the question map only has keys 3 to 6; when no rows
			// exist, the queue stays empty because it was cleared first.
			if (DhDataInfoManager.QuestionDatas.TryGetValue((int)grade, out _questionDatas))
			{
				// Only rows of the requested stage are taken; e.g. with 40 grade-4 rows of which
				// 12 have Stage 2, a call for that grade and stage enqueues those 12 in the order
				// JUtil.Shuffle leaves the array.
				var dbList = _questionDatas.Where(b => b.Stage == stage).ToArray();
				JUtil.Shuffle(dbList);
				foreach (var db in dbList)
				{
					s_CopyBlockDatas.Enqueue(db);
				}
			}
		}
	}

	/// <summary>
	/// Progress record for one sub-stage, one per cell of StageInfos.
	/// </summary>
	public class DhNetData_StageInfo : DhNetData
	{
		public bool	IsLock		;
		public int	MainStage	;
		public int	SubStage	;
		public int	StarCount	;
	}

	/// <summary>
	/// Profile of the signed-in user; the lobby fills UserID and Password from its login fields,
	/// and HighScore and HighLevel are held as strings.
	/// </summary>
	public class DhNetData_User : DhNetData
	{
		public string UserID		;
		public string Password		;
		public string SchoolName	;
		public string UserName		;
		public string TeacherName	;
		public int	Grade			;
		public int	Number			;
		public string HighScore		;
		public string HighLevel		;
	}

	public static class DhNetDataCenter
	{
		public const int MaxStage = 6;
		public const int MaxSubStage = 9;

		public static List<DhNetData_Quiz>		Quizzes		= new List<DhNetData_Quiz>();
		public static DhNetData_User			User		= new DhNetData_User();

		/// <summary>
		/// The first dimension is indexed by (int)eGrade and sized 7; InitDatas fills only the
		/// grade slots its loop reaches, from (int)eGrade.Es3 up to 6, and other grade slots stay
		/// null. The other two dimensions are zero-based main stage and sub-stage, 6 × 9.
		/// </summary>
		public static DhNetData_StageInfo[,,]	StageInfos	= new DhNetData_StageInfo[7, MaxStage, MaxSubStage];
		public static eGrade					Grade		;
		public static bool						IsGuest		= false;
		/// <summary>
		/// Stage is one-based: 0 means no stage chosen, and readers subtract 1 before indexing
		/// StageInfos.
		/// </summary>
		public static int						Stage		= 0;
		public static int						SubStage	= 0;

		/// <summary>
		/// Rebuilds every StageInfos entry it covers, but appends to Quizzes without clearing it,
		/// so a second call leaves two copies of every layout.
		/// </summary>
		public static void InitDatas()
		{
			// Subject : 3 ~ 6
			// MainStage : 1 ~ 6
			// SubStage : 1 ~ 9
			for (eGrade grade = eGrade.Es3; (int)grade < 7; grade++)
			{
				// Fills 6 × 9 = 54 progress entries per grade, all unlocked with zero stars;
				// MainStage and SubStage store the zero-based loop indices.
				for (int mainStage = 0; mainStage < MaxStage; mainStage++)
				{
					for (int subStage = 0; subStage < MaxSubStage; subStage++)
					{
						StageInfos[(int)grade, mainStage, subStage] = new DhNetData_StageInfo
						{
							IsLock		= false,
							MainStage	= mainStage,
							SubStage	= subStage,
							StarCount	= 0
						};
					}
					StageInfos[(int)grade, mainStage, 0].IsLock = false;
				}
			}
			// The blocks below append 15 identical layouts for each of 6 stages in 4 grades, 360
			// entries in all, ordered by grade and then by stage.
			DhNetData_Quiz _data = null;
			// 3-1
			for (int ii = 0; ii < 15; ii++)
			{
				// Grade 3 stages 1 to 3 use a 3 × 3 board with 2 answers; stages 4 to 6 raise that
				// to 3 answers.
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es3	,
					Stage		= 1				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 3,
					BlockCountY	= 3,
					AnswerCount	= 2	
				};
				Quizzes.Add(_data);
			}
			// 3-2
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es3	,
					Stage		= 2				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 3,
					BlockCountY	= 3,
					AnswerCount	= 2	
				};
				Quizzes.Add(_data);
			}
			// 3-3
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es3	,
					Stage		= 3				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 3,
					BlockCountY	= 3,
					AnswerCount	= 2	
				};
				Quizzes.Add(_data);
			}
			// 3-4
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es3	,
					Stage		= 4				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 3,
					BlockCountY	= 3,
					AnswerCount	= 3	
				};
				Quizzes.Add(_data);
			}
			// 3-5
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es3	,
					Stage		= 5				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 3,
					BlockCountY	= 3,
					AnswerCount	= 3	
				};
				Quizzes.Add(_data);
			}
			// 3-6
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es3	,
					Stage		= 6				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 3,
					BlockCountY	= 3,
					AnswerCount	= 3	
				};
				Quizzes.Add(_data);
			}
			// 4-1
			for (int ii = 0; ii < 15; ii++)
			{
				// Grade 4 keeps the 3 × 3 board with 3 answers on all six stages.
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es4	,
					Stage		= 1				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 3,
					BlockCountY	= 3,
					AnswerCount	= 3	
				};
				Quizzes.Add(_data);
			}
			// 4-2
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es4	,
					Stage		= 2				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 3,
					BlockCountY	= 3,
					AnswerCount	= 3	
				};
				Quizzes.Add(_data);
			}
			// 4-3
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es4	,
					Stage		= 3				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 3,
					BlockCountY	= 3,
					AnswerCount	= 3	
				};
				Quizzes.Add(_data);
			}
			// 4-4
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es4	,
					Stage		= 4				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 3,
					BlockCountY	= 3,
					AnswerCount	= 3	
				};
				Quizzes.Add(_data);
			}
			// 4-5
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es4	,
					Stage		= 5				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 3,
					BlockCountY	= 3,
					AnswerCount	= 3	
				};
				Quizzes.Add(_data);
			}
			// 4-6
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es4	,
					Stage		= 6				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 3,
					BlockCountY	= 3,
					AnswerCount	= 3	
				};
				Quizzes.Add(_data);
			}
			// 5-1
			for (int ii = 0; ii < 15; ii++)
			{
				// Grade 5 moves to a 4 × 4 board with 5 answers and one trap block on stages 1 and
				// 2, rising to two traps on stages 3 to 6.
				_data = new DhNetData_Quiz
				{
					Grade			= eGrade.Es5	,
					Stage			= 1				,
					QuizType		= eQuizType.Type1,
					Question		= "식과 답을 연결하세요.",
					BlockCountX		= 4,
					BlockCountY		= 4,
					AnswerCount		= 5	,
					TrapBlockCount	= 1	
				};
				Quizzes.Add(_data);
			}
			// 5-2
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade			= eGrade.Es5	,
					Stage			= 2				,
					QuizType		= eQuizType.Type1,
					Question		= "식과 답을 연결하세요.",
					BlockCountX		= 4,
					BlockCountY		= 4,
					AnswerCount		= 5	,
					TrapBlockCount	= 1	
				};
				Quizzes.Add(_data);
			}
			// 5-3
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade			= eGrade.Es5	,
					Stage			= 3				,
					QuizType		= eQuizType.Type1,
					Question		= "식과 답을 연결하세요.",
					BlockCountX		= 4,
					BlockCountY		= 4,
					AnswerCount		= 5	,
					TrapBlockCount	= 2	
				};
				Quizzes.Add(_data);
			}
			// 5-4
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade			= eGrade.Es5	,
					Stage			= 4				,
					QuizType		= eQuizType.Type1,
					Question		= "식과 답을 연결하세요.",
					BlockCountX		= 4,
					BlockCountY		= 4,
					AnswerCount		= 5	,
					TrapBlockCount	= 2	
				};
				Quizzes.Add(_data);
			}
			// 5-5
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade			= eGrade.Es5	,
					Stage			= 5				,
					QuizType		= eQuizType.Type1,
					Question		= "식과 답을 연결하세요.",
					BlockCountX		= 4,
					BlockCountY		= 4,
					AnswerCount		= 5	,
					TrapBlockCount	= 2	
				};
				Quizzes.Add(_data);
			}
			// 5-6
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade			= eGrade.Es5	,
					Stage			= 6				,
					QuizType		= eQuizType.Type1,
					Question		= "식과 답을 연결하세요.",
					BlockCountX		= 4,
					BlockCountY		= 4,
					AnswerCount		= 5	,
					TrapBlockCount	= 2	
				};
				Quizzes.Add(_data);
			}
			// 6-1
			for (int ii = 0; ii < 15; ii++)
			{
				// Grade 6 uses a 4 × 4 board with 7 answers, 2 ice blocks and 2 trap blocks,
				// rising to 3 traps on stage 6 only.
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es6	,
					Stage		= 1				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 4,
					BlockCountY	= 4,
					AnswerCount	= 7	,
					TrapBlockCount	= 2	,
					IceBlockCount	= 2	
				};
				Quizzes.Add(_data);
			}
			// 6-2
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es6	,
					Stage		= 2				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 4,
					BlockCountY	= 4,
					AnswerCount	= 7	,
					TrapBlockCount	= 2	,
					IceBlockCount	= 2	
				};
				Quizzes.Add(_data);
			}
			// 6-3
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es6	,
					Stage		= 3				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 4,
					BlockCountY	= 4,
					AnswerCount	= 7	,
					TrapBlockCount	= 2	,
					IceBlockCount	= 2	
				};
				Quizzes.Add(_data);
			}
			// 6-4
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es6	,
					Stage		= 4				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 4,
					BlockCountY	= 4,
					AnswerCount	= 7	,
					TrapBlockCount	= 2	,
					IceBlockCount	= 2	
				};
				Quizzes.Add(_data);
			}
			// 6-5
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es6	,
					Stage		= 5				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 4,
					BlockCountY	= 4,
					AnswerCount	= 7	,
					TrapBlockCount	= 2	,
					IceBlockCount	= 2	
				};
				Quizzes.Add(_data);
			}
			// 6-6
			for (int ii = 0; ii < 15; ii++)
			{
				_data = new DhNetData_Quiz
				{
					Grade		= eGrade.Es6	,
					Stage		= 6				,
					QuizType	= eQuizType.Type1,
					Question	= "식과 답을 연결하세요.",
					BlockCountX	= 4,
					BlockCountY	= 4,
					AnswerCount	= 7	,
					TrapBlockCount	= 3	,
					IceBlockCount	= 2	
				};
				Quizzes.Add(_data);
			}
		}
		/// <summary>
		/// Clears only the current selection; StageInfos, Quizzes and User keep their contents.
		/// </summary>
		public static void ResetStageInfo()
		{
			Grade = eGrade.None;
			Stage = 0;
			SubStage = 0;
		}
	}
}

/*
 * Holds question rows grouped by grade in a singleton built on JDataInfoManager. LoadAll creates
 * the instance on first use, clears it, and hands the asset's bytes or text to the base readers.
 * ImportExcelDatas fills the grade map from four worksheets, OnLoad runs each row's OnDeserialized
 * step, and CloneDataInfos shares another manager's map. QuestionDatas reads through Instance, so
 * LoadAll must run first.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using System.IO;
using FlexFramework.Excel;

namespace Zensator.DinoHatchery
{
	[Serializable]
	public class DhDataInfoManager : JDataInfoManager
	{
		public static DhDataInfoManager Instance => _instance as DhDataInfoManager;

		private Dictionary<int, List<DhDataInfo_Question>> _questionDatas = new Dictionary<int, List<DhDataInfo_Question>>();
		public static Dictionary<int, List<DhDataInfo_Question>> QuestionDatas { get { return Instance._questionDatas; } }

		protected DhDataInfoManager()
		{
		}

		public override void Clear()
		{
			base.Clear();

			_questionDatas.Clear();
		}
		
		public static void LoadAll( TextAsset jsonText)
		{
			int textType = 1;

			string folderPath = Path.Combine(Application.dataPath, "Data/00. DataInfo/QuestionTable.txt");
			if (_instance == null)
			{
				_instance = new DhDataInfoManager();
			}

			_instance.Clear();

			if (textType != 0)
			{
				_instance.ReadAllBinaryDataInfos(jsonText.bytes);
			}
			else
			{
				_instance.ReadAllJsonText(jsonText.text);
			}
		}

		public override void ImportExcelDatas(WorkBook workBook)
		{
			Action < DhDataInfo_Question > action = (dq) =>
			{
				// Rows whose Grade is outside 3 to 6 are dropped, so the map only ever has keys 3,
				// 4, 5 and 6.
				if (dq.Grade < 3
				 || dq.Grade >= 7)
				{
					return;
				}
				List<DhDataInfo_Question> questionDatas;

				if (!_questionDatas.TryGetValue(dq.Grade, out questionDatas)) {
					questionDatas = new List<DhDataInfo_Question>();
					_questionDatas.Add(dq.Grade, questionDatas);
				}
				questionDatas.Add(dq);
			};
			LoadExcelSheet<DhDataInfo_Question>(workBook, "Grade3").ForEach(action);
			LoadExcelSheet<DhDataInfo_Question>(workBook, "Grade4").ForEach(action);
			LoadExcelSheet<DhDataInfo_Question>(workBook, "Grade5").ForEach(action);
			LoadExcelSheet<DhDataInfo_Question>(workBook, "Grade6").ForEach(action);
		}

		public override void OnLoad()
		{
			foreach (var v in _questionDatas)
			{
				foreach (var dt in v.Value)
				{
					dt.OnDeserialized();
				}
			}
		}

		public override void CloneDataInfos(JDataInfoManager src)
		{
			// Assigns the same dictionary instance rather than a copy, so later changes through
			// either manager show in both.
			_questionDatas = ((DhDataInfoManager)src)._questionDatas;
		}
	}
}

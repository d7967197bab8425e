using System;
using System.Collections.Generic;
using System.Reflection;
using FlexFramework.Excel;
using Newtonsoft.Json;
using Zensator.DinoHatchery.Data;

namespace Zensator
{
    /// <summary>
    /// Base of one planning-data row.
    /// </summary>
    [Serializable]
    public class JDataInfo
    {
        public virtual void OnDeserialized()
        {
        }
    }

    public class JNetData
    {
    }

    /// <summary>
    /// Reads the planning data: from the workbook's bytes, or from JSON text.
    /// </summary>
    [Serializable]
    public class JDataInfoManager
    {
        protected static JDataInfoManager _instance;

        public virtual void Clear()
        {
        }

        public virtual void ImportExcelDatas(WorkBook workBook)
        {
        }

        public virtual void OnLoad()
        {
        }

        public virtual void CloneDataInfos(JDataInfoManager src)
        {
        }

        public void ReadAllBinaryDataInfos(byte[] bytes)
        {
            ImportExcelDatas(new WorkBook(bytes));
            OnLoad();
        }

        public void ReadAllJsonText(string text)
        {
            JsonConvert.PopulateObject(text, this);
            OnLoad();
        }

        /// <summary>
        /// A T for each data row of the sheet (the first row holds the column titles): each
        /// [Column(n)] field takes cell n as an int, an enum by name or a string.
        /// </summary>
        public List<T> LoadExcelSheet<T>(WorkBook workBook, string sheetName) where T : new()
        {
            var datas = new List<T>();
            var sheet = workBook[sheetName];
            if (null == sheet)
            {
                return datas;
            }

            for (int row = 1; row < sheet.Rows.Count; row++)
            {
                var cells = sheet.Rows[row];
                if (cells.TrueForAll(string.IsNullOrWhiteSpace))
                {
                    continue;
                }

                var data = new T();
                foreach (var field in typeof(T).GetFields())
                {
                    var column = field.GetCustomAttribute<ColumnAttribute>();
                    if (null == column || cells.Count <= column.Index)
                    {
                        continue;
                    }

                    var text = cells[column.Index].Trim();
                    if (field.FieldType == typeof(int))
                    {
                        field.SetValue(data, text.ToInt());
                    }
                    else if (field.FieldType.IsEnum)
                    {
                        field.SetValue(data, Enum.Parse(field.FieldType, text, true));
                    }
                    else
                    {
                        field.SetValue(data, text);
                    }
                }
                datas.Add(data);
            }
            return datas;
        }
    }
}

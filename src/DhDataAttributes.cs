using System;

namespace Zensator.DinoHatchery.Data
{
    /// <summary>
    /// The sheets a planning-data class is read from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public int[] Sheets;

        public TableAttribute(int[] sheets)
        {
            Sheets = sheets;
        }
    }

    /// <summary>
    /// The sheet column a field is read from, counted from 0.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ColumnAttribute : Attribute
    {
        public int Index;

        public ColumnAttribute(int index)
        {
            Index = index;
        }
    }
}

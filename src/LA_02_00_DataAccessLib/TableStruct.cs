/*
 * Describes a table to be created: a name, typed columns, and lists of key and index column names.
 * It holds data only, as plain fields read by whatever builds the table, and the ColumnType
 * aliases let callers use either spelling for the same type.
 */
using System.Collections.Generic;

namespace LA_02_00_DataAccessLib
{
    /// <summary>
    /// 列的数据类型；两种写法的名称对应同一类型
    /// </summary>
    public enum ColumnType
    {
        Int,
        VarCharType,
        Text,
        /// <summary>
        /// An alias, not a new member: TEXT and Text share one value, so comparisons and switches
        /// treat them as the same type.
        /// </summary>
        TEXT = Text,
        Time,
        DateTime = Time,
        MEMO,
        Real
    }

    /// <summary>
    /// 列结构
    /// </summary>
    public class ColumnStruct
    {
        public string columnName;
        public ColumnType columnType;
    }

    /// <summary>
    /// 表结构：表名、列、主键列及索引列
    /// </summary>
    public class TableStruct
    {
        public static string Pre_TableName = "Tb_";
        public string TableName;
        public ColumnStruct[] Columns;
        public List<string> Keys = new List<string>();
        public List<string> Index;

        public TableStruct(string tableName, ColumnStruct[] columns) : this(tableName, columns, null)
        {
        }

        public TableStruct(string tableName, ColumnStruct[] columns, List<string> index)
        {
            TableName = tableName;
            Columns = columns;
            // A null index list becomes an empty list, so readers can iterate Index without a null
            // check.
            Index = index ?? new List<string>();
        }
    }
}

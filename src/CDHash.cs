/*
 * Keeps the field mapping of one description as a list of CDItem entries, each tying a table
 * column to an input tag, and carries the values of the record being read. A reader sets values by
 * tag or by column name, reads them back by column name, and calls Init before the next record so
 * no value is left over from the last one.
 */
using System;

namespace TellaDor
{
    //映射字段: 数据库字段与输入文件标签的对应
    public class CDItem
    {
        public string TabName = "";
        public string FldName = "";
        public string MapName = "";
        public int nType = 0;
        public string Value = "";
        /// <summary>
        /// 1 once a value is assigned and 0 again after Init; GetValue looks only at entries that
        /// have it set.
        /// </summary>
        public int flag = 0;
    }

    //一个描述(标题栏、明细表、公共信息等)的字段映射
    public class CDHash
    {
        public System.Collections.ArrayList mCol = new System.Collections.ArrayList();

        public void Add(string TabName, string FldName, string MapName, int Type)
        {
            CDItem item = new CDItem();
            item.TabName = TabName;
            item.FldName = FldName;
            item.MapName = MapName;
            item.nType = Type;
            this.mCol.Add(item);
        }

        //按标签赋值, 不在映射中的标签忽略
        public void SetValue(string MapName, string Value)
        {
            // Every entry with the tag is set, not just the first, so one tag can fill several
            // columns.
            foreach (CDItem item in this.mCol)
            {
                if (item.MapName == MapName)
                {
                    item.Value = Value;
                    item.flag = 1;
                }
            }
        }

        //按字段名赋值
        public void SetFldValue(string FldName, string Value)
        {
            foreach (CDItem item in this.mCol)
            {
                if (item.FldName == FldName)
                {
                    item.Value = Value;
                    item.flag = 1;
                }
            }
        }

        //取字段的值, 未赋值时返回空串
        public string GetValue(string FldName)
        {
            // Unassigned entries are skipped, so among entries with the same column name the first
            // assigned one answers.
            foreach (CDItem item in this.mCol)
            {
                if (item.FldName == FldName && item.flag != 0)
                    return item.Value;
            }
            return "";
        }

        //清空各项的值, 准备下一条记录
        public void Init()
        {
            foreach (CDItem item in this.mCol)
            {
                item.Value = "";
                item.flag = 0;
            }
        }
    }
}

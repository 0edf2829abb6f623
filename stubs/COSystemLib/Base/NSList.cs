// 厂商框架 COSystemLib 的替身（stand-in），按本库的调用写成。
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace COSystemLib.Base
{
    /// <summary>实体基类</summary>
    public class NSEntityBase
    {
        /// <summary>主键</summary>
        public long ID { get; set; }
    }

    /// <summary>由 DataTable 建成的实体列表：T 的每个可写公共属性取同名列（不区分大小写），DBNull 保留默认值。</summary>
    public class NSList<T> : List<T> where T : new()
    {
        /// <summary>每行建一个 T</summary>
        public NSList(DataTable table)
        {
            foreach (DataRow row in table.Rows)
            {
                T item = new T();
                foreach (PropertyInfo property in typeof(T).GetProperties())
                {
                    if (property.GetSetMethod() != null && table.Columns.Contains(property.Name) && !(row[property.Name] is DBNull))
                    {
                        Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        property.SetValue(item, Convert.ChangeType(row[property.Name], type, CultureInfo.InvariantCulture));
                    }
                }
                Add(item);
            }
        }
    }
}

// 厂商框架 COSystemLib 的替身（stand-in），按本库的调用写成。
using System;
using System.Collections.Generic;
using System.Data;
using COSystemLib.Base;
using SqlServer;

namespace COSystemLib
{
    /// <summary>
    /// 数据访问：把批或存储过程交给 SQL Server 替身，像 SqlDataAdapter 那样填表。
    /// 不为数据库错误抛出：成功 Code = 1，失败 Code = -1 且 Message 为错误信息。
    /// </summary>
    public static class DataSource
    {
        /// <summary>批，首个结果集填入 table</summary>
        public static ReturnCode Query(string sql, ParameterList parameters, DataTable table) => Run(sql, parameters, false, r => Fill(r, table), out _);

        /// <summary>批，每个结果集一张表（Table、Table1……）</summary>
        public static ReturnCode Query(string sql, ParameterList parameters, DataSet dataSet) => Run(sql, parameters, false, r => Fill(r, dataSet), out _);

        /// <summary>无参数的批</summary>
        public static ReturnCode Query(string sql, DataTable table) => Query(sql, null, table);

        /// <summary>无参数的批</summary>
        public static ReturnCode Query(string sql, DataSet dataSet) => Query(sql, null, dataSet);

        /// <summary>存储过程，首个结果集填入 table</summary>
        public static ReturnCode RunProc(string name, ParameterList parameters, DataTable table) => Run(name, parameters, true, r => Fill(r, table), out _);

        /// <summary>存储过程，每个结果集一张表</summary>
        public static ReturnCode RunProc(string name, ParameterList parameters, DataSet dataSet) => Run(name, parameters, true, r => Fill(r, dataSet), out _);

        /// <summary>存储过程</summary>
        public static ReturnCode RunProc(string name, ParameterList parameters) => Run(name, parameters, true, null, out _);

        /// <summary>批</summary>
        public static ReturnCode Execute(string sql, ParameterList parameters) => Run(sql, parameters, false, null, out _);

        /// <summary>无参数的批</summary>
        public static ReturnCode Execute(string sql) => Execute(sql, null);

        /// <summary>运行批或存储过程，结果集交给 fill</summary>
        internal static ReturnCode Run(string text, ParameterList parameters, bool procedure, Action<List<DataTable>> fill, out int rowsAffected)
        {
            rowsAffected = 0;
            try
            {
                var values = parameters == null ? new Dictionary<string, object>() : parameters.ToDictionary();
                List<DataTable> results = procedure
                    ? SqlServerHost.ExecuteProcedure(text, values, out rowsAffected)
                    : SqlServerHost.ExecuteBatch(text, values, out rowsAffected);
                fill?.Invoke(results);
                return new ReturnCode { Code = 1 };
            }
            catch (Exception ex)
            {
                return new ReturnCode { Code = -1, Message = ex.Message };
            }
        }

        private static void Fill(List<DataTable> results, DataTable table)
        {
            if (results.Count > 0)
            {
                table.Merge(results[0]);
                table.AcceptChanges();
            }
        }

        private static void Fill(List<DataTable> results, DataSet dataSet)
        {
            for (int i = 0; i < results.Count; i++)
            {
                string name = i == 0 ? "Table" : "Table" + i;
                DataTable table = dataSet.Tables.Contains(name) ? dataSet.Tables[name] : dataSet.Tables.Add(name);
                table.Merge(results[i]);
                table.AcceptChanges();
            }
        }
    }
}

// 厂商框架 COSystemLib 的替身（stand-in），按本库的调用写成。
using System.Data;
using System.Diagnostics;
using System.Web;
using COSystemLib.Base;

namespace COSystemLib
{
    /// <summary>单表业务类的基类</summary>
    public class BusinessBase
    {
        /// <summary>操作类型（两种拼写同义）</summary>
        public enum OperatorType { INSERT, UPDATE, Insert = INSERT, Update = UPDATE, Delete, Select }

        /// <summary>日志类型：RECORD 把操作写入 Trace</summary>
        public enum LoggerType { RECORD }

        /// <summary>findById 与 submit(sql, Select) 的结果</summary>
        public DataSet dataSet = new DataSet();

        /// <summary>对应 tableName 表</summary>
        public BusinessBase(string tableName)
        {
            TableName = tableName;
        }

        /// <summary>表名</summary>
        public string TableName { get; }

        /// <summary>submit 的参数（列）与条件</summary>
        public ParameterList Parameters { get; } = new ParameterList();

        /// <summary>按 Parameters 对 TableName 做 INSERT、UPDATE 或 DELETE，返回影响的行数，出错为负</summary>
        public int submit(OperatorType operatorType) => Submit(operatorType, false);

        /// <summary>同 submit(operatorType)，RECORD 时把操作写入 Trace</summary>
        public int submit(OperatorType operatorType, LoggerType loggerType) => Submit(operatorType, loggerType == LoggerType.RECORD);

        /// <summary>用 Parameters 运行查询 sql，结果填入 dataSet，返回行数，出错为负</summary>
        public int submit(string sql, OperatorType operatorType)
        {
            dataSet.Tables.Clear();
            ReturnCode code = DataSource.Query(sql, Parameters, dataSet);
            Parameters.clareParameters();
            return code.Code < 0 ? code.Code : dataSet.Tables.Count > 0 ? dataSet.Tables[0].Rows.Count : 0;
        }

        /// <summary>把 ID 为 id 的行读入 dataSet</summary>
        public virtual ReturnCode findById(string id)
        {
            dataSet.Tables.Clear();
            ParameterList list = new ParameterList();
            list.addParameter("@ID", SqlDbType.BigInt, 0, id);
            return DataSource.Query("SELECT * FROM " + TableName + " WHERE ID=@ID", list, dataSet);
        }

        /// <summary>表中最大的 ID，空表为 0</summary>
        public virtual long getMaxBusinessId()
        {
            DataTable table = new DataTable();
            DataSource.Query("SELECT MAX(ID) FROM " + TableName, table);
            return table.Rows.Count > 0 ? PublicFuction.CNullToInt64(table.Rows[0][0]) : 0;
        }

        private int Submit(OperatorType operatorType, bool record)
        {
            var names = Parameters.Names;
            string sql = operatorType == OperatorType.INSERT
                ? "INSERT INTO " + TableName + " ([" + string.Join("],[", names) + "]) VALUES (@" + string.Join(",@", names) + ")"
                : operatorType == OperatorType.UPDATE
                ? "UPDATE " + TableName + " SET " + string.Join(",", names.ConvertAll(n => "[" + n + "]=@" + n)) + Parameters.Where
                : "DELETE FROM " + TableName + Parameters.Where;
            ReturnCode code = DataSource.Run(sql, Parameters, false, null, out int rows);
            Parameters.clareParameters();
            if (record)
            {
                Record(operatorType + " " + TableName + ": " + (code.Code < 0 ? code.Message : rows + " row(s)"));
            }
            return code.Code < 0 ? code.Code : rows;
        }

        /// <summary>
        /// 写入 Trace。不在 ASP.NET 宿主中时，Mono 的 System.Web 在有 HttpContext.Current 的情况下首次读取诊断配置会抛出
        /// NullReferenceException，所以写 Trace 时暂时移开 HttpContext.Current，配置按应用程序的配置文件读取
        /// </summary>
        private static void Record(string message)
        {
            HttpContext context = HttpContext.Current;
            HttpContext.Current = null;
            try
            {
                Trace.WriteLine(message, "COSystemLib");
            }
            finally
            {
                HttpContext.Current = context;
            }
        }
    }
}

// SQL Server 的替身（stand-in）：本文件不是 SQL Server，只在进程内的 SQLite 数据库上运行本项目的 T-SQL。
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// SQL Server 替身的入口：每次调用是一个独立的会话（#临时表在调用结束时删除），调用之间串行。
    /// </summary>
    public static class SqlServerHost
    {
        static readonly object gate = new object();
        static SqliteConnection connection;

        internal static readonly Dictionary<string, CreateProcedureStatement> Procedures = new Dictionary<string, CreateProcedureStatement>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, CreateFunctionStatement> Functions = new Dictionary<string, CreateFunctionStatement>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, TableInfo> Tables = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 运行一个 T-SQL 批，参数名带 @（大小写不敏感），值为已按类型转换的 .NET 值（null 或 DBNull 为 NULL）。
        /// 返回每个结果集一张表，rowsAffected 为增删改影响的行数之和。出错时抛出 SqlServerException。
        /// </summary>
        public static List<DataTable> ExecuteBatch(string sql, IDictionary<string, object> parameters, out int rowsAffected)
        {
            return Call(parameters, out rowsAffected, (session, scope) => session.RunScript(sql, scope));
        }

        /// <summary>
        /// 调用存储过程：参数按名绑定，未给出的取默认值，未知的参数是错误。
        /// </summary>
        public static List<DataTable> ExecuteProcedure(string name, IDictionary<string, object> parameters, out int rowsAffected)
        {
            return Call(null, out rowsAffected, (session, scope) =>
            {
                CreateProcedureStatement procedure;
                if (!Procedures.TryGetValue(name, out procedure))
                    throw new SqlServerException("Could not find stored procedure '" + name + "'.");
                Dictionary<string, object> given = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, object> parameter in parameters ?? given)
                {
                    given[parameter.Key.StartsWith("@") ? parameter.Key : "@" + parameter.Key] = parameter.Value;
                }
                foreach (string unknown in given.Keys.Where(k => !procedure.Parameters.Any(p => p.VariableName.Value.Equals(k, StringComparison.OrdinalIgnoreCase))))
                    throw new SqlServerException(unknown + " is not a parameter for procedure " + name + ".");
                foreach (ProcedureParameter parameter in procedure.Parameters)
                {
                    string parameterName = parameter.VariableName.Value;
                    if (!given.ContainsKey(parameterName) && parameter.Value == null)
                        throw new SqlServerException("Procedure or function '" + name + "' expects parameter '" + parameterName + "', which was not supplied.");
                    object value = given.ContainsKey(parameterName) ? given[parameterName] : session.Eval(parameter.Value, scope);
                    scope.Declare(parameterName, Emitter.TypeName(parameter.DataType), value is DBNull ? null : value);
                }
                session.Run(procedure.StatementList.Statements, scope);
            });
        }

        static List<DataTable> Call(IDictionary<string, object> parameters, out int rowsAffected, Action<Session, Scope> run)
        {
            // Calls here run one at a time under a single lock, whereas SQL Server serves
            // concurrent sessions in parallel.
            lock (gate)
            {
                Session session = new Session(Open());
                try
                {
                    Scope scope = new Scope();
                    foreach (KeyValuePair<string, object> parameter in parameters ?? new Dictionary<string, object>())
                    {
                        object value = parameter.Value is DBNull ? null : parameter.Value;
                        scope.Declare(parameter.Key.StartsWith("@") ? parameter.Key : "@" + parameter.Key, TypeOf(value), value);
                    }
                    run(session, scope);
                }
                catch (SqliteException e)
                {
                    throw new SqlServerException(e.Message);
                }
                finally
                {
                    session.End();
                }
                rowsAffected = session.RowsAffected;
                return session.Results;
            }
        }

        /// <summary>
        /// 参数值对应的 T-SQL 类型
        /// </summary>
        static string TypeOf(object value)
        {
            if (value is long) return "bigint";
            if (value is int) return "int";
            // A decimal argument is declared as float here, whereas SQL Server keeps decimal
            // parameters as exact decimal values.
            if (value is decimal || value is double) return "float";
            if (value is DateTime) return "datetime";
            return "nvarchar(max)";
        }

        /// <summary>
        /// 第一次使用时建库：按名称顺序运行程序目录下 Database 文件夹中的 T-SQL 脚本
        /// </summary>
        static SqliteConnection Open()
        {
            if (connection != null) return connection;
            foreach (Type function in typeof(SqlServerHost).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(SqliteFunction))))
            {
                SqliteFunction.RegisterFunction(function);
            }
            // The database lives only in process memory and is rebuilt from the scripts on first
            // use, so nothing persists between runs, unlike SQL Server.
            SqliteConnection opened = new SqliteConnection("Data Source=:memory:");
            opened.Open();
            try
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database");
                if (!Directory.Exists(folder))
                    folder = Path.Combine(Path.GetDirectoryName(new Uri(typeof(SqlServerHost).Assembly.CodeBase).LocalPath), "Database");
                foreach (string file in Directory.GetFiles(folder, "*.sql").OrderBy(f => f, StringComparer.Ordinal))
                {
                    Session session = new Session(opened);
                    session.RunScript(File.ReadAllText(file), new Scope());
                    session.End();
                }
            }
            catch (Exception e)
            {
                opened.Dispose();
                Procedures.Clear();
                Functions.Clear();
                Tables.Clear();
                throw new SqlServerException("Creating the database failed: " + e.Message);
            }
            return connection = opened;
        }
    }

    /// <summary>
    /// 数据库错误
    /// </summary>
    public class SqlServerException : Exception
    {
        public SqlServerException(string message) : base(message)
        {
        }
    }
}

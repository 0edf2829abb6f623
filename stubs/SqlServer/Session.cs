// SQL Server 的替身（stand-in）：本文件不是 SQL Server，它逐句执行 T-SQL：变量和流程控制自己做，其余交给 SQLite。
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
    /// 变量的作用域（批、存储过程或动态 SQL 各有一个），名称大小写不敏感
    /// </summary>
    internal class Scope
    {
        readonly Dictionary<string, KeyValuePair<string, object>> variables =
            new Dictionary<string, KeyValuePair<string, object>>(StringComparer.OrdinalIgnoreCase);

        public void Declare(string name, string type, object value)
        {
            if (variables.ContainsKey(name))
                throw new SqlServerException("The variable name '" + name + "' has already been declared.");
            variables[name] = new KeyValuePair<string, object>(type, TSqlValue.Convert(value, type));
        }

        public void Set(string name, object value)
        {
            string type = Find(name).Key;
            variables[name] = new KeyValuePair<string, object>(type, TSqlValue.Convert(value, type));
        }

        public object Get(string name)
        {
            return Find(name).Value;
        }

        KeyValuePair<string, object> Find(string name)
        {
            KeyValuePair<string, object> variable;
            if (!variables.TryGetValue(name, out variable))
                throw new SqlServerException("Must declare the scalar variable \"" + name + "\".");
            return variable;
        }
    }

    /// <summary>
    /// 一个会话：一次调用中的结果集、行数和 #临时表
    /// </summary>
    internal class Session
    {
        readonly SqliteConnection connection;
        readonly List<string> temporaryTables = new List<string>();

        public readonly List<DataTable> Results = new List<DataTable>();
        public int RowsAffected;
        public int RowCount;
        public object ScopeIdentity;

        public Session(SqliteConnection connection)
        {
            this.connection = connection;
        }

        public static TSqlScript Parse(string text)
        {
            IList<ParseError> errors;
            TSqlScript script = (TSqlScript)new TSql160Parser(false).Parse(new StringReader(text), out errors);
            if (errors.Count > 0)
                throw new SqlServerException(errors[0].Message + " (line " + errors[0].Line + ")");
            return script;
        }

        /// <summary>
        /// 运行一段 T-SQL 文本（可含 GO 分隔的多个批）
        /// </summary>
        public void RunScript(string text, Scope scope)
        {
            foreach (TSqlBatch batch in Parse(text).Batches)
            {
                Run(batch.Statements, scope);
            }
        }

        /// <summary>
        /// 依次执行语句
        /// </summary>
        public void Run(IList<TSqlStatement> statements, Scope scope)
        {
            foreach (TSqlStatement statement in statements)
            {
                Run(statement, scope);
            }
        }

        void Run(TSqlStatement statement, Scope scope)
        {
            if (statement is BeginEndBlockStatement)
                Run(((BeginEndBlockStatement)statement).StatementList.Statements, scope);
            else if (statement is IfStatement)
            {
                IfStatement test = (IfStatement)statement;
                if (Test(test.Predicate, scope)) Run(test.ThenStatement, scope);
                else if (test.ElseStatement != null) Run(test.ElseStatement, scope);
            }
            else if (statement is WhileStatement)
            {
                WhileStatement loop = (WhileStatement)statement;
                while (Test(loop.Predicate, scope))
                {
                    Run(loop.Statement, scope);
                }
            }
            else if (statement is DeclareVariableStatement)
            {
                foreach (DeclareVariableElement element in ((DeclareVariableStatement)statement).Declarations)
                {
                    scope.Declare(element.VariableName.Value, Emitter.TypeName(element.DataType),
                        element.Value == null ? null : Eval(element.Value, scope));
                }
            }
            else if (statement is SetVariableStatement)
            {
                SetVariableStatement set = (SetVariableStatement)statement;
                // SQL Server supports compound assignment such as SET @v += 1, which throws here.
                // A plain SET also leaves RowCount unchanged, whereas SQL Server sets @@ROWCOUNT
                // to 1 after a simple assignment.
                if (set.AssignmentKind != AssignmentKind.Equals || set.Expression == null) Unsupported(statement);
                scope.Set(set.Variable.Name, Eval(set.Expression, scope));
            }
            else if (statement is SelectStatement) Select((SelectStatement)statement, scope);
            else if (statement is InsertStatement) Insert((InsertStatement)statement, scope);
            else if (statement is UpdateStatement) Update((UpdateStatement)statement, scope);
            else if (statement is DeleteStatement) Delete((DeleteStatement)statement, scope);
            else if (statement is ExecuteStatement) Execute((ExecuteStatement)statement, scope);
            else if (statement is CreateTableStatement) CreateTable((CreateTableStatement)statement);
            else if (statement is DropTableStatement)
            {
                foreach (SchemaObjectName table in ((DropTableStatement)statement).Objects)
                {
                    Exec(new Emitter(this, scope, table).Append("DROP TABLE " + Emitter.Quote(table.BaseIdentifier.Value)));
                    SqlServerHost.Tables.Remove(table.BaseIdentifier.Value);
                }
            }
            else if (statement is CreateProcedureStatement)
                SqlServerHost.Procedures[((CreateProcedureStatement)statement).ProcedureReference.Name.BaseIdentifier.Value] = (CreateProcedureStatement)statement;
            else if (statement is CreateFunctionStatement)
                SqlServerHost.Functions[((CreateFunctionStatement)statement).Name.BaseIdentifier.Value] = (CreateFunctionStatement)statement;
            else Unsupported(statement);
        }

        static void Unsupported(TSqlFragment fragment)
        {
            throw new SqlServerException("The SQL Server stand-in does not support " + fragment.GetType().Name + ".");
        }

        /// <summary>
        /// 求一个标量表达式的值
        /// </summary>
        public object Eval(ScalarExpression expression, Scope scope)
        {
            Emitter emitter = new Emitter(this, scope, expression).Append("SELECT ");
            emitter.Emit(expression);
            DataTable table = Query(emitter, true);
            return TSqlValue.FromSqlite(table.Rows[0][0]);
        }

        bool Test(BooleanExpression predicate, Scope scope)
        {
            Emitter emitter = new Emitter(this, scope, predicate).Append("SELECT CASE WHEN ");
            emitter.Emit(predicate);
            return Convert.ToInt64(Query(emitter.Append(" THEN 1 ELSE 0 END"), true).Rows[0][0]) == 1;
        }

        void Select(SelectStatement select, Scope scope)
        {
            Emitter emitter = new Emitter(this, scope, select);
            QuerySpecification query = select.QueryExpression as QuerySpecification;
            if (query != null && query.SelectElements.Any(e => e is SelectSetVariable))
            {
                emitter.Emit(select);
                DataTable values = Query(emitter, true);
                RowCount = values.Rows.Count;
                if (values.Rows.Count == 0) return;
                for (int i = 0; i < query.SelectElements.Count; i++)
                {
                    scope.Set(((SelectSetVariable)query.SelectElements[i]).Variable.Name, TSqlValue.FromSqlite(values.Rows[values.Rows.Count - 1][i]));
                }
                return;
            }
            if (select.Into != null)
            {
                string name = select.Into.BaseIdentifier.Value;
                int into = select.Into.FirstTokenIndex - 1;
                while (select.ScriptTokenStream[into].TokenType != TSqlTokenType.Into) into--;
                emitter.Skip(into, select.Into.LastTokenIndex);
                emitter.Append("CREATE " + (name.StartsWith("#") ? "TEMP " : "") + "TABLE " + Emitter.Quote(name) + " AS ");
                emitter.Emit(select);
                Exec(emitter);
                if (name.StartsWith("#")) temporaryTables.Add(name);
                RowCount = Convert.ToInt32(Query(new Emitter(this, scope, select).Append("SELECT COUNT(*) FROM " + Emitter.Quote(name)), true).Rows[0][0]);
                return;
            }
            emitter.Emit(select);
            DataTable result = Query(emitter, false);
            Results.Add(result);
            RowCount = result.Rows.Count;
        }

        void Insert(InsertStatement insert, Scope scope)
        {
            InsertSpecification spec = insert.InsertSpecification;
            NamedTableReference target = spec.Target as NamedTableReference;
            // SQL Server also accepts INSERT into a view, a table variable or an OPENQUERY target,
            // and INSERT with a WITH clause. This stub accepts only a named table without a WITH
            // clause.
            if (target == null || insert.WithCtesAndXmlNamespaces != null) Unsupported(spec.Target);
            string table = target.SchemaObject.BaseIdentifier.Value;
            TableInfo info;
            SqlServerHost.Tables.TryGetValue(table, out info);
            List<string> columns = spec.Columns.Select(c => c.MultiPartIdentifier.Identifiers.Last().Value).ToList();
            if (columns.Count == 0 && info != null) columns = info.Columns.Where(c => !c.Identity).Select(c => c.Name).ToList();
            string columnList = " (" + string.Join(", ", columns.Select(Emitter.Quote)) + ")";
            Emitter emitter = new Emitter(this, scope, insert);
            ValuesInsertSource values = spec.InsertSource as ValuesInsertSource;
            SelectInsertSource select = spec.InsertSource as SelectInsertSource;
            if (values != null)
            {
                emitter.Append("INSERT INTO " + Emitter.Quote(table) + columnList + " VALUES ");
                for (int r = 0; r < values.RowValues.Count; r++)
                {
                    emitter.Append(r > 0 ? ", (" : "(");
                    for (int c = 0; c < values.RowValues[r].ColumnValues.Count; c++)
                    {
                        if (c > 0) emitter.Append(", ");
                        emitter.EmitAs(ColumnType(info, columns, c), values.RowValues[r].ColumnValues[c]);
                    }
                    emitter.Append(")");
                }
            }
            else if (select != null)
            {
                // 先把 SELECT 的各列命名为 c0、c1……，再按目标列的类型转换后写入
                emitter.Append("WITH \"_s\" (" + string.Join(", ", columns.Select((c, i) => "\"c" + i + "\"")) + ") AS (");
                emitter.Emit(select.Select);
                emitter.Append(") INSERT INTO " + Emitter.Quote(table) + columnList + " SELECT ");
                emitter.Append(string.Join(", ", columns.Select((c, i) => ColumnType(info, columns, i) == null
                    ? "\"c" + i + "\"" : "tsql_convert('" + ColumnType(info, columns, i) + "', \"c" + i + "\")")));
                emitter.Append(" FROM \"_s\"");
            }
            else Unsupported(spec.InsertSource);
            RowCount = Exec(emitter);
            if (info != null && info.Columns.Any(c => c.Identity))
            {
                // This value lives on the session, so an INSERT run through EXEC of a string also
                // changes it. SQL Server's SCOPE_IDENTITY ignores inserts made in dynamic SQL,
                // which is a separate scope.
                ScopeIdentity = Query(new Emitter(this, scope, insert).Append("SELECT last_insert_rowid()"), true).Rows[0][0];
            }
        }

        static string ColumnType(TableInfo info, List<string> columns, int i)
        {
            if (info == null || i >= columns.Count) return null;
            Column column = info.Columns.FirstOrDefault(c => c.Name.Equals(columns[i], StringComparison.OrdinalIgnoreCase));
            return column == null || column.Identity ? null : column.Type;
        }

        void Update(UpdateStatement update, Scope scope)
        {
            UpdateSpecification spec = update.UpdateSpecification;
            NamedTableReference target = spec.Target as NamedTableReference;
            // UPDATE ... FROM and UPDATE with a WITH clause throw here, although SQL Server
            // supports both. DELETE below has the same limits.
            if (target == null || spec.FromClause != null || update.WithCtesAndXmlNamespaces != null) Unsupported(spec);
            string table = target.SchemaObject.BaseIdentifier.Value;
            TableInfo info;
            SqlServerHost.Tables.TryGetValue(table, out info);
            Emitter emitter = new Emitter(this, scope, update).Append("UPDATE " + Emitter.Quote(table) + " SET ");
            List<string> columns = new List<string>();
            foreach (SetClause clause in spec.SetClauses)
            {
                AssignmentSetClause set = clause as AssignmentSetClause;
                if (set == null || set.Column == null || set.AssignmentKind != AssignmentKind.Equals) Unsupported(clause);
                columns.Add(set.Column.MultiPartIdentifier.Identifiers.Last().Value);
                emitter.Append((columns.Count > 1 ? ", " : "") + Emitter.Quote(columns.Last()) + " = ");
                emitter.EmitAs(ColumnType(info, columns, columns.Count - 1), set.NewValue);
            }
            if (spec.WhereClause != null)
            {
                emitter.Append(" ");
                emitter.Emit(spec.WhereClause);
            }
            RowCount = Exec(emitter);
        }

        void Delete(DeleteStatement delete, Scope scope)
        {
            DeleteSpecification spec = delete.DeleteSpecification;
            NamedTableReference target = spec.Target as NamedTableReference;
            if (target == null || spec.FromClause != null || delete.WithCtesAndXmlNamespaces != null) Unsupported(spec);
            Emitter emitter = new Emitter(this, scope, delete).Append("DELETE FROM " + Emitter.Quote(target.SchemaObject.BaseIdentifier.Value));
            if (spec.WhereClause != null)
            {
                emitter.Append(" ");
                emitter.Emit(spec.WhereClause);
            }
            RowCount = Exec(emitter);
        }

        /// <summary>
        /// EXEC(@sql)：在同一会话、新的变量作用域中运行拼出的 T-SQL
        /// </summary>
        void Execute(ExecuteStatement execute, Scope scope)
        {
            ExecutableStringList strings = execute.ExecuteSpecification.ExecutableEntity as ExecutableStringList;
            // SQL Server's EXEC also runs a stored procedure by name, but in this stub only EXEC
            // of string expressions runs, and any other form throws.
            if (strings == null) Unsupported(execute.ExecuteSpecification.ExecutableEntity);
            RunScript(string.Concat(strings.Strings.Select(s => Convert.ToString(Eval(s, scope)))), new Scope());
        }

        void CreateTable(CreateTableStatement create)
        {
            string name = create.SchemaObjectName.BaseIdentifier.Value;
            TableInfo info = new TableInfo();
            List<string> columns = new List<string>();
            foreach (ColumnDefinition definition in create.Definition.ColumnDefinitions)
            {
                Column column = new Column
                {
                    Name = definition.ColumnIdentifier.Value,
                    Type = Emitter.TypeName(definition.DataType),
                    Identity = definition.IdentityOptions != null
                };
                info.Columns.Add(column);
                // An identity column always becomes an INTEGER PRIMARY KEY AUTOINCREMENT numbered
                // from 1. The seed and increment are ignored, and the column becomes the key. SQL
                // Server honours IDENTITY(seed, increment) and does not make the column a primary
                // key.
                columns.Add(Emitter.Quote(column.Name) + " " + (column.Identity ? "INTEGER PRIMARY KEY AUTOINCREMENT" : SqliteType(column.Type)));
            }
            bool temporary = name.StartsWith("#");
            Exec(new Emitter(this, new Scope(), create).Append("CREATE " + (temporary ? "TEMP " : "") + "TABLE "
                + Emitter.Quote(name) + " (" + string.Join(", ", columns) + ")"));
            SqlServerHost.Tables[name] = info;
            if (temporary) temporaryTables.Add(name);
        }

        static string SqliteType(string type)
        {
            switch (type.Split('(')[0].ToLowerInvariant())
            {
                case "bigint":
                case "int":
                case "bit":
                    return "INTEGER";
                case "decimal":
                    return "DECIMAL";
                case "datetime":
                    return "DATETIME";
                default:
                    return "TEXT COLLATE NOCASE";
            }
        }

        /// <summary>
        /// 会话结束：删除本会话的 #临时表
        /// </summary>
        public void End()
        {
            foreach (string name in temporaryTables)
            {
                using (SqliteCommand command = new SqliteCommand("DROP TABLE IF EXISTS temp." + Emitter.Quote(name), connection))
                {
                    command.ExecuteNonQuery();
                }
                SqlServerHost.Tables.Remove(name);
            }
        }

        SqliteCommand Command(Emitter emitter)
        {
            SqliteCommand command = new SqliteCommand(emitter.Sql, connection);
            for (int i = 0; i < emitter.Args.Count; i++)
            {
                command.Parameters.Add(new SqliteParameter("@p" + i, emitter.Args[i]));
            }
            return command;
        }

        int Exec(Emitter emitter)
        {
            using (SqliteCommand command = Command(emitter))
            {
                int rows = command.ExecuteNonQuery();
                RowsAffected += Math.Max(rows, 0);
                return rows;
            }
        }

        /// <summary>
        /// 运行查询并读成 DataTable：列名与 SqlDataAdapter 相同（无名列为 Column1……，重名列加序号），列类型取自各行的值
        /// </summary>
        DataTable Query(Emitter emitter, bool raw)
        {
            DataTable table = new DataTable();
            using (SqliteCommand command = Command(emitter))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                List<object[]> rows = new List<object[]>();
                Type[] types = new Type[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    try
                    {
                        types[i] = reader.GetFieldType(i);
                    }
                    catch (Exception)
                    {
                        types[i] = typeof(string);
                    }
                }
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        row[i] = reader.IsDBNull(i) ? DBNull.Value : reader.GetValue(i);
                    }
                    rows.Add(row);
                }
                for (int i = 0; i < types.Length; i++)
                {
                    Type[] seen = rows.Where(r => !(r[i] is DBNull)).Select(r => r[i].GetType()).Distinct().ToArray();
                    // SqlDataAdapter takes column types from the result's declared types. Here
                    // they come from the values read instead: one type seen gives that type, long
                    // mixed with double gives double, any other mix gives string, and an all-null
                    // column gives string unless the reader reports a type.
                    if (raw) types[i] = typeof(object);
                    else if (seen.Length == 1) types[i] = seen[0];
                    else if (seen.Length > 1) types[i] = seen.All(t => t == typeof(long) || t == typeof(double)) ? typeof(double) : typeof(string);
                    else if (types[i] == null || types[i] == typeof(DBNull)) types[i] = typeof(string);
                    string name = reader.GetName(i), unique = name;
                    for (int n = 1; name.Length > 0 && table.Columns.Contains(unique); n++) unique = name + n;
                    table.Columns.Add(unique, types[i]);
                }
                foreach (object[] row in rows)
                {
                    table.Rows.Add(row);
                }
            }
            return table;
        }
    }

    /// <summary>
    /// 表的列及其 T-SQL 类型（写入时按列类型转换值）
    /// </summary>
    internal class TableInfo
    {
        public readonly List<Column> Columns = new List<Column>();
    }

    internal class Column
    {
        public string Name;
        public string Type;
        public bool Identity;
    }
}

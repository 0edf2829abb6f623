// SQL Server 的替身（stand-in）：本文件不是 SQL Server，它把 ScriptDom 解析出的 T-SQL 片段改写成 SQLite 的 SQL。
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServer
{
    /// <summary>
    /// 逐个记号照抄 T-SQL，遇到 SQLite 不认识的片段（变量、函数、+、TOP、表提示、别名写法……）就改写
    /// </summary>
    internal class Emitter
    {
        readonly Session session;
        readonly Scope scope;
        readonly IList<TSqlParserToken> tokens;
        readonly Dictionary<int, List<TSqlFragment>> index = new Dictionary<int, List<TSqlFragment>>();
        readonly HashSet<int> skip = new HashSet<int>();
        readonly HashSet<TSqlFragment> active = new HashSet<TSqlFragment>();
        readonly StringBuilder sql = new StringBuilder();

        /// <summary>
        /// 命令的参数：@p0、@p1……，内联的函数与外层共用
        /// </summary>
        public readonly List<object> Args;

        public Emitter(Session session, Scope scope, TSqlFragment root, List<object> args = null)
        {
            this.session = session;
            this.scope = scope;
            tokens = root.ScriptTokenStream;
            Args = args ?? new List<object>();
            root.Accept(new Indexer(index));
        }

        public string Sql
        {
            get { return sql.ToString(); }
        }

        public Emitter Append(string text)
        {
            sql.Append(text);
            return this;
        }

        /// <summary>
        /// 不输出这一片段（如 SELECT ... INTO 的 INTO 部分）
        /// </summary>
        public void Skip(int from, int to)
        {
            for (int i = from; i <= to; i++)
            {
                skip.Add(i);
            }
        }

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// 类型的 T-SQL 写法，如 varchar(20)、nvarchar(max)
        /// </summary>
        public static string TypeName(DataTypeReference type)
        {
            SqlDataTypeReference sqlType = type as SqlDataTypeReference;
            string name = type.Name.BaseIdentifier.Value;
            if (sqlType == null || sqlType.Parameters.Count == 0) return name;
            return name + "(" + string.Join(",", sqlType.Parameters.Select(p => p.Value)) + ")";
        }

        public void Emit(TSqlFragment fragment)
        {
            active.Add(fragment);
            if (!Special(fragment, true))
            {
                EmitTokens(fragment.FirstTokenIndex, fragment.LastTokenIndex);
            }
            active.Remove(fragment);
        }

        /// <summary>
        /// T-SQL 值转为列的类型后再写入（SQL Server 写入时按列类型隐式转换）
        /// </summary>
        public void EmitAs(string type, ScalarExpression value)
        {
            if (type == null)
            {
                Emit(value);
                return;
            }
            Append("tsql_convert('" + type + "', ");
            Emit(value);
            Append(")");
        }

        void EmitTokens(int from, int to)
        {
            for (int i = from; i <= to; i++)
            {
                if (skip.Contains(i)) continue;
                TSqlFragment best = null;
                List<TSqlFragment> starting;
                if (index.TryGetValue(i, out starting))
                {
                    foreach (TSqlFragment node in starting)
                    {
                        if (!active.Contains(node) && node.LastTokenIndex <= to
                            && (best == null || node.LastTokenIndex > best.LastTokenIndex) && Special(node, false))
                        {
                            best = node;
                        }
                    }
                }
                if (best != null)
                {
                    Emit(best);
                    i = best.LastTokenIndex;
                    continue;
                }
                EmitToken(tokens[i]);
            }
        }

        void EmitToken(TSqlParserToken token)
        {
            switch (token.TokenType)
            {
                case TSqlTokenType.WhiteSpace:
                case TSqlTokenType.SingleLineComment:
                case TSqlTokenType.MultilineComment:
                case TSqlTokenType.Semicolon:
                    Append(" ");
                    break;
                case TSqlTokenType.QuotedIdentifier:
                    Append(Quote(token.Text.Substring(1, token.Text.Length - 2).Replace("]]", "]")));
                    break;
                case TSqlTokenType.UnicodeStringLiteral:
                    Append(token.Text.Substring(1));
                    break;
                case TSqlTokenType.Identifier:
                    Append(token.Text.StartsWith("#") ? Quote(token.Text) : token.Text);
                    break;
                case TSqlTokenType.Variable:
                    // A variable that is not rewritten as a bound value throws here, whereas SQL
                    // Server accepts a variable wherever an expression is allowed.
                    throw new SqlServerException("The SQL Server stand-in does not support the variable " + token.Text + " here.");
                default:
                    Append(token.Text);
                    break;
            }
        }

        void Bind(object value)
        {
            Args.Add(TSqlValue.ToSqlite(value));
            Append("@p" + (Args.Count - 1));
        }

        void EmitList(IEnumerable<TSqlFragment> items)
        {
            string comma = "";
            foreach (TSqlFragment item in items)
            {
                Append(comma);
                Emit(item);
                comma = ", ";
            }
        }

        /// <summary>
        /// 需要改写的片段：emit 为 false 时只回答是否需要改写
        /// </summary>
        bool Special(TSqlFragment f, bool emit)
        {
            if (f is VariableReference)
            {
                if (emit) Bind(scope.Get(((VariableReference)f).Name));
            }
            else if (f is GlobalVariableExpression)
            {
                string name = ((GlobalVariableExpression)f).Name;
                // Only @@ROWCOUNT is served by this stub. Other global variables that SQL Server
                // provides, such as @@IDENTITY, @@ERROR or @@TRANCOUNT, throw.
                if (!name.Equals("@@ROWCOUNT", System.StringComparison.OrdinalIgnoreCase))
                    throw new SqlServerException("The SQL Server stand-in does not support " + name + ".");
                if (emit) Bind((long)session.RowCount);
            }
            else if (f is IdentifierLiteral)
            {
                if (emit) Append("'" + ((IdentifierLiteral)f).Value + "'");
            }
            else if (f is FunctionCall)
            {
                if (emit) EmitFunction((FunctionCall)f);
            }
            else if (f is LeftFunctionCall || f is RightFunctionCall)
            {
                if (!emit) return true;
                Append(f is LeftFunctionCall ? "tsql_left(" : "tsql_right(");
                EmitList(f is LeftFunctionCall ? ((LeftFunctionCall)f).Parameters : ((RightFunctionCall)f).Parameters);
                Append(")");
            }
            else if (f is ConvertCall || f is CastCall)
            {
                if (!emit) return true;
                ConvertCall convert = f as ConvertCall;
                CastCall cast = f as CastCall;
                Append("tsql_convert('" + TypeName(convert != null ? convert.DataType : cast.DataType) + "', ");
                Emit(convert != null ? convert.Parameter : cast.Parameter);
                if (convert != null && convert.Style != null)
                {
                    Append(", ");
                    Emit(convert.Style);
                }
                Append(")");
            }
            else if (f is BinaryExpression)
            {
                BinaryExpression binary = (BinaryExpression)f;
                if (binary.BinaryExpressionType != BinaryExpressionType.Add) return false;
                if (!emit) return true;
                Append("tsql_add(");
                Emit(binary.FirstExpression);
                Append(", ");
                Emit(binary.SecondExpression);
                Append(")");
            }
            else if (f is QuerySpecification)
            {
                TopRowFilter top = ((QuerySpecification)f).TopRowFilter;
                if (top == null) return false;
                if (!emit) return true;
                // SQL Server runs TOP ... PERCENT and TOP ... WITH TIES, but this stub rejects
                // both and turns a plain TOP n into a LIMIT bound to the evaluated n.
                if (top.Percent || top.WithTies)
                    throw new SqlServerException("The SQL Server stand-in does not support TOP PERCENT or WITH TIES.");
                Skip(top.FirstTokenIndex, top.LastTokenIndex);
                EmitTokens(f.FirstTokenIndex, f.LastTokenIndex);
                Append(" LIMIT ");
                Bind(session.Eval(top.Expression, scope));
            }
            else if (f is NamedTableReference)
            {
                NamedTableReference table = (NamedTableReference)f;
                if (table.TableHints.Count == 0) return false;
                if (!emit) return true;
                // The table hints, for example NOLOCK, are dropped and only the name and alias are
                // written, whereas SQL Server applies them.
                Emit(table.SchemaObject);
                if (table.Alias != null) Append(" " + Quote(table.Alias.Value));
            }
            else if (f is SchemaObjectName)
            {
                if (emit) Append(Quote(((SchemaObjectName)f).BaseIdentifier.Value));
            }
            else if (f is SchemaObjectFunctionTableReference)
            {
                if (emit) EmitTableFunction((SchemaObjectFunctionTableReference)f);
            }
            else if (f is SelectScalarExpression)
            {
                if (!emit) return true;
                SelectScalarExpression element = (SelectScalarExpression)f;
                Emit(element.Expression);
                if (element.ColumnName != null)
                    Append(" AS " + Quote(element.ColumnName.Value));
                else if (!(element.Expression is ColumnReferenceExpression))
                    Append(" AS \"\"");
            }
            else if (f is SelectSetVariable)
            {
                if (!emit) return true;
                Emit(((SelectSetVariable)f).Expression);
                Append(" AS \"\"");
            }
            else
            {
                return false;
            }
            return true;
        }

        void EmitFunction(FunctionCall call)
        {
            string name = call.FunctionName.Value.ToLowerInvariant();
            // A call with a target, such as a schema-qualified dbo.f(x), throws in this stub. SQL
            // Server requires that two-part form for scalar user-defined functions.
            if (call.CallTarget != null)
                throw new SqlServerException("The SQL Server stand-in does not support the function " + call.FunctionName.Value + ".");
            switch (name)
            {
                case "scope_identity":
                    Bind(session.ScopeIdentity);
                    return;
                case "isnull":
                    name = "ifnull";
                    break;
                case "getdate":
                case "len":
                case "charindex":
                case "datediff":
                    name = "tsql_" + name;
                    break;
                case "substring":
                    name = "substr";
                    break;
            }
            Append(name + "(");
            EmitList(call.Parameters);
            Append(")");
            if (call.OverClause != null)
            {
                Append(" ");
                Emit(call.OverClause);
            }
        }

        /// <summary>
        /// FROM 中的内联表值函数（如 dbo.f_splitstr）：在外层作用域求实参，把函数的 SELECT 作为子查询嵌入
        /// </summary>
        void EmitTableFunction(SchemaObjectFunctionTableReference reference)
        {
            CreateFunctionStatement function;
            string name = reference.SchemaObject.BaseIdentifier.Value;
            if (!SqlServerHost.Functions.TryGetValue(name, out function))
                throw new SqlServerException("Invalid object name '" + name + "'.");
            SelectFunctionReturnType body = function.ReturnType as SelectFunctionReturnType;
            // SQL Server also runs multi-statement table-valued functions, but this stub accepts
            // only a function whose body is a single SELECT.
            if (body == null)
                throw new SqlServerException("The SQL Server stand-in runs only inline table-valued functions: " + name + ".");
            // Too many arguments also give the 'insufficient' message here, whereas SQL Server
            // reports that too many arguments were specified.
            if (reference.Parameters.Count != function.Parameters.Count)
                throw new SqlServerException("An insufficient number of arguments were supplied for the procedure or function " + name + ".");
            Scope local = new Scope();
            for (int i = 0; i < function.Parameters.Count; i++)
            {
                ProcedureParameter parameter = function.Parameters[i];
                local.Declare(parameter.VariableName.Value, TypeName(parameter.DataType), session.Eval(reference.Parameters[i], scope));
            }
            Emitter inner = new Emitter(session, local, body.SelectStatement, Args);
            inner.Emit(body.SelectStatement);
            Append("(" + inner.Sql + ") AS " + Quote(reference.Alias != null ? reference.Alias.Value : name));
        }

        /// <summary>
        /// 按起始记号登记所有片段（父片段在前）
        /// </summary>
        class Indexer : TSqlFragmentVisitor
        {
            readonly Dictionary<int, List<TSqlFragment>> index;

            public Indexer(Dictionary<int, List<TSqlFragment>> index)
            {
                this.index = index;
            }

            public override void Visit(TSqlFragment node)
            {
                if (node.FirstTokenIndex < 0) return;
                List<TSqlFragment> list;
                if (!index.TryGetValue(node.FirstTokenIndex, out list))
                {
                    index[node.FirstTokenIndex] = list = new List<TSqlFragment>();
                }
                list.Add(node);
            }
        }
    }
}

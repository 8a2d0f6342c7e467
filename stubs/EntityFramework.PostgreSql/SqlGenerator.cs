// Stands in for an Entity Framework 6 provider for PostgreSQL, which is not served: SQL text for command trees.
namespace EntityFramework.PostgreSql
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Core.Common.CommandTrees;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Globalization;
    using System.Linq;
    using Npgsql;

    /// <summary>
    /// Writes PostgreSQL for query, insert, update and delete command trees. Each relational node
    /// becomes a sub-select aliased by its variable name. Values go to parameters of the command
    /// (a query's integer and boolean constants excepted);
    /// without a command (migration history rows) they are written as escaped literals.
    /// </summary>
    internal sealed class SqlGenerator : DbExpressionVisitor<string>
    {
        private readonly NpgsqlCommand _command;
        private readonly Dictionary<string, string> _aliases = new Dictionary<string, string>();
        private bool _modification;

        public SqlGenerator(NpgsqlCommand command)
        {
            _command = command;
        }

        public string Generate(DbCommandTree tree)
        {
            var query = tree as DbQueryCommandTree;
            if (query != null)
            {
                return Select(query.Query);
            }

            var modification = (DbModificationCommandTree)tree;
            _modification = true;
            _aliases[modification.Target.VariableName] = null;
            var table = Table(((DbScanExpression)modification.Target.Expression).Target);
            var insert = tree as DbInsertCommandTree;
            var update = tree as DbUpdateCommandTree;
            string sql;
            if (insert != null)
            {
                var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                sql = clauses.Count == 0
                    ? "INSERT INTO " + table + " DEFAULT VALUES"
                    : "INSERT INTO " + table + " (" + string.Join(", ", clauses.Select(c => c.Property.Accept(this))) +
                      ") VALUES (" + string.Join(", ", clauses.Select(c => c.Value.Accept(this))) + ")";
                return sql + Returning(insert.Returning);
            }

            if (update != null)
            {
                sql = "UPDATE " + table + " SET " +
                      string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(c => c.Property.Accept(this) + " = " + c.Value.Accept(this))) +
                      " WHERE " + update.Predicate.Accept(this);
                return sql + Returning(update.Returning);
            }

            return "DELETE FROM " + table + " WHERE " + ((DbDeleteCommandTree)tree).Predicate.Accept(this);
        }

        private string Returning(DbExpression returning)
        {
            return returning == null ? string.Empty : " RETURNING " + Columns((DbNewInstanceExpression)returning);
        }

        /// <summary>
        /// A whole SELECT statement for a collection-valued expression.
        /// </summary>
        private string Select(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                    return "SELECT * FROM " + Table(((DbScanExpression)e).Target);
                case DbExpressionKind.Filter:
                    var filter = (DbFilterExpression)e;
                    return "SELECT * FROM " + From(filter.Input) + " WHERE " + filter.Predicate.Accept(this);
                case DbExpressionKind.Project:
                    var project = (DbProjectExpression)e;
                    var sort = project.Input.Expression as DbSortExpression;
                    if (sort != null)
                    {
                        // Sort under a projection: one SELECT, so the order reaches the result.
                        _aliases[project.Input.VariableName] = sort.Input.VariableName;
                        return "SELECT " + Columns(project.Projection) + " FROM " + From(sort.Input) + OrderBy(sort.SortOrder);
                    }

                    return "SELECT " + Columns(project.Projection) + " FROM " + From(project.Input);
                case DbExpressionKind.Sort:
                    var sorted = (DbSortExpression)e;
                    return "SELECT * FROM " + From(sorted.Input) + OrderBy(sorted.SortOrder);
                case DbExpressionKind.Skip:
                    var skip = (DbSkipExpression)e;
                    return "SELECT * FROM " + From(skip.Input) + OrderBy(skip.SortOrder) + " OFFSET " + skip.Count.Accept(this);
                case DbExpressionKind.Limit:
                    var limit = (DbLimitExpression)e;
                    var inner = limit.Argument.ExpressionKind == DbExpressionKind.Limit
                        ? "SELECT * FROM (" + Select(limit.Argument) + ") AS \"Limit\""
                        : Select(limit.Argument);
                    return inner + " LIMIT " + limit.Limit.Accept(this);
                case DbExpressionKind.GroupBy:
                    return GroupBy((DbGroupByExpression)e);
                case DbExpressionKind.NewInstance:
                    return string.Join(" UNION ALL ", ((DbNewInstanceExpression)e).Arguments.Select(a => "SELECT " + a.Accept(this) + " AS \"X\""));
                default:
                    throw new NotSupportedException("Query expression " + e.ExpressionKind + " is not supported.");
            }
        }

        private string GroupBy(DbGroupByExpression e)
        {
            _aliases[e.Input.GroupVariableName] = e.Input.VariableName;
            var names = ((RowType)((CollectionType)e.ResultType.EdmType).TypeUsage.EdmType).Properties.Select(p => Quote(p.Name)).ToList();
            var keys = e.Keys.Select(k => k.Accept(this)).ToList();
            var columns = keys.Concat(e.Aggregates.Select(Aggregate)).Select((c, i) => c + " AS " + names[i]);
            return "SELECT " + string.Join(", ", columns) + " FROM " + From(e.Input.VariableName, e.Input.Expression) +
                   (keys.Count == 0 ? string.Empty : " GROUP BY " + string.Join(", ", keys));
        }

        private string Aggregate(DbAggregate aggregate)
        {
            var function = aggregate as DbFunctionAggregate;
            if (function == null || function.Function.NamespaceName != "Edm")
            {
                throw new NotSupportedException("Aggregate " + aggregate.GetType().Name + " is not supported.");
            }

            var argument = (function.Distinct ? "DISTINCT " : string.Empty) + function.Arguments[0].Accept(this);
            switch (function.Function.Name)
            {
                case "Count": return "CAST(COUNT(" + argument + ") AS int4)";
                case "BigCount": return "COUNT(" + argument + ")";
                case "Max":
                case "Min":
                case "Sum":
                    return function.Function.Name.ToUpperInvariant() + "(" + argument + ")";
                default: throw new NotSupportedException("Aggregate " + function.Function.Name + " is not supported.");
            }
        }

        private string From(DbExpressionBinding binding)
        {
            return From(binding.VariableName, binding.Expression);
        }

        private string From(string variableName, DbExpression input)
        {
            var scan = input as DbScanExpression;
            return (scan != null ? Table(scan.Target) : "(" + Select(input) + ")") + " AS " + Quote(variableName);
        }

        private string OrderBy(IList<DbSortClause> clauses)
        {
            return " ORDER BY " + string.Join(", ", clauses.Select(c => c.Expression.Accept(this) + (c.Ascending ? " ASC" : " DESC")));
        }

        private string Columns(DbExpression projection)
        {
            var row = projection as DbNewInstanceExpression;
            if (row == null || !(row.ResultType.EdmType is RowType))
            {
                return projection.Accept(this) + " AS \"X\"";
            }

            var properties = ((RowType)row.ResultType.EdmType).Properties;
            return string.Join(", ", row.Arguments.Select((a, i) => a.Accept(this) + " AS " + Quote(properties[i].Name)));
        }

        private static string Table(EntitySetBase set)
        {
            var entitySet = (EntitySet)set;
            return Quote(entitySet.Schema ?? "dbo") + "." + Quote(entitySet.Table ?? entitySet.Name);
        }

        internal static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// A value as SQL text, for statements that cannot carry parameters.
        /// </summary>
        internal static string Literal(object value)
        {
            if (value == null)
            {
                return "NULL";
            }

            if (value is bool)
            {
                return (bool)value ? "TRUE" : "FALSE";
            }

            if (value is byte[])
            {
                return "decode('" + BitConverter.ToString((byte[])value).Replace("-", string.Empty) + "', 'hex')";
            }

            if (value is Guid)
            {
                return "'" + value + "'::uuid";
            }

            if (value is string)
            {
                return "'" + ((string)value).Replace("'", "''") + "'";
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public override string Visit(DbExpression expression)
        {
            throw new NotSupportedException("Expression " + expression.ExpressionKind + " is not supported.");
        }

        public override string Visit(DbConstantExpression expression)
        {
            var value = expression.Value;
            if (_command == null || (!_modification && (value is bool || value is int || value is long || value is short)))
            {
                return Literal(value);
            }

            var name = "p" + _command.Parameters.Count.ToString(CultureInfo.InvariantCulture);
            _command.Parameters.Add(PostgreSqlProviderServices.CreateParameter(name, expression.ResultType, value));
            return "@" + name;
        }

        public override string Visit(DbNullExpression expression)
        {
            return "NULL";
        }

        public override string Visit(DbVariableReferenceExpression expression)
        {
            string alias;
            return Quote(_aliases.TryGetValue(expression.VariableName, out alias) ? alias : expression.VariableName);
        }

        public override string Visit(DbParameterReferenceExpression expression)
        {
            return "@" + expression.ParameterName;
        }

        public override string Visit(DbPropertyExpression expression)
        {
            var variable = expression.Instance as DbVariableReferenceExpression;
            string alias;
            if (variable != null && _aliases.TryGetValue(variable.VariableName, out alias) && alias == null)
            {
                return Quote(expression.Property.Name);
            }

            return expression.Instance.Accept(this) + "." + Quote(expression.Property.Name);
        }

        public override string Visit(DbComparisonExpression expression)
        {
            string op;
            switch (expression.ExpressionKind)
            {
                case DbExpressionKind.Equals: op = " = "; break;
                case DbExpressionKind.NotEquals: op = " <> "; break;
                case DbExpressionKind.LessThan: op = " < "; break;
                case DbExpressionKind.LessThanOrEquals: op = " <= "; break;
                case DbExpressionKind.GreaterThan: op = " > "; break;
                default: op = " >= "; break;
            }

            return "(" + expression.Left.Accept(this) + op + expression.Right.Accept(this) + ")";
        }

        public override string Visit(DbAndExpression expression)
        {
            return "(" + expression.Left.Accept(this) + " AND " + expression.Right.Accept(this) + ")";
        }

        public override string Visit(DbOrExpression expression)
        {
            return "(" + expression.Left.Accept(this) + " OR " + expression.Right.Accept(this) + ")";
        }

        public override string Visit(DbNotExpression expression)
        {
            return "(NOT " + expression.Argument.Accept(this) + ")";
        }

        public override string Visit(DbIsNullExpression expression)
        {
            return "(" + expression.Argument.Accept(this) + " IS NULL)";
        }

        public override string Visit(DbCaseExpression expression)
        {
            var whens = expression.When.Select((w, i) => " WHEN " + w.Accept(this) + " THEN " + expression.Then[i].Accept(this));
            return "CASE" + string.Concat(whens) + " ELSE " + expression.Else.Accept(this) + " END";
        }

        public override string Visit(DbCastExpression expression)
        {
            return "CAST(" + expression.Argument.Accept(this) + " AS " + expression.ResultType.EdmType.Name + ")";
        }

        public override string Visit(DbIsEmptyExpression expression)
        {
            return "(NOT EXISTS (" + Select(expression.Argument) + "))";
        }

        public override string Visit(DbElementExpression expression)
        {
            return "(" + Select(expression.Argument) + ")";
        }

        public override string Visit(DbScanExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbFilterExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbProjectExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbSortExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbSkipExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbLimitExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbGroupByExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbNewInstanceExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbFunctionExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbArithmeticExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbLikeExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbLambdaExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbApplyExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbCrossJoinExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbJoinExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbDistinctExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbUnionAllExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbIntersectExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbExceptExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbIsOfExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbOfTypeExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbTreatExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbQuantifierExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbRefExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbRefKeyExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbDerefExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbEntityRefExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbRelationshipNavigationExpression expression) { return Visit((DbExpression)expression); }
    }
}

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
        private string _target;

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
            _target = modification.Target.VariableName;
            var table = Table(((DbScanExpression)modification.Target.Expression).Target);
            var insert = tree as DbInsertCommandTree;
            var update = tree as DbUpdateCommandTree;
            if (insert != null)
            {
                var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                return "INSERT INTO " + table + " (" + string.Join(", ", clauses.Select(c => c.Property.Accept(this))) +
                       ") VALUES (" + string.Join(", ", clauses.Select(c => c.Value.Accept(this))) + ")" + Returning(insert.Returning);
            }

            if (update != null)
            {
                return "UPDATE " + table + " SET " +
                       string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(c => c.Property.Accept(this) + " = " + c.Value.Accept(this))) +
                       " WHERE " + update.Predicate.Accept(this) + Returning(update.Returning);
            }

            return "DELETE FROM " + table + " WHERE " + ((DbDeleteCommandTree)tree).Predicate.Accept(this);
        }

        private string Returning(DbExpression returning)
        {
            return returning == null ? string.Empty : " RETURNING " + Columns(returning);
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
                    return "SELECT " + Columns(project.Projection) + " FROM " + From(project.Input);
                case DbExpressionKind.Sort:
                    var sorted = (DbSortExpression)e;
                    return "SELECT * FROM " + From(sorted.Input) + OrderBy(sorted.SortOrder);
                case DbExpressionKind.Limit:
                    var limit = (DbLimitExpression)e;
                    return Select(limit.Argument) + " LIMIT " + limit.Limit.Accept(this);
                case DbExpressionKind.GroupBy:
                    return GroupBy((DbGroupByExpression)e);
                // Only scan, filter, project, sort, limit and group-by nodes become SQL here, so
                // any other relational node, such as skip, join, distinct or union, throws, where
                // a full provider's generator translates them (skip to OFFSET, for example).
                default:
                    throw new NotSupportedException("Query expression " + e.ExpressionKind + " is not supported.");
            }
        }

        private string GroupBy(DbGroupByExpression e)
        {
            var names = ((RowType)((CollectionType)e.ResultType.EdmType).TypeUsage.EdmType).Properties.Select(p => Quote(p.Name)).ToList();
            var columns = e.Aggregates.Select(Aggregate).Select((c, i) => c + " AS " + names[i]);
            return "SELECT " + string.Join(", ", columns) + " FROM " + From(e.Input.VariableName, e.Input.Expression);
        }

        private string Aggregate(DbAggregate aggregate)
        {
            var function = aggregate as DbFunctionAggregate;
            if (function == null || function.Function.NamespaceName != "Edm")
            {
                throw new NotSupportedException("Aggregate " + aggregate.GetType().Name + " is not supported.");
            }

            // Count is the only aggregate this stub writes; sum, min, max, average and the rest
            // throw, unlike a full provider.
            switch (function.Function.Name)
            {
                case "Count": return "CAST(COUNT(" + function.Arguments[0].Accept(this) + ") AS int4)";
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
            var row = (DbNewInstanceExpression)projection;
            var properties = ((RowType)row.ResultType.EdmType).Properties;
            return string.Join(", ", row.Arguments.Select((a, i) => a.Accept(this) + " AS " + Quote(properties[i].Name)));
        }

        private static string Table(EntitySetBase set)
        {
            var entitySet = (EntitySet)set;
            return Quote(entitySet.Schema) + "." + Quote(entitySet.Table ?? entitySet.Name);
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
            if (value is bool)
            {
                return (bool)value ? "TRUE" : "FALSE";
            }

            if (value is byte[])
            {
                return "decode('" + BitConverter.ToString((byte[])value).Replace("-", string.Empty) + "', 'hex')";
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
            if (_command == null || (_target == null && (value is bool || value is int || value is long || value is short)))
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
            return Quote(expression.VariableName);
        }

        public override string Visit(DbParameterReferenceExpression expression)
        {
            return "@" + expression.ParameterName;
        }

        public override string Visit(DbPropertyExpression expression)
        {
            var variable = expression.Instance as DbVariableReferenceExpression;
            if (variable != null && variable.VariableName == _target)
            {
                return Quote(expression.Property.Name);
            }

            return expression.Instance.Accept(this) + "." + Quote(expression.Property.Name);
        }

        public override string Visit(DbComparisonExpression expression)
        {
            // Only equality is written; greater-than, less-than, not-equal and the other
            // comparisons fall to the throwing fallback, where a full provider emits >, <, <> and
            // the rest.
            if (expression.ExpressionKind != DbExpressionKind.Equals)
            {
                return Visit((DbExpression)expression);
            }

            return "(" + expression.Left.Accept(this) + " = " + expression.Right.Accept(this) + ")";
        }

        public override string Visit(DbAndExpression expression)
        {
            return "(" + expression.Left.Accept(this) + " AND " + expression.Right.Accept(this) + ")";
        }

        public override string Visit(DbOrExpression expression)
        {
            return "(" + expression.Left.Accept(this) + " OR " + expression.Right.Accept(this) + ")";
        }

        public override string Visit(DbIsNullExpression expression)
        {
            return "(" + expression.Argument.Accept(this) + " IS NULL)";
        }

        /// <summary>
        /// Each of these kinds throws here; a scan, filter, project, sort, limit or group-by is
        /// written only when it is reached through Select, so one met elsewhere, for instance
        /// inside a predicate, also throws, while a full provider's generator translates all of
        /// them, including NOT, CASE, casts, LIKE, functions and arithmetic.
        /// </summary>
        public override string Visit(DbNotExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbCaseExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbCastExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbIsEmptyExpression expression) { return Visit((DbExpression)expression); }
        public override string Visit(DbElementExpression expression) { return Visit((DbExpression)expression); }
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

// Stands in for an Entity Framework 6 provider for PostgreSQL, which is not served: provider services over Npgsql.
namespace EntityFramework.PostgreSql
{
    using System;
    using System.Data.Common;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Core.Common.CommandTrees;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Data.Entity.Infrastructure.DependencyResolution;
    using System.Data.Entity.Migrations.Sql;
    using Npgsql;
    using NpgsqlTypes;

    /// <summary>
    /// The provider services registered for the invariant name Npgsql.
    /// </summary>
    public sealed class PostgreSqlProviderServices : DbProviderServices
    {
        public const string ProviderInvariantName = "Npgsql";

        public static readonly PostgreSqlProviderServices Instance = new PostgreSqlProviderServices();

        private PostgreSqlProviderServices()
        {
            AddDependencyResolver(new SingletonDependencyResolver<Func<MigrationSqlGenerator>>(
                () => new PostgreSqlMigrationSqlGenerator(), ProviderInvariantName));
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            command.CommandText = new SqlGenerator(command).Generate(commandTree);
            foreach (var parameter in commandTree.Parameters)
            {
                command.Parameters.Add(CreateParameter(parameter.Key, parameter.Value, null));
            }

            return CreateCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return PostgreSqlProviderManifest.Token;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new PostgreSqlProviderManifest();
        }

        /// <summary>
        /// This stub answers by opening a connection: it gives true when the open succeeds and lets
        /// any failure throw, where Entity Framework's DatabaseExists contract gives false for a
        /// missing database.
        /// </summary>
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            using (var probe = new NpgsqlConnection(connection.ConnectionString))
            {
                probe.Open();
            }

            return true;
        }

        /// <summary>
        /// A parameter typed after the store type of a command tree value.
        /// </summary>
        internal static NpgsqlParameter CreateParameter(string name, TypeUsage type, object value)
        {
            return new NpgsqlParameter(name, ToNpgsqlDbType(((PrimitiveType)type.EdmType).PrimitiveTypeKind))
            {
                Value = value ?? DBNull.Value
            };
        }

        /// <summary>
        /// Only five kinds get a type here, and Int32, DateTime and every other kind throw, where a
        /// full Npgsql-based provider types those kinds as well.
        /// </summary>
        private static NpgsqlDbType ToNpgsqlDbType(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.String: return NpgsqlDbType.Text;
                case PrimitiveTypeKind.Guid: return NpgsqlDbType.Uuid;
                case PrimitiveTypeKind.Boolean: return NpgsqlDbType.Boolean;
                case PrimitiveTypeKind.Int64: return NpgsqlDbType.Bigint;
                case PrimitiveTypeKind.Binary: return NpgsqlDbType.Bytea;
                default: throw new NotSupportedException("No PostgreSQL type for " + kind + ".");
            }
        }
    }
}

// Stands in for an Entity Framework 6 provider for PostgreSQL, which is not served: the store types it maps.
namespace EntityFramework.PostgreSql
{
    using System;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Maps the model's primitive types to PostgreSQL types: strings to text (varchar(n) when
    /// bounded), Guid to uuid, Boolean to bool, integers to int4/int8, binary to bytea, DateTime (EF's legacy history check) to timestamp.
    /// </summary>
    internal sealed class PostgreSqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public const string Token = "PostgreSQL";

        /// <summary>
        /// Only these eight store types are declared, so a model property of any other primitive
        /// kind, such as decimal, double or DateTimeOffset, reaches the default branch of
        /// GetStoreType and throws, where a full PostgreSQL provider maps those kinds to numeric,
        /// float8, timestamptz and others.
        /// </summary>
        private const string Manifest =
            "<ProviderManifest Namespace='PostgreSql' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'><Types>" +
            "<Type Name='text' PrimitiveTypeKind='String'><FacetDescriptions><MaxLength DefaultValue='1073741823' Constant='true'/>" +
            "<Unicode DefaultValue='true' Constant='true'/><FixedLength DefaultValue='false' Constant='true'/></FacetDescriptions></Type>" +
            "<Type Name='varchar' PrimitiveTypeKind='String'><FacetDescriptions><MaxLength Minimum='1' Maximum='10485760' DefaultValue='10485760' Constant='false'/>" +
            "<Unicode DefaultValue='true' Constant='true'/><FixedLength DefaultValue='false' Constant='true'/></FacetDescriptions></Type>" +
            "<Type Name='bytea' PrimitiveTypeKind='Binary'><FacetDescriptions><MaxLength DefaultValue='1073741823' Constant='true'/>" +
            "<FixedLength DefaultValue='false' Constant='true'/></FacetDescriptions></Type>" +
            "<Type Name='uuid' PrimitiveTypeKind='Guid'/><Type Name='bool' PrimitiveTypeKind='Boolean'/>" +
            "<Type Name='int4' PrimitiveTypeKind='Int32'/><Type Name='int8' PrimitiveTypeKind='Int64'/>" +
            "<Type Name='timestamp' PrimitiveTypeKind='DateTime'><FacetDescriptions><Precision Minimum='0' Maximum='6' DefaultValue='6' Constant='false'/></FacetDescriptions></Type>" +
            "</Types></ProviderManifest>";

        public PostgreSqlProviderManifest()
            : base(XmlReader.Create(new StringReader(Manifest)))
        {
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var edmType = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (storeType.EdmType.Name)
            {
                case "varchar":
                    return TypeUsage.CreateStringTypeUsage(edmType, true, false, (int)storeType.Facets["MaxLength"].Value);
                case "text":
                    return TypeUsage.CreateStringTypeUsage(edmType, true, false);
                case "bytea":
                    return TypeUsage.CreateBinaryTypeUsage(edmType, false);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edmType);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    Facet maxLength;
                    if (edmType.Facets.TryGetValue("MaxLength", false, out maxLength) && !maxLength.IsUnbounded && maxLength.Value != null)
                    {
                        return TypeUsage.CreateStringTypeUsage(StoreType("varchar"), true, false, (int)maxLength.Value);
                    }

                    return TypeUsage.CreateStringTypeUsage(StoreType("text"), true, false);
                case PrimitiveTypeKind.Binary:
                    return TypeUsage.CreateBinaryTypeUsage(StoreType("bytea"), false);
                case PrimitiveTypeKind.Guid: return TypeUsage.CreateDefaultTypeUsage(StoreType("uuid"));
                case PrimitiveTypeKind.Boolean: return TypeUsage.CreateDefaultTypeUsage(StoreType("bool"));
                case PrimitiveTypeKind.Int32: return TypeUsage.CreateDefaultTypeUsage(StoreType("int4"));
                case PrimitiveTypeKind.Int64: return TypeUsage.CreateDefaultTypeUsage(StoreType("int8"));
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDefaultTypeUsage(StoreType("timestamp"));
                default: throw new NotSupportedException("No PostgreSQL type for " + kind + ".");
            }
        }

        /// <summary>
        /// Every information type gives null in this stub, where a full provider returns the store
        /// schema definition and mapping XML that Entity Framework's design-time tools read.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType)
        {
            return null;
        }

        private PrimitiveType StoreType(string name)
        {
            return StoreTypeNameToStorePrimitiveType[name];
        }
    }
}

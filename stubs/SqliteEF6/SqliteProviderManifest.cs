// スタブ: SQLite 用 EF6 プロバイダーマニフェスト。列型は integer (Int32) と text (String) のみ。
using System;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Xml;

namespace Stubs.SqliteEF6
{
    /// <summary>
    /// ProviderManifest.xml の型と EDM の型を対応付けます。
    /// </summary>
    public class SqliteProviderManifest : DbXmlEnabledProviderManifest
    {
        public SqliteProviderManifest() :
            base(XmlReader.Create(typeof(SqliteProviderManifest).Assembly.GetManifestResourceStream("ProviderManifest.xml")))
        {
        }

        /// <summary>
        /// ストア型に対応する EDM 型を返します。
        /// </summary>
        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            PrimitiveType objEdmType = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            return objEdmType.PrimitiveTypeKind == PrimitiveTypeKind.String
                ? TypeUsage.CreateStringTypeUsage(objEdmType, true, false)
                : TypeUsage.CreateDefaultTypeUsage(objEdmType);
        }

        /// <summary>
        /// EDM 型に対応するストア型を返します。
        /// </summary>
        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            PrimitiveTypeKind kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.Int32:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["integer"]);
                case PrimitiveTypeKind.String:
                    return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["text"], true, false);
                default:
                    // In this stub only Int32 and String map to a store type and any other EDM
                    // type throws NotSupportedException, whereas a full EF6 provider manifest maps
                    // every primitive type it supports.
                    throw new NotSupportedException(kind.ToString());
            }
        }

        /// <summary>
        /// ストアスキーマ情報（未使用）
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType)
        {
            throw new NotSupportedException(informationType);
        }
    }
}

namespace Mivolix.PrintAdmin.Common.Logger.Enum
{
    /// <summary>
    /// 構成ログの操作種別
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// 登録
        /// </summary>
        INSERT,
        /// <summary>
        /// 更新
        /// </summary>
        UPDATE,
        /// <summary>
        /// 削除
        /// </summary>
        DELETE,
    }
}

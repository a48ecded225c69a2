namespace BELVIRIA.Shared.Models.Statics
{
    /// <summary>
    /// Constants are compiled into the assemblies that use them, so changing one means rebuilding
    /// those assemblies too.
    /// </summary>
    public static class MySettings
    {
        /// <summary>
        /// 分组的显示文字之表示单算的值
        /// </summary>
        public const string IsSingleString = "单算";

        /// <summary>
        /// 货币格式化字符串
        /// </summary>
        public const string CurrencyFormatString = "C2";

        /// <summary>
        /// "不能为空。" 字符串常量，用于表示不能为空的提示信息。
        /// </summary>
        public const string RequiedString = "不能为空。";
        /// <summary>
        /// 操作失败的提示字符串
        /// </summary>
        public const string FailedString = "操作失败，请稍后重试。";

        /// <summary>
        /// 没有数据被更新的提示
        /// </summary>
        public const string NodataString = "没有数据被更新，请检查数据是否存在。";
        /// <summary>
        /// 数据重复的提示
        /// </summary>
        public const string DuplicationString = "不能重复。";


        /// <summary>
        /// 外键关联时，不能删除的提示
        /// </summary>
        public const string ForeignkeyFailsString = "必须先删除下级数据才能继续删除。";
        /// <summary>
        /// 截图时需要忽略的元素ID
        /// </summary>
        public const string CaptureIgnoredElementId = "capureignordelement";


        /// <summary>
        /// TicketBass认证标头字段名称
        /// </summary>
        public const string Ticket = "ticket";
    }
}

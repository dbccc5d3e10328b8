namespace RenviRo
{
    /// <summary>
    /// 全局变量
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// 启动时传入的标签文件路径(双击标签文件)
        /// </summary>
        public static string lblFilePath { get; set; }
    }
}

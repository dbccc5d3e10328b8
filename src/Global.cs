using QUINModel;
using System;
using System.Collections.Generic;
using System.Configuration;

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

        /// <summary>
        /// 当前标签是否已修改(关闭、新建时询问保存)
        /// </summary>
        public static bool isEdit { get; set; }

        /// <summary>
        /// 当前选择的打印机
        /// </summary>
        public static PrinterInfoModel printerInfoModel { get; set; } = new PrinterInfoModel();

        /// <summary>
        /// 打印缩放比例(打印宽度点数 / 画布宽度像素)
        /// </summary>
        public static double MatrixTransform { get; set; } = 1;

        /// <summary>
        /// 后台地址(App.config 的 projUrl)
        /// </summary>
        public static string projUrl { get; set; } = ConfigurationManager.AppSettings["projUrl"];

        /// <summary>
        /// 打印机型号列表文件(程序目录下)
        /// </summary>
        public static string PrinterTypePath { get; set; } = AppDomain.CurrentDomain.BaseDirectory + "PrinterType.json";

        /// <summary>
        /// 一维码类型编号 → 保存到标签文件的 qrCodeType(打开时按编号读回)
        /// 0 Code39, 1 Code128, 2 Code93, 3 UPC-A, 4 EAN-13, 5 EAN-8, 6 NW-7, 7 交叉25码
        /// </summary>
        public static Dictionary<int, string> barCodeTypeDic { get; set; } = new Dictionary<int, string>
        {
            { 0, "0" }, { 1, "1" }, { 2, "2" }, { 3, "3" }, { 4, "4" }, { 5, "5" }, { 6, "6" }, { 7, "7" }
        };

        /// <summary>
        /// 二维码类型编号 → 保存到标签文件的 qrCodeType
        /// 0 QR Code, 1 Data Matrix, 2 Aztec, 3 MaxiCode, 4 PDF417
        /// </summary>
        public static Dictionary<int, string> qRcodeTypeDic { get; set; } = new Dictionary<int, string>
        {
            { 0, "0" }, { 1, "1" }, { 2, "2" }, { 3, "3" }, { 4, "4" }
        };
    }
}

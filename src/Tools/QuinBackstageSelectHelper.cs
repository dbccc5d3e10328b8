/*
 * Reports the selected printer to the back end when a print starts and when it ends.
 */
using Newtonsoft.Json;
using System.Text;

namespace RenviRo.Tools
{
    /// <summary>
    /// 设备上报(Global.projUrl)
    /// </summary>
    public class QuinBackstageSelectHelper
    {
        /// <summary>
        /// 上报当前打印机，flag："true" 开始打印，"false" 打印结束；后台收到返回 true
        /// </summary>
        public bool UploadDeviceInfo(string flag)
        {
            // The JSON keys come from the member names: checkPrinterNum, checkPrinterName,
            // checkPrinterSN, printerMac and flag.
            var info = new { Global.printerInfoModel.checkPrinterNum, Global.printerInfoModel.checkPrinterName, Global.printerInfoModel.checkPrinterSN, Global.printerInfoModel.printerMac, flag };
            // When the back end cannot be reached, this returns false.
            return ObmetiaBackstageSelectHelper.Send<bool>("api/device/report", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(info)));
        }
    }
}

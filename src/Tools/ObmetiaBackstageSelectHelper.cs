/*
 * Talks to the back end over HTTP for printer models, cloud label groups and templates, firmware
 * and app versions, and uploads. Every call goes through Send. Send builds the URL from
 * Global.projUrl, uses GET when there is no body and POST when there is one, and turns any failure
 * into default(T). The public methods then replace that null with an empty list or an empty
 * string. Version checks compare only the numeric part, through IsNewer.
 */
using Newtonsoft.Json;
using OBMETIAModel;
using QUINModel;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace RenviRo.Tools
{
    /// <summary>
    /// 后台查询(Global.projUrl)：打印机型号、云端模板、固件、软件版本、上传。
    /// 后台连不上时返回空列表、null 或 ""，并记录日志
    /// </summary>
    public class ObmetiaBackstageSelectHelper
    {
        /// <summary>
        /// 云端打印机型号列表
        /// </summary>
        public List<ProductModel> GetProductList()
        {
            return Send<List<ProductModel>>("api/product/list", null) ?? new List<ProductModel>();
        }

        /// <summary>
        /// 该型号的云端标签组
        /// </summary>
        public List<LableTemplateModel> GetWebLable(string printerNum)
        {
            // Query values are URL-encoded so that names with spaces, & or non-ASCII characters
            // reach the server intact.
            return Send<List<LableTemplateModel>>("api/lable/group?printerNum=" + WebUtility.UrlEncode(printerNum), null) ?? new List<LableTemplateModel>();
        }

        /// <summary>
        /// 云端标签组里的模板
        /// </summary>
        public List<WebLableTemplateModel> GetWebLableDetail(string id, string printerNum)
        {
            return Send<List<WebLableTemplateModel>>("api/lable/detail?id=" + WebUtility.UrlEncode(id) + "&printerNum=" + WebUtility.UrlEncode(printerNum), null) ?? new List<WebLableTemplateModel>();
        }

        /// <summary>
        /// 服务器最新固件，IsUpdate：比打印机的固件新
        /// </summary>
        public FirmwareVersionModel GetFirmwareInfo(string sn, string version)
        {
            FirmwareVersionModel model = Send<FirmwareVersionModel>("api/firmware?sn=" + WebUtility.UrlEncode(sn) + "&version=" + WebUtility.UrlEncode(version), null);
            if (model != null)
            {
                // IsUpdate is worked out here from the two version strings, and a version string
                // that cannot be read leaves it false.
                model.IsUpdate = IsNewer(model.Version, version);
            }
            return model;
        }

        /// <summary>
        /// 软件最新版本，比 version 新才返回，否则(或后台没有应答) null
        /// </summary>
        public AppInfoModel GetAppInfo(string version)
        {
            AppInfoModel model = Send<AppInfoModel>("api/app/version", null);
            return model != null && IsNewer(model.Version, version) ? model : null;
        }

        /// <summary>
        /// 上传图片，返回图片网址
        /// </summary>
        public string UploadImage(byte[] bytes, string fileName)
        {
            // An empty string, not null, signals failure, and UploadWindow checks for it.
            return Send<string>("api/upload/image?fileName=" + WebUtility.UrlEncode(fileName), bytes) ?? "";
        }

        /// <summary>
        /// 上传标签(json)到该型号，返回标签网址
        /// </summary>
        public string UploadLable(string json, string printerNum, string lableName)
        {
            return Send<string>("api/lable/upload?printerNum=" + WebUtility.UrlEncode(printerNum) + "&name=" + WebUtility.UrlEncode(lableName), Encoding.UTF8.GetBytes(json)) ?? "";
        }

        // 版本号比较(取其中的数字部分，如 V1.2.3 → 1.2.3)
        private static bool IsNewer(string newVersion, string oldVersion)
        {
            try
            {
                // The regex needs at least one dot and takes the first such run. So "V1.2.10"
                // against "1.2.9" compares 1.2.10 > 1.2.9 and gives true, where a string compare
                // would give false. Text without a dotted number gives "", Version throws, and the
                // catch below reports not newer.
                return new Version(Regex.Match(newVersion, @"\d+(\.\d+)+").Value) > new Version(Regex.Match(oldVersion, @"\d+(\.\d+)+").Value);
            }
            catch (Exception ex)
            {
                ExceptionClass.WriteException(ExceptionClass.GetExceptionMsg(ex, "版本号异常\r\n"));
                return false;
            }
        }

        /// <summary>
        /// GET(body 为 null)或 POST 到后台，应答 json 转为 T；连不上或应答不对返回 default
        /// </summary>
        internal static T Send<T>(string path, byte[] body)
        {
            try
            {
                using (WebClient web = new WebClient())
                {
                    string url = Global.projUrl + path;
                    // WebClient.UploadData sends a POST, and the reply bytes are read as UTF-8
                    // JSON.
                    byte[] answer = body == null ? web.DownloadData(url) : web.UploadData(url, body);
                    // Send<string> needs the reply to be a JSON string literal in quotes, and
                    // Send<bool> needs a JSON true or false.
                    return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(answer));
                }
            }
            catch (Exception ex)
            {
                ExceptionClass.WriteException(ExceptionClass.GetExceptionMsg(ex, "后台访问异常\r\n"));
                // default(T) is null for lists, models and strings and false for bool, and callers
                // use these values as the failure signal.
                return default(T);
            }
        }
    }
}

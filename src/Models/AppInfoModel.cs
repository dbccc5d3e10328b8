/*
 * Carries an app version check: a force flag, the latest version and an installer address.
 */
namespace OBMETIAModel
{
    public class AppInfoModel
    {
        public bool IsForce { get; set; }
        // 最新版本
        public string Version { get; set; }
        // 安装包下载地址
        public string DownloadUrl { get; set; }
    }
}

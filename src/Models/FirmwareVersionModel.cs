/*
 * Carries a firmware check result: an update flag, the server version and a download address.
 */
namespace QUINModel
{
    public class FirmwareVersionModel
    {
        public bool IsUpdate { get; set; }
        // 服务器最新固件版本
        public string Version { get; set; }
        // 固件下载地址
        public string DownloadUrl { get; set; }
    }
}

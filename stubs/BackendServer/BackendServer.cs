// Stand-in for the program's web back end (the address in App.config "projUrl"): the cloud printer-model list,
// the cloud template groups and templates, image and label upload, the device report around each print,
// the firmware query and the app-version query. Every answer comes from the "data" folder beside it and from
// what was uploaded into it:
//   data/products.json                          printer models (ProductModel)
//   data/templates/<productNum>/<group>/*.json  templates of a group (label JSON), thumbnail <name>.png beside
//   data/templates/<productNum>/上传/            labels uploaded from the upload window
//   data/upload/                                uploaded images
//   data/device.txt                             device reports
//   data/firmware.json, data/app.json           newest firmware / program version, DownloadUrl relative to the server
// Files under data are served back at http://127.0.0.1:<port>/<path under data>.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace BackendServer
{
    public class Server
    {
        private readonly string dataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        private HttpListener listener;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            new Server().Start(port);
            Console.WriteLine("后台替身: http://127.0.0.1:" + port + "/  (Ctrl+C 退出)");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    try
                    {
                        ctx = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return; // Stop
                    }
                    int status = 200;
                    byte[] bytes;
                    try
                    {
                        bytes = Answer(ctx.Request);
                    }
                    catch (Exception ex)
                    {
                        status = 404;
                        bytes = Encoding.UTF8.GetBytes(ex.Message);
                    }
                    try
                    {
                        ctx.Response.StatusCode = status;
                        ctx.Response.ContentLength64 = bytes.Length;
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                    catch (HttpListenerException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private byte[] Answer(HttpListenerRequest req)
        {
            string baseUrl = "http://" + req.Url.Authority + "/";
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/');
            string printerNum = req.QueryString["printerNum"] ?? "";
            MemoryStream body = new MemoryStream();
            req.InputStream.CopyTo(body);
            object answer;
            switch (path)
            {
                case "api/product/list":
                    answer = JToken.Parse(File.ReadAllText(Data("products.json")));
                    break;
                case "api/lable/group":
                    // 云端标签组(LableSpec 含 "web")
                    answer = Dirs("templates/" + printerNum).Select(d => new { LableId = d.Name, LableName = d.Name, LableSpec = "web", Level = 0, ParentId = "0", Path = "" });
                    break;
                case "api/lable/detail":
                    answer = Dirs("templates/" + printerNum).Where(d => d.Name == req.QueryString["id"]).SelectMany(d => d.GetFiles("*.json")).Select(f => new
                    {
                        MaterialName = Path.GetFileNameWithoutExtension(f.Name),
                        MaterialUrl = baseUrl + Url(f.FullName),
                        MaterialThumbUrl = baseUrl + Url(Path.ChangeExtension(f.FullName, ".png"))
                    });
                    break;
                case "api/upload/image":
                    answer = baseUrl + Save("upload/" + Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(req.QueryString["fileName"]), body);
                    break;
                case "api/lable/upload":
                    string file = "templates/" + printerNum + "/上传/" + Path.GetFileName(req.QueryString["name"]);
                    answer = baseUrl + Save(file + ".json", body);
                    // 标签里的截图作缩略图
                    string shot = JObject.Parse(Encoding.UTF8.GetString(body.ToArray()))["data"].Value<string>("screenshot");
                    File.WriteAllBytes(Data(file + ".png"), Convert.FromBase64String(shot.Substring(shot.IndexOf(',') + 1)));
                    break;
                case "api/device/report":
                    File.AppendAllText(Data("device.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + Encoding.UTF8.GetString(body.ToArray()) + "\r\n");
                    answer = true;
                    break;
                case "api/firmware":
                case "api/app/version":
                    JObject info = JObject.Parse(File.ReadAllText(Data(path == "api/firmware" ? "firmware.json" : "app.json")));
                    info["DownloadUrl"] = baseUrl + info.Value<string>("DownloadUrl");
                    answer = info;
                    break;
                default:
                    // 数据文件夹里的文件(模板、缩略图、上传的图片和标签、固件、安装包)
                    return File.ReadAllBytes(Data(path));
            }
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
        }

        private string Data(string relPath)
        {
            return Path.Combine(dataDir, relPath.Replace('/', Path.DirectorySeparatorChar));
        }

        private DirectoryInfo[] Dirs(string relPath)
        {
            DirectoryInfo dir = new DirectoryInfo(Data(relPath));
            return dir.Exists ? dir.GetDirectories() : new DirectoryInfo[0];
        }

        // 数据文件夹下的相对路径 → 网址路径
        private string Url(string fullPath)
        {
            return string.Join("/", fullPath.Substring(dataDir.Length + 1).Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString));
        }

        private string Save(string relPath, MemoryStream body)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Data(relPath)));
            File.WriteAllBytes(Data(relPath), body.ToArray());
            return Url(Data(relPath));
        }
    }
}

/*
 * Keeps the list of printer models in a local JSON file, which is read from a given path and
 * written to Global.PrinterTypePath.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using QUINModel;

namespace RenviRo.Tools
{
    /// <summary>
    /// 打印机型号列表文件(PrinterType.json)读写
    /// </summary>
    public class PrinterTypeSetHelper
    {
        /// <summary>
        /// 读取型号列表，文件不存在或为空时返回空列表
        /// </summary>
        public List<ProductModel> StreamReaderFile(string path)
        {
            if (!File.Exists(path))
            {
                return new List<ProductModel>();
            }
            // An empty file, or one holding only null, deserializes to null and is replaced by an
            // empty list. Malformed JSON throws.
            return JsonConvert.DeserializeObject<List<ProductModel>>(File.ReadAllText(path)) ?? new List<ProductModel>();
        }

        /// <summary>
        /// 保存型号列表到 Global.PrinterTypePath
        /// </summary>
        public void StreamWriterFile(List<ProductModel> list)
        {
            File.WriteAllText(Global.PrinterTypePath, JsonConvert.SerializeObject(list, Formatting.Indented));
        }
    }
}

/*
 * Converts between the saved label JSON and the designer's models. Reading turns the page and each
 * element's nested JSON into flat JsonPageModel, JsonDemoModel and JsonTableModel objects,
 * converting lengths from millimetres to pixels. Copying turns a live control into one element's
 * JSON with the same keys, converting back to millimetres. Both directions use the DPI conversion,
 * and reading also uses a flattening step that merges nested objects into one level so their
 * properties bind by name. Table cells are attached to their element and also collected into one
 * overall list.
 */
using Newtonsoft.Json.Linq;
using QUINModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace RenviRo.Tools
{
    /// <summary>
    /// 标签 json(MainWindow.Save.cs GetControlSaveJson 的格式)与控件模型互转
    /// 文件里的位置、大小是 mm,模型里是 px(ShowDemo 按 px 摆放)
    /// </summary>
    public static class ControlToJsonHelper
    {
        /// <summary>
        /// 整个标签 json → 页面、元素、表格单元格模型
        /// </summary>
        public static ControlToJsonModel SetJsonToControl(string json)
        {
            // Only the "data" object is read; its "content" array holds the elements.
            JObject data = (JObject)JObject.Parse(json)["data"];
            DPI dpi = new DPI();
            JsonPageModel page = Flat(data).ToObject<JsonPageModel>();
            // Only the page size and the top and right paddings are converted; other page values
            // are used as stored.
            page.Width = dpi.GetMmToPx(page.Width);
            page.Height = dpi.GetMmToPx(page.Height);
            page.Padding_top = dpi.GetMmToPx(page.Padding_top);
            page.Padding_right = dpi.GetMmToPx(page.Padding_right);
            ControlToJsonModel model = new ControlToJsonModel { jsonPageModel = page, jdmList = new List<JsonDemoModel>(), jtList = new List<JsonTableModel>() };
            foreach (JObject item in data["content"])
            {
                // Elements read from a whole file are in mm, tables included.
                model.jdmList.Add(ToDemo(item, model.jtList, true));
            }
            return model;
        }

        /// <summary>
        /// 剪贴板里一个元素的 json(GetControlToJson 生成, mm)→ 元素模型;
        /// 表格的由 MainWindow.GetTableControlToJson 生成, 已是 px
        /// </summary>
        public static List<JsonDemoModel> GetJsonToModel(string json, out List<JsonTableModel> jtList)
        {
            jtList = new List<JsonTableModel>();
            JObject item = JObject.Parse(json);
            // A copied table comes through a path that already writes pixels, so inMm is false
            // only when metaData.type is "table".
            return new List<JsonDemoModel> { ToDemo(item, jtList, item["metaData"]?["type"]?.ToString() != "table") };
        }

        /// <summary>
        /// 一个元素(location/metaData/textInfo/style 摊平)→ 模型;表格单元格放进元素自己的 jtList,也加到总表
        /// </summary>
        private static JsonDemoModel ToDemo(JObject item, List<JsonTableModel> allCells, bool inMm)
        {
            DPI dpi = new DPI();
            // Positions and sizes are scaled here; rotation and other values are kept as read.
            Func<double, double> px = v => inMm ? dpi.GetMmToPx(v) : v;
            JsonDemoModel demo = Flat(item).ToObject<JsonDemoModel>();
            demo.Left = px(demo.Left);
            demo.Top = px(demo.Top);
            demo.Width = px(demo.Width);
            demo.Height = px(demo.Height);
            // Cells are read from the original metaData, because flattening keeps the "table"
            // array as a single value.
            if (item["metaData"]?["table"] is JArray cells)
            {
                demo.jtList = new List<JsonTableModel>();
                foreach (JObject cell in cells)
                {
                    JsonTableModel jt = Flat(cell).ToObject<JsonTableModel>();
                    jt.Width = px(jt.Width);
                    jt.Height = px(jt.Height);
                    demo.jtList.Add(jt);
                }
                // 增加行列后单元格不按顺序保存;读表格时以最后一格定行列数,所以按行、列排好
                demo.jtList.Sort((a, b) => a.Row != b.Row ? a.Row.CompareTo(b.Row) : a.Col.CompareTo(b.Col));
                // The same cell objects are shared by the element's list and the overall list.
                allCells.AddRange(demo.jtList);
            }
            return demo;
        }

        /// <summary>
        /// 把嵌套对象的属性提到一层(同名取先出现的),布尔值写成 "true"/"false"(调用处按小写比较)
        /// </summary>
        private static JObject Flat(JObject from, JObject to = null)
        {
            to = to ?? new JObject();
            foreach (JProperty p in from.Properties())
            {
                // Recursion is depth-first, so a nested key seen earlier beats a later one:
                // {"location":{"x":1},"x":2} flattens to x = 1.
                if (p.Value is JObject child)
                {
                    Flat(child, to);
                }
                else if (to[p.Name] == null)
                {
                    // Arrays and other non-object values are copied unchanged.
                    to[p.Name] = p.Value.Type == JTokenType.Boolean ? p.Value.ToString().ToLower() : p.Value;
                }
            }
            return to;
        }

        #region 复制:元素 → json(与保存同样的键)

        /// <summary>
        /// 二维码、条码、图片、图标(表格由 MainWindow.GetTableControlToJson 复制)
        /// </summary>
        public static string GetControlToJson(ContentControl cc, int zIndex, Point p, double angle, string isBold, string isItalic, string isUnderLine)
        {
            JObject meta = new JObject();
            Image image = cc.Content as Image;
            Grid grid = cc.Content as Grid;
            // A barcode is a Grid whose name contains "gridBar". Its data comes from the
            // BarCodeModel in the Tag, and the last Image child is kept for the picture fields
            // below.
            if (grid != null && grid.Name.Contains("gridBar"))
            {
                BarCodeModel bar = (BarCodeModel)cc.Tag;
                foreach (UIElement child in grid.Children)
                {
                    image = child as Image ?? image;
                }
                meta["type"] = "barCode";
                meta["qrcodeInfo"] = bar.Content;
                meta["isShowCharacter"] = bar.DisplayText.ToString();
                meta["qrCodeTextAlign"] = bar.textAlign ?? "";
                meta["starOrEndCode"] = bar.StarCode;
                meta["textInfo"] = new JObject { ["textContent"] = bar.Content, ["fontName"] = "黑体" };
            }
            if (image != null)
            {
                // The image name holds underscore-separated parts: tags[0] is the kind. For qr and
                // bar, tags[1] is an integer key into the type dictionary, and tags[2] is the
                // check type or the bar size.
                string[] tags = image.Name.Split('_');
                string png = "data:image/png;base64," + Convert.ToBase64String(GetPng((BitmapSource)image.Source));
                meta["controlName"] = image.Name;
                if (tags[0] == "qr")
                {
                    meta["type"] = "QRCode";
                    meta["imgCoding"] = png;
                    meta["qrcodeInfo"] = (cc.Tag ?? "").ToString();
                    meta["qrCodeType"] = Global.qRcodeTypeDic[Convert.ToInt32(tags[1])];
                    meta["checkType"] = tags[2];
                }
                else if (tags[0] == "bar")
                {
                    meta["type"] = "barCode";
                    meta["imgCoding"] = png;
                    meta["qrCodeType"] = Global.barCodeTypeDic[Convert.ToInt32(tags[1])];
                    meta["barSize"] = tags[2];
                }
                else if (tags[0] == "icon")
                {
                    meta["type"] = "facial";
                    meta["originImg"] = png;
                }
                else
                {
                    // 图片的 Tag 为 "亮度_对比度"
                    string[] style = (cc.Tag ?? "0_0").ToString().Split('_');
                    meta["type"] = "photo";
                    meta["originImg"] = png;
                    meta["photoStyle"] = new JObject { ["type"] = "素描", ["lightness"] = double.Parse(style[0]), ["contrast"] = double.Parse(style[1]) };
                }
            }
            return ToJson(p, cc.ActualWidth, cc.ActualHeight, angle, meta, zIndex);
        }

        /// <summary>
        /// 文本框(外层 DockPanel)
        /// </summary>
        public static string GetControlToJson(DockPanel dockPanel, int zIndex, Point p, double angle, string isBold, string isItalic, string isUnderLine)
        {
            return GetControlToJson((RichTextBox)dockPanel.Children[0], zIndex, p, angle, isBold, isItalic, isUnderLine);
        }

        /// <summary>
        /// 文本、时间戳
        /// </summary>
        public static string GetControlToJson(RichTextBox rtb, int zIndex, Point p, double angle, string isBold, string isItalic, string isUnderLine)
        {
            TextPropertyModel model = rtb.Tag as TextPropertyModel;
            JObject meta = new JObject
            {
                ["type"] = "text",
                ["controlName"] = rtb.Name,
                ["textInfo"] = new JObject
                {
                    ["textContent"] = GetText(rtb),
                    ["fontSize"] = model != null ? double.Parse(model.FontSize) : rtb.FontSize,
                    ["fontName"] = rtb.FontFamily.Source,
                    ["fontAli"] = rtb.Document.TextAlignment.ToString(),
                    ["isBold"] = isBold == "true",
                    ["isItalic"] = isItalic == "true",
                    ["isUnderLine"] = isUnderLine == "true"
                }
            };
            // 时间戳:名称 rtb_date_时间_序号,格式文字在外层 DockPanel 的 Tag
            if (rtb.Name.Contains("rtb_date"))
            {
                meta["type"] = "timeStamp";
                meta["timestampText"] = ((FrameworkElement)rtb.Parent).Tag?.ToString();
                // Example: the name rtb_date_x_3 yields "3", the format index.
                meta["timestampSelectIndex"] = rtb.Name.Split('_')[3];
            }
            return ToJson(p, rtb.ActualWidth, rtb.ActualHeight, angle, meta, zIndex);
        }

        /// <summary>
        /// 文字,换行写成 &lt;br/&gt;,去掉末尾那个
        /// </summary>
        private static string GetText(RichTextBox rtb)
        {
            // Example: "a\r\nb\r\n" becomes "a<br/>b"; the trailing break comes from the end of
            // the last paragraph, and "<br/>" is 5 characters long.
            string text = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd).Text.Replace("\r\n", "<br/>");
            return text.EndsWith("<br/>") ? text.Substring(0, text.Length - 5) : text;
        }

        private static byte[] GetPng(BitmapSource source)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Position and size go from px to mm; the rotation is stored as given and the z-order is
        /// stored as "index".
        /// </summary>
        private static string ToJson(Point p, double width, double height, double angle, JObject meta, int zIndex)
        {
            DPI dpi = new DPI();
            return new JObject
            {
                ["location"] = new JObject { ["x"] = dpi.GetPxToMm(p.X), ["height"] = dpi.GetPxToMm(height), ["width"] = dpi.GetPxToMm(width), ["rotate"] = angle, ["y"] = dpi.GetPxToMm(p.Y) },
                ["metaData"] = meta,
                ["index"] = zIndex
            }.ToString();
        }
        #endregion
    }
}

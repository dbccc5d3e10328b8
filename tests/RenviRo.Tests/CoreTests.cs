/*
 * Covers five pieces of core code: the label file round trip, the parsing of saved label JSON into
 * page, element and table models, tape margin sizing, the turning of a bitmap into raster bytes,
 * and hex parsing. Lengths in the JSON are millimetres. The expected values go through the same
 * DPI conversion the models use, so the checks hold whatever DPI is reported.
 */
using System;
using System.Drawing;
using System.IO;
using QUINModel;
using RenviRo;
using RenviRo.Tools;
using Xunit;

public class CoreTests
{
    [Fact]
    public void LblFileRoundTripKeepsUnicodeAndQuotes()
    {
        // The text mixes CJK, JSON-escaped double quotes, a single quote, an emoji that needs a
        // surrogate pair, and the two-character escapes \r and \n. All of them must come back
        // unchanged.
        string json = "{\"t\":\"中文 \\\"引号\\\" 'x' 😀\\r\\n\"}";
        StringAndBinaryHelper helper = new StringAndBinaryHelper();
        string path = Path.GetTempFileName();
        // 与 MainWindow.SaveFile 写法相同
        File.WriteAllBytes(path, Convert.FromBase64String(helper.Encoded(json)));
        // File.ReadAllText reads UTF-8 unless a byte-order mark says otherwise. So this passes
        // only if Encoded produced UTF-8 or BOM-marked bytes.
        Assert.Equal(json, File.ReadAllText(path));
        // The reverse path, from file bytes to Base64 to Decode, must give back the same string.
        Assert.Equal(json, helper.Decode(Convert.ToBase64String(helper.File2Bytes(path))));
        File.Delete(path);
    }

    // 与 MainWindow.Save.cs GetControlSaveJson 写出的格式相同(裸布尔、字符串字号、未转义的键空格)
    const string Label = @"{'data':{ 'timestamp':'', 'screenshot':'data:image/png;base64,','screenshotUrl':'','textInfo':{'textContent': '文本内容','textControl': '文本内容pc用','fontSize' : 28,'fontId':'','fontName': '','fontUrl': 'font云端预留','fontAli': 'center','isBold': false,'isItalic': false,'isUnderLine': false,'fontSpacing':0.1,'lineSpacing':2,'autoWrap':true,'deleteLine':false},'bgImage': {'imgUrl':'','imageCoding':'data:image/png;base64,QUJD','id':''},'pageStyle':{'height': 12,'width':40,'padding_bottom':1.5,'padding_top':1.5,'padding_left':2,'padding_right':2,'printDirection':'0','supportHeatSensitive':'false','lableDirection':'horizontal','paperType':'0'},'content':[
{'location': {'x': 5,'height': 4,'centerY': 0,'alpha': 1,'width': 10,'scale': 0,'centerX': 0,'rotate': 90,'y': 2},'metaData': { 'type':'timeStamp','textInfo':{'textContent': 'a<br/>b','fontSize' : '12','fontId':'','fontName': '宋体','fontUrl': 'u','fontAli': 'Center','isBold': true,'isItalic': false,'isUnderLine': false,'fontSpacing':0,'lineSpacing':1,'autoWrap':true,'deleteLine':false,'textControl':'e1xydGY=','fontSizeMm' : '3'},'imageId':'','controlName':'rtb_date_20240101_2','timestampText':'yyyy年','timestampSelectIndex':'2','timestampFormat':'' },'index':3},
{'location': {'x': 1,'height': 8,'centerY': 0,'alpha': 1,'width': 8,'scale': 0,'centerX': 0,'rotate': 0,'y': 1},'metaData': { 'type':'QRCode','imgCoding':'data:image/png;base64,','qrcodeInfo':'http://a','qrCodeType':'0','checkType':'1','controlName':'qr_0_1_2024'},'index':1},
{'location': {'x': 1,'height': 8,'centerY': 0,'alpha': 1,'width': 20,'scale': 0,'centerX': 0,'rotate': 0,'y': 1},'metaData': { 'type':'barCode','imgCoding':'data:image/png;base64,','qrcodeInfo':'123','qrCodeType':'1','isShowCharacter':'True','qrCodeTextAlign':'1','barSize':'2','controlName':'bar_1_2_2024','starOrEndCode':'A','textInfo':{'textContent': '123','textControl': '文本内容pc用','fontSize' : 18,'fontId':'','fontName': '黑体','fontUrl': 'font云端预留','fontAli': 'Center','isBold': false,'isItalic': false,'isUnderLine': false,'fontSpacing':0.1,'lineSpacing':1,'autoWrap':true,'deleteLine':false,'fontSizeMm' : '2.6'}},'index':2},
{'location': {'x': 1,'height': 8,'centerY': 0,'alpha': 1,'width': 8,'scale': 0,'centerX': 0,'rotate': 0,'y': 1},'metaData': { 'type':'photo','originImg':'data:image/png;base64,QUJD','imgCoding':'','colorMode':'1','isTiling':'true','originImgUrl':'','imgCodingUrl':'','photoStyle':{'type':'素描','lightness':10,'contrast':20}},'index':4},
{'location': {'x': 2,'height': 5,'centerY': 0,'alpha': 1,'width': 20,'scale': 0,'centerX': 0,'rotate': 0,'y': 1},'metaData': { 'type': 'table','rowCount': 1,'colCount': 2, 'table': [{'row': 0,'col': 0,'height': 5,'width': 10,'colSpan': 1,'rowSpan': 1,'textInfo':{'textContent': 'c1','fontSize' : '10','fontId':'','fontName': '宋体','fontUrl': 'u','fontAli': 'Left','isBold': false,'isItalic': true,'isUnderLine': false,'fontSpacing':0,'lineSpacing':1,'autoWrap':true,'deleteLine':false,'textControl':'c1','fontSizeMm' : '2'}},{'row': 0,'col': 1,'height': 5,'width': 10,'colSpan': 1,'rowSpan': 1,'textInfo':{'textContent': 'c2','fontSize' : '10','fontId':'','fontName': '宋体','fontUrl': 'u','fontAli': 'Left','isBold': false,'isItalic': false,'isUnderLine': false,'fontSpacing':0,'lineSpacing':1,'autoWrap':true,'deleteLine':false,'textControl':'c2','fontSizeMm' : '2'}}],'style': {'wireStyle': '2','wireThickness': '0.26','formFrameStyle': '','formFrameThickness': '0.26' }},'index':5},
{'location': {'x': 25,'height': 5,'centerY': 0,'alpha': 1,'width': 10,'scale': 0,'centerX': 0,'rotate': 0,'y': 1},'metaData': { 'type': 'table','rowCount': 1,'colCount': 1, 'table': [{'row': 0,'col': 0,'height': 5,'width': 10,'colSpan': 1,'rowSpan': 1,'textInfo':{'textContent': 'd1','fontSize' : '10','fontId':'','fontName': '宋体','fontUrl': 'u','fontAli': 'Right','isBold': true,'isItalic': false,'isUnderLine': false,'fontSpacing':0,'lineSpacing':1,'autoWrap':true,'deleteLine':false,'textControl':'d1','fontSizeMm' : '2'}}],'style': {'wireStyle': '1','wireThickness': '0.26','formFrameStyle': '','formFrameThickness': '0.26' }},'index':6}]},'version':'1.0.0'}";

    [Fact]
    public void SavedLabelJsonGivesPageElementAndTableModelsInPx()
    {
        DPI dpi = new DPI();
        // The constant uses single quotes to avoid escaping. None of its values contains an
        // apostrophe, so swapping every one for a double quote yields valid JSON.
        ControlToJsonModel m = ControlToJsonHelper.SetJsonToControl(Label.Replace('\'', '"'));

        JsonPageModel page = m.jsonPageModel;
        // Page settings keep their JSON strings as they are (supportHeatSensitive stays "false"),
        // while fontSize 28 becomes a double.
        Assert.Equal(("horizontal", "false", "data:image/png;base64,QUJD", 28.0), (page.LableDirection, page.SupportHeatSensitive, page.BackgroundImage, page.FontSize));
        // Width 40, height 12, top padding 1.5 and right padding 2 mm must all arrive as pixels.
        Assert.Equal(new[] { dpi.GetMmToPx(40), dpi.GetMmToPx(12), dpi.GetMmToPx(1.5), dpi.GetMmToPx(2) }, new[] { page.Width, page.Height, page.Padding_top, page.Padding_right });

        Assert.Equal(6, m.jdmList.Count);
        JsonDemoModel text = m.jdmList[0];
        Assert.Equal(("timeStamp", "a<br/>b", "宋体", "Center", "true", "false", "2", "yyyy年", "e1xydGY="), (text.Type, text.TextContent, text.FontName, text.FontAlign, text.IsBold, text.IsItalic, text.TimestampSelectIndex, text.TimestampText, text.TextControl));
        // fontSize arrives as the string '12' and still becomes the int 12. Index is 3 although
        // this element comes first, so the list keeps JSON order rather than sorting by index. The
        // x 5, y 2 and width 10 mm values become Left, Top and Width in px.
        Assert.Equal(new[] { 12, 90, 3, dpi.GetMmToPx(5), dpi.GetMmToPx(2), dpi.GetMmToPx(10) }, new[] { text.FontSize, text.Rotate, text.Index, text.Left, text.Top, text.Width });

        JsonDemoModel qr = m.jdmList[1], bar = m.jdmList[2], photo = m.jdmList[3];
        Assert.Equal(("QRCode", "http://a", "0", "1"), (qr.Type, qr.QrcodeInfo, qr.QCodeType, qr.CheckType));
        Assert.Equal(("barCode", "123", "1", "True", "1", "2", "A"), (bar.Type, bar.QrcodeInfo, bar.QCodeType, bar.IsShowCharacter, bar.QCodeTextAlign, bar.BarSize, bar.BarCodeStarOrEndCode));
        // Lightness 10 and contrast 20, nested in photoStyle, land on flat double fields.
        Assert.Equal(("photo", "data:image/png;base64,QUJD", 10.0, 20.0), (photo.Type, photo.OriginImg, photo.PhotoStyleLightness, photo.PhotoStyleContrast));

        // 两个表格各带自己的单元格
        JsonDemoModel t1 = m.jdmList[4], t2 = m.jdmList[5];
        Assert.Equal(("table", "2", "table", "1"), (t1.Type, t1.WireStyle, t2.Type, t2.WireStyle));
        // Each table's own jtList holds only its own cells: c1 and c2 for the first table, d1 for
        // the second. The model-wide jtList collects all three.
        Assert.Equal(new[] { "c1", "c2" }, t1.jtList.ConvertAll(c => c.TextContent));
        Assert.Equal(new[] { "d1" }, t2.jtList.ConvertAll(c => c.TextContent));
        Assert.Equal(3, m.jtList.Count);
        JsonTableModel c1 = t1.jtList[0], c2 = t1.jtList[1];
        // Cell text settings keep booleans as strings ('false', 'true') but turn the string
        // fontSize '10' into 10.0. The cell c2 sits at row 0, column 1.
        Assert.Equal((0, 1, "Left", "false", "true", 10.0), (c2.Row, c2.Col, c1.FontAlign, c1.IsBold, c1.IsItalic, c1.FontSize));
        // The cell width of 10 mm and height of 5 mm are converted to px the same way as the page
        // sizes.
        Assert.Equal((dpi.GetMmToPx(10), dpi.GetMmToPx(5)), (c1.Width, c1.Height));
    }

    [Theory]
    [InlineData("24mm", 24, 128)]
    [InlineData("24mm(线缆用)", 24, 128)]
    [InlineData("3.5mm", 3.5, 24)]
    public void PaperMarginsLeavePrintableWidthOfByteLength(string widthText, double tapeMm, int dots)
    {
        PaperMarginsHelper helper = new PaperMarginsHelper();
        int byteLength = helper.GetByteLength(widthText);
        // GetPaperMargin gives one side's margin in px for a 0.141 mm dot pitch. Converting it
        // back to mm lets it be compared with the tape width.
        double marginMm = new DPI().GetPxToMm(helper.GetPaperMargin(widthText, 0.141));
        // For 24 mm tape, 128 dots × 0.141 mm = 18.048 mm printable, which leaves about 2.98 mm of
        // margin a side. The check allows one dot of rounding either way, and the cable suffix in
        // the second case must not change the parsed width.
        Assert.Equal(dots, byteLength);
        // 带宽减两边边距,按点距 0.141mm 即打印点数
        Assert.InRange((tapeMm - 2 * marginMm) / 0.141 - byteLength, -1, 1);
    }

    [Fact]
    public void GrayAndRasterGiveGsV0HeaderAndMsbFirstBlackBits()
    {
        // In a 10 × 2 bitmap each row takes two bytes. The second byte holds x 8–9 plus six zero
        // padding bits.
        Bitmap bmp = new Bitmap(10, 2);
        using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.White);
        // Gray 100 here must come out black, and gray 200 at (5,1) must come out white, so the
        // threshold lies between them.
        bmp.SetPixel(0, 0, Color.FromArgb(100, 100, 100));
        bmp.SetPixel(9, 0, Color.Black);
        bmp.SetPixel(1, 1, Color.Black);
        bmp.SetPixel(8, 1, Color.Black);
        bmp.SetPixel(5, 1, Color.FromArgb(200, 200, 200));
        byte[] raster = ImageHelper.transferToNvH(ImageHelper.GrayImage(bmp, 1));
        // The first four bytes are the width in bytes and the height in rows, each low byte first.
        // Row 0 is then 0x80 (x 0) and 0x40 (x 9), and row 1 is 0x40 (x 1) and 0x80 (x 8), with
        // the leftmost pixel in the highest bit.
        Assert.Equal(new byte[] { 2, 0, 2, 0, 0x80, 0x40, 0x40, 0x80 }, raster);
    }

    [Fact]
    public void HexStringBecomesBytes()
    {
        // Each pair of hex digits becomes one byte, in order, so eight digits give four bytes.
        Assert.Equal(new byte[] { 0x1D, 0x76, 0x30, 0x00 }, new P3100Helper().HexStringToByteArray("1D763000"));
    }
}

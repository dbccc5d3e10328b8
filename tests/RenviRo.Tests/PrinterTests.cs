/*
 * Tests that printer model lists round-trip through JSON and that serial-port queries degrade to
 * empty results. The round-trip test points the shared Global.PrinterTypePath at a temporary file
 * for its own run, then restores it. The other tests read a path they pass in directly, or use a
 * port name expected to be absent.
 */
using System.Collections.Generic;
using System.IO;
using QUINModel;
using RenviRo.Tools;
using Xunit;

namespace RenviRo.Tests
{
    public class PrinterTests
    {
        [Fact]
        public void PrinterTypeList_WritesAndReadsBack()
        {
            string path = Path.GetTempFileName();
            string old = Global.PrinterTypePath;
            // StreamWriterFile takes no path, so reading the model back from path only works if
            // the writer targets Global.PrinterTypePath.
            Global.PrinterTypePath = path;
            try
            {
                PrinterTypeSetHelper helper = new PrinterTypeSetHelper();
                helper.StreamWriterFile(new List<ProductModel> { new ProductModel { productName = "QY-M3", productNum = "YCN-M3", supportHeatSensitive = true, productIconUrl = "http://localhost/m3.png" } });
                ProductModel read = Assert.Single(helper.StreamReaderFile(path));
                Assert.Equal(("QY-M3", "YCN-M3", true, "http://localhost/m3.png"), (read.productName, read.productNum, read.supportHeatSensitive, read.productIconUrl));
            }
            finally
            {
                // Restoring the shared static keeps later tests from writing into a deleted
                // temporary file.
                Global.PrinterTypePath = old;
                File.Delete(path);
            }
        }

        [Fact]
        public void PrinterTypeList_ShippedFileHoldsThermalAndTapeModels()
        {
            // Depends on PrinterType.json being copied next to the test assembly; thermal models
            // have supportHeatSensitive true and tape models false.
            List<ProductModel> list = new PrinterTypeSetHelper().StreamReaderFile(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "PrinterType.json"));
            Assert.Contains(list, o => o.productName == "QY-M02" && o.productNum == "YCN-M02" && o.supportHeatSensitive);
            Assert.Contains(list, o => o.productName == "QY-P3100" && !o.supportHeatSensitive);
            Assert.Contains(list, o => o.productNum == "YCN-M3");
            Assert.Contains(list, o => o.productNum == "YCN-M210");
        }

        [Fact]
        public void PrinterTypeList_MissingOrEmptyFileGivesEmptyList()
        {
            string empty = Path.GetTempFileName();
            try
            {
                Assert.Empty(new PrinterTypeSetHelper().StreamReaderFile(empty + ".missing"));
                // GetTempFileName creates a zero-byte file, so this covers empty content as
                // distinct from a missing file.
                Assert.Empty(new PrinterTypeSetHelper().StreamReaderFile(empty));
            }
            finally
            {
                File.Delete(empty);
            }
        }

        [Fact]
        public void SerialPort_AbsentPortGivesEmptyAnswers()
        {
            SerialPortHelper helper = new SerialPortHelper();
            Assert.Equal("", helper.GetPrinterMac("COM250"));
            Assert.Equal("", helper.GetVersion("COM250"));
            Assert.False(helper.SendFirmware("COM250", new byte[] { 1, 2, 3 }));
            // An unmatched product number is expected to yield a two-element array of empty
            // strings, not null.
            Assert.Equal(new[] { "", "" }, helper.CheckSerialPort("YCN-NONE"));
        }
    }
}

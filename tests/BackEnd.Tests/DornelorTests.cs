using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using Dornelor;
using VelbeVik;
using Xunit;

namespace BackEnd.Tests
{
    public class DornelorTests
    {
        [Theory]
        [InlineData(".xls")]
        [InlineData(".xlsx")]
        public void ATableWrittenByExcelHelperReadsBackEqual(string extension)
        {
            var table = new DataTable();
            table.Columns.Add("日期");
            table.Columns.Add("内容");
            table.Rows.Add("2026-12-01", "第一行");
            table.Rows.Add("", "第二行");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            using (var excel = new ExcelHelper(file))
            {
                Assert.Equal(2, excel.DataTableToExcel(table, "表", true));
            }
            using (var excel = new ExcelHelper(file))
            {
                DataTable read = excel.ExcelToDataTable(string.Empty, true);
                Assert.Equal(new[] { "日期", "内容" }, new[] { read.Columns[0].ColumnName, read.Columns[1].ColumnName });
                Assert.Equal("2026-12-01|第一行", string.Join("|", read.Rows[0].ItemArray));
                Assert.Equal("|第二行", string.Join("|", read.Rows[1].ItemArray));
            }
        }

        [Theory]
        [InlineData(2024, 2, 10, "甲辰年正月初一")]
        [InlineData(2023, 3, 22, "癸卯年闰二月初一")]
        [InlineData(2026, 12, 1, "丙午年十月廿三")]
        public void LunarDateInWords(int year, int month, int day, string expected)
        {
            Assert.Equal(expected, CnCanlendar_nongli.GetChineseDateTime(new DateTime(year, month, day)));
        }

        static byte[] Hex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        [Fact]
        public void DesOfAKnownBlockAndATripleDesRoundTrip()
        {
            byte[] cipher = new byte[8], plain = new byte[8];
            DesByte08.Encrypt(Hex("133457799BBCDFF1"), Hex("0123456789ABCDEF"), cipher);
            Assert.Equal(Hex("85E813540F0AB405"), cipher);
            DesByte08.Decryptor(Hex("133457799BBCDFF1"), cipher, plain);
            Assert.Equal(Hex("0123456789ABCDEF"), plain);

            byte[] source = Encoding.UTF8.GetBytes("三重DES往返");
            byte[] encrypted = new byte[24], decrypted = new byte[24];
            int length = 0;
            Des3Byte08.EncryptStr(source, encrypted, ref length);
            Assert.Equal(Convert.ToBase64String(encrypted, 0, length), EncryptHelper.Encrypt("三重DES往返"));
            Des3Byte08.DeccryptStr(encrypted, decrypted, ref length);
            Assert.Equal("三重DES往返", Encoding.UTF8.GetString(decrypted, 0, source.Length));
        }

        [Fact]
        public void ThumbnailKeepsTheAspectAtTheGivenWidth()
        {
            string source = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png"), thumb = source.Replace(".png", "_th.png");
            using (var bitmap = new Bitmap(700, 300))
            {
                bitmap.Save(source);
            }
            Assert.Equal(string.Empty, ImageHelper.CreateThumbnailImage(source, thumb, 350));
            using (var image = Image.FromFile(thumb))
            {
                Assert.Equal("350x150", image.Width + "x" + image.Height);
            }
            Assert.StartsWith("生成缩略图失败", ImageHelper.CreateThumbnailImage(source + ".missing", thumb, 350));
        }

        [Theory]
        [InlineData("12.5", true, false)]
        [InlineData("-3", true, true)]
        [InlineData("1.2.3", false, false)]
        [InlineData("", false, false)]
        public void NumberAndIntRules(string text, bool isNumber, bool isInt)
        {
            Assert.Equal(isNumber, ValidateHelper.IsNumber(text));
            Assert.Equal(isInt, ValidateHelper.IsInt(text));
        }
    }
}

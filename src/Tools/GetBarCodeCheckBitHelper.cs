/*
 * Computes one barcode check character from the content alone, choosing the rule by whether the
 * content is all digits.
 */
using System.Text.RegularExpressions;

namespace RenviRo.Tools
{
    /// <summary>
    /// 条码校验位(调用处只给内容,不给类型):
    /// 全数字 → GS1 模10 校验位(从右起权重 3、1 交替),即 EAN-13/EAN-8/ITF 的校验位;
    /// 其他 → Code 39 模43 校验字符;含 Code 39 字符集以外的字符时返回空串。
    /// </summary>
    public static class GetBarCodeCheckBitHelper
    {
        private const string code39Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";

        public static string GetCheckBit(string content)
        {
            int sum = 0;
            if (Regex.IsMatch(content, "^[0-9]+$"))
            {
                for (int i = 0; i < content.Length; i++)
                {
                    // Example: "123" gives 3×3 + 2×1 + 1×3 = 14, so the check digit is (10 − 4) %
                    // 10 = 6.
                    sum += (content[content.Length - 1 - i] - '0') * (i % 2 == 0 ? 3 : 1);
                }
                return ((10 - sum % 10) % 10).ToString();
            }
            foreach (char c in content)
            {
                int value = code39Chars.IndexOf(c);
                if (value < 0)
                {
                    return "";
                }
                // Example: "AB" sums 10 + 11 = 21, which gives code39Chars[21] = "L".
                sum += value;
            }
            return code39Chars[sum % 43].ToString();
        }
    }
}

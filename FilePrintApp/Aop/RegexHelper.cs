/*
 * Checks input format; passwords are held to ASCII letters and digits only.
 */
using System.Text.RegularExpressions;

namespace FilePrintApp.Aop
{
    /// <summary>
    /// 输入格式校验
    /// </summary>
    public class RegexHelper
    {
        /// <summary>
        /// 仅由字母和数字组成
        /// </summary>
        public static bool IsNatural_Number(string sText)
        {
            // Empty text fails, because + needs at least one character.
            return Regex.IsMatch(sText, "^[A-Za-z0-9]+$");
        }
    }
}

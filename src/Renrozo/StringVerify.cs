using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Renrozo
{
    /// <summary>
    /// 문자열 검증 클래스
    /// </summary>
    public class StringVerify
    {
        /// <summary>
        /// 문자열이 패스워드 형식에 맞는지 검증합니다.
        /// </summary>
        /// <param name="str">검사할 문자열</param>
        /// <returns>검증 결과</returns>
        public static bool IsValidPassword(string str)
        {
            // A password needs at least 8 characters with at least one digit, one lowercase
            // letter, and one uppercase letter; symbols are neither required nor rejected.
            if (!string.IsNullOrEmpty(str) && str.Length >= 8 && str.Any(char.IsDigit) && str.Any(char.IsLower) && str.Any(char.IsUpper))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 문자열이 이메일 형식에 맞는지 검증합니다.
        /// </summary>
        /// <param name="str">검사할 문자열</param>
        /// <returns>검증 결과</returns>
        public static bool IsValidEmail(string str)
        {
            try
            {
                // A regex timeout or other exception falls through to false.
                if (!string.IsNullOrWhiteSpace(str) && Regex.IsMatch(str, a.xt.뙊(), RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromSeconds(120.0)))
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
    }
}

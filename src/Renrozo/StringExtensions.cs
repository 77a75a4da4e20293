using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Renrozo
{
    /// <summary>
    /// String helpers used to clean titles before fuzzy comparison; most take a non-null string and
    /// throw on null.
    /// </summary>
    public static class StringExtensions
    {
        private static string NormalizePattern = a.xt.똆();

        private const int RegexTimeoutSeconds = 120;

        /// <summary>
        /// 문자열을 Base64로 인코딩합니다.
        /// </summary>
        /// <param name="str">문자열</param>
        /// <returns>인코딩된 Base64 문자열</returns>
        public static string ToBase64(this string str)
        {
            try
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 정규화한 문자열이 패턴과 일치하는지 판별합니다.
        /// </summary>
        /// <param name="str">검사할 문자열</param>
        /// <returns>판별 결과</returns>
        public static bool IsPatternMatch(this string str)
        {
            // The text is stripped to letters and digits and then has its accents removed before
            // matching, so punctuation and marks never reach the pattern.
            string text = str.KeepLettersAndDigits().RemoveDiacritics();
            try
            {
                // Any failure, including a regex timeout, is reported as no match rather than
                // thrown.
                return Regex.IsMatch(text, NormalizePattern, RegexOptions.Compiled, TimeSpan.FromSeconds(120.0));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 문자열의 변형을 감지합니다.
        /// </summary>
        /// <param name="str">검사할 문자열</param>
        /// <returns>검사 결과</returns>
        public static bool HasOnlyLettersAndDigits(this string str)
        {
            string filtered = str.KeepLettersAndDigits();
            // This is true only when the string had no character other than letters and numbers,
            // and it is true for an empty string.
            if (string.Equals(str, filtered))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 문자열에 문자나 숫자가 있는지 검사합니다.
        /// </summary>
        /// <param name="str">검사할 문자열</param>
        /// <returns>검사 결과</returns>
        public static bool ContainsLetterOrDigit(this string str)
        {
            // char.IsNumber also accepts non-decimal numerals such as superscripts and Roman
            // numerals, not just 0-9.
            return (from ch in str
                    where char.IsLetter(ch) || char.IsNumber(ch)
                    select ch).ToArray().Length != 0;
        }

        /// <summary>
        /// 변형된 문자를 원본으로 정규화합니다.
        /// </summary>
        /// <param name="str">정규화할 문자열</param>
        /// <returns>정규화된 문자열</returns>
        public static string ReplacePatternCharacters(this string str)
        {
            string text = str.KeepLettersAndDigits().RemoveDiacritics();
            string text2;
            try
            {
                // If the replace fails, the result is empty and the loop below changes nothing, so
                // the input comes back as given.
                text2 = Regex.Replace(text, NormalizePattern, a.xt.뙰(), RegexOptions.Compiled, TimeSpan.FromSeconds(120.0));
            }
            catch
            {
                text2 = string.Empty;
            }
            // Each character left after the replace is replaced everywhere in the original string,
            // including characters that were filtered out of the matched copy.
            for (int j = 0; j < text2.Length; j++)
            {
                char ch = text2[j];
                str = str.Replace(ch.ToString(), a.xt.뙰());
            }
            return str;
        }

        /// <summary>
        /// Trims the text and folds every run of white space into one space.
        /// </summary>
        public static string NormalizeText(this string str) => string.Join(' ', str.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));

        /// <summary>
        /// 문자열에서 앞 지정된 개수의 문자만을 추출합니다.
        /// </summary>
        /// <param name="str">문자열</param>
        /// <param name="length">추출할 문자 개수.</param>
        /// <returns>추출된 문자열</returns>
        public static string Left(this string str, int length)
        {
            // A negative length is rejected before the null check, so a null string with a
            // negative length still throws.
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(a.xt.뙒(), a.xt.뙲());
            }
            if (str == null)
            {
                return null;
            }
            // A length past the end is clamped, e.g. "abc".Left(10) gives "abc".
            int num = Math.Min(str.Length, length);
            return str.Substring(0, num);
        }

        /// <summary>
        /// 허용되지 않은 특수문자를 정규화합니다.
        /// </summary>
        /// <param name="str">정규화할 문자열.</param>
        /// <returns>정규화된 문자열</returns>
        public static string KeepLettersAndDigits(this string str)
        {
            return new string((from ch in str
                               where char.IsLetter(ch) || char.IsNumber(ch)
                               select ch).ToArray());
        }

        /// <summary>
        /// 문자열의 발음 구별 기호를 제거합니다.
        /// </summary>
        /// <param name="str">정규화할 문자</param>
        /// <returns>정규화된 문자열</returns>
        public static string RemoveDiacritics(this string str)
        {
            // FormD splits accented letters into a base letter and combining marks, which the
            // filter below drops; FormC then recomposes what is left, e.g. "é" becomes "e".
            string text = str.Normalize(NormalizationForm.FormD);
            StringBuilder stringBuilder = new StringBuilder();
            foreach (char c in text)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string RemoveFromMarker(this string str)
        {
            if (str.Contains(a.xt.똇()))
            {
                // Everything from the first occurrence of the marker to the end is dropped.
                str = str.Remove(str.IndexOf(a.xt.똇(), StringComparison.InvariantCultureIgnoreCase));
            }
            return str;
        }

        /// <summary>
        /// 모든 종류의 특수 문자열 제거.
        /// <list type="bullet">
        /// <item>문자열() 등 제거.</item>
        /// <item>집합호 [] 제거.</item>
        /// <item>중괄호{}. 제거.</item>
        /// </list>
        /// </summary>
        /// <param name="str">변경할 문자열</param>
        public static string RemoveBracketedText(this string str)
        {
            // Each loop removes from the first opening to the next closing character, inclusive,
            // and stops when no closing character follows the opening one.
            while (str.Contains(a.xt.똞()) && str.Contains(a.xt.뙧()))
            {
                int num = str.IndexOf(a.xt.똞(), StringComparison.InvariantCultureIgnoreCase);
                int count = str.IndexOf(a.xt.뙧(), num, StringComparison.InvariantCultureIgnoreCase) - num + 1;
                if (count <= 0) break;
                str = str.Remove(num, count).Trim();
            }
            while (str.Contains(a.xt.뗶()) && str.Contains(a.xt.똉()))
            {
                int num2 = str.IndexOf(a.xt.뗶(), StringComparison.InvariantCultureIgnoreCase);
                int count2 = str.IndexOf(a.xt.똉(), num2, StringComparison.InvariantCultureIgnoreCase) - num2 + 1;
                if (count2 <= 0) break;
                str = str.Remove(num2, count2).Trim();
            }
            while (str.Contains(a.xt.똼()) && str.Contains(a.xt.뙪()))
            {
                int num3 = str.IndexOf(a.xt.똼(), StringComparison.InvariantCultureIgnoreCase);
                int count3 = str.IndexOf(a.xt.뙪(), num3, StringComparison.InvariantCultureIgnoreCase) - num3 + 1;
                if (count3 <= 0) break;
                str = str.Remove(num3, count3).Trim();
            }
            return str;
        }

        /// <summary>
        /// 문자열의 첫 글자를 소문자로 변경합니다.
        /// </summary>
        /// <param name="word">변경할 문자열</param>
        public static string LowerFirst(this string word)
        {
            // Single-character strings are returned unchanged.
            if (!string.IsNullOrEmpty(word) && word.Length > 1)
            {
                return char.ToLowerInvariant(word[0]) + word.Substring(1);
            }
            return word;
        }

        public static string ToTitleCase(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            // The input is lowered first so that all-caps words are title-cased too;
            // useUserOverride false keeps the user's regional settings out of the result.
            return new CultureInfo(a.xt.똶(), useUserOverride: false).TextInfo.ToTitleCase(str.ToLower());
        }

        /// <summary>
        /// 두 문자열이 유사도 기준을 만족하는지 살펴봅니다.
        /// </summary>
        public static bool IsSimilarTo(this string source, string target, int threshold)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target))
            {
                return false;
            }
            // Both sides pass through the same cleanup chain, in the same order, so that only
            // letters and digits without accents are compared.
            string left = source.ToUpperInvariant().RemoveFromMarker().RemoveBracketedText().KeepLettersAndDigits()
                .RemoveDiacritics();
            string right = target.ToUpperInvariant().RemoveFromMarker().RemoveBracketedText().KeepLettersAndDigits()
                .RemoveDiacritics();
            // A containment hit counts as similar regardless of threshold, e.g. "STARWARS" and
            // "STAR"; a side that the cleanup left empty is like no title.
            if (left.Length == 0 || right.Length == 0)
            {
                return false;
            }
            if (left.Contains(right, StringComparison.InvariantCultureIgnoreCase) || right.Contains(left, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return left.IsWithinDistance(right, threshold);
        }

        /// <summary>
        /// 두 문자열의 유사도를 계산합니다.
        /// 레벤슈타인 거리 알고리즘 사용
        /// </summary>
        public static bool IsWithinDistance(this string source, string target, int threshold)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target))
            {
                return false;
            }
            if (string.Equals(source, target))
            {
                return true;
            }
            int distance = LevenshteinDistance(source, target);
            int length = ((source.Length >= target.Length) ? source.Length : target.Length);
            // Distance as a percent of the longer length, truncated: distance 3 over length 10
            // gives 30, which passes a threshold of 30.
            int num = distance * 100 / length;
            return num <= threshold;
        }

        private static int LevenshteinDistance(string source, string target)
        {
            if (string.IsNullOrEmpty(source) || source.Length == 0)
            {
                return target.Length;
            }
            if (string.IsNullOrEmpty(target) || target.Length == 0)
            {
                return source.Length;
            }
            int num = 1;
            int num2 = 0;
            // Only two rows are kept, swapped each pass, so memory is O(target length) instead of
            // O(source × target).
            int[,] array = new int[2, target.Length + 1];
            for (int i = 0; i <= target.Length; i++)
            {
                array[num2, i] = i;
            }
            for (int j = 0; j < source.Length; j++)
            {
                array[num, 0] = j + 1;
                for (int k = 1; k <= target.Length; k++)
                {
                    int num3 = ((target[k - 1] == source[j]) ? 0 : 1);
                    // Cost is the minimum of deletion, insertion, and substitution (0 when
                    // characters match).
                    array[num, k] = Math.Min(Math.Min(array[num2, k] + 1, array[num, k - 1] + 1), array[num2, k - 1] + num3);
                }
                num2 = (num2 + 1) % 2;
                num = (num + 1) % 2;
            }
            // After the final swap num2 indexes the row just filled, which holds the full
            // distance.
            return array[num2, target.Length];
        }

        /// <summary>
        /// True when the text holds no replacement character and no unpaired surrogate.
        /// </summary>
        public static bool IsValidUnicode(this string str)
        {
            for (var i = 0; i < str.Length; i++)
            {
                if (str[i] == '\uFFFD')
                    return false;
                if (char.IsHighSurrogate(str[i]) && (i + 1 >= str.Length || !char.IsLowSurrogate(str[++i])))
                    return false;
                if (char.IsLowSurrogate(str[i]) && (i == 0 || !char.IsHighSurrogate(str[i - 1])))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Drops replacement characters and unpaired surrogates.
        /// </summary>
        public static string CleanUnicode(this string str) =>
            new(str.Where((c, i) => c != '\uFFFD'
                && (!char.IsHighSurrogate(c) || i + 1 < str.Length && char.IsLowSurrogate(str[i + 1]))
                && (!char.IsLowSurrogate(c) || i > 0 && char.IsHighSurrogate(str[i - 1]))).ToArray());

        /// <summary>
        /// The text in composed form, cut to at most maxLength characters.
        /// </summary>
        public static string FormatUnicode(this string str, int maxLength) => str.Normalize(NormalizationForm.FormC).Left(maxLength);

        /// <summary>
        /// True for a word made only of letters, in any script.
        /// </summary>
        public static bool IsEthnicString(this string str) => str.Length > 0 && str.All(char.IsLetter);
    }
}

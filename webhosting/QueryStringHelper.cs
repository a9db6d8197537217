/*
 * Parses ampersand-separated key=value text into dictionaries and provides lookups on it. It also
 * cuts URL-encoded text into chunks without splitting a percent escape. Values are returned
 * exactly as they appear and are not URL-decoded.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace webhosting
{
    public static class QueryStringHelper
    {
        public static Dictionary<string, string> SplitQueryString(string query)
        {
            Dictionary<string, string> queryParameters = new Dictionary<string, string>();
            // Null or empty input gives an empty dictionary, which the other helpers treat as
            // having no parameters.
            if (string.IsNullOrEmpty(query)) return queryParameters;

            var parameterList = query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var item in parameterList)
            {
                int equalsIndex = item.IndexOf('=');
                // Pieces with no '=' or with an empty key are skipped: "a=1&=x&c" keeps only a.
                if (equalsIndex <= 0) {
                    continue;
                }
                var key = item.Substring(0, equalsIndex);
                var value = equalsIndex < item.Length - 1 ? item.Substring(equalsIndex + 1) : "";
                // Keys compare case-sensitively, and a repeated key keeps its last value:
                // "a=1&a=2" gives a=2.
                queryParameters[key] = value;
            }

            return queryParameters;
        }

        /// <summary>
        /// 获取查询字符串中最长的参数（例如 POST/PUT 请求中的文本）
        /// </summary>
        public static KeyValuePair<string, string> GetLongestParameter(string query)
        {
            var parameters = SplitQueryString(query);
            if (parameters.Count == 0) {
                return new KeyValuePair<string, string>(string.Empty, string.Empty);
            }
           
            // Length is measured on the encoded value: "a=xyz&b=%41%42" picks b, whose value has
            // length 6.
            return parameters.OrderByDescending(kv => kv.Value.Length).First();
        }

        /// <summary>
        /// 获取指定参数的值（按小写或大写名称查找）
        /// </summary>
        public static string GetParameterValue(string query, string parameterName)
        {
            string value = string.Empty;
            var parameters = SplitQueryString(query);
            if (parameters.Count == 0) {
                return string.Empty;
            }
            // Only the all-lowercase and all-uppercase spellings are tried, so a key written
            // "Guid" is not found.
            if(parameters.TryGetValue(parameterName.ToLower(), out value)) {
                return value;
            }
            if (parameters.TryGetValue(parameterName.ToUpper(), out value))
            {
                return value;
            }

            return string.Empty;
        }

        public static List<string> SplitUrlEncoded(string fullText, int maxLength = 1800)
        {
            var chunks = new List<string>();
            int i = 0;

            while (i < fullText.Length)
            {
                // Each chunk has at most maxLength characters; the checks below shorten it so a
                // three-character %XX escape stays whole.
                int end = Math.Min(i + maxLength, fullText.Length);

                // 如果被切在一个紧跟的两位百分编码中间，向前退 2 位
                if (end > 1 && fullText[end - 2] == '%')
                {
                    // Example with maxLength 4 and "ab%20c": end 4 has '%' at index 2, so the
                    // chunk is "ab" and the next chunk is "%20c".
                    end -= 2;
                }
                // 如果被切在一个百分编码的首字符处，向前退 1 位
                else if (end > 0 && fullText[end - 1] == '%')
                {
                    end -= 1;
                }

                string chunk = fullText.Substring(i, end - i);
                chunks.Add(chunk);
                i = end;
            }

            // Empty text gives an empty list; joining the chunks in order restores the input.
            return chunks;
        }
    }
}

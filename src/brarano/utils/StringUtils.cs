/*
 * Turns literal backslash-n and backslash-r pairs in a string into real newline and
 * carriage-return characters, so stored text shows its line breaks. The class keeps no state.
 */
using System;

namespace brarano.utils
{
    public class StringUtils
    {
        public StringUtils()
        {
        }
        /// <summary>
        /// 为显示一些单词替换一些特殊字符
        /// </summary>
        static public string formatUIStr(string str)
        {
            // 替换换行符
            str = str.Replace("\\n", ('\n').ToString());
            // 替换回车符
            str = str.Replace("\\r", ('\r').ToString());

            return str;
        }
    }
}

/*
 * Static validators for user-entered names and image file paths that report failure as false
 * rather than throwing. Names are checked separately for characters and for length, so a caller
 * runs both when it needs both rules.
 */
using System;
using System.IO;

namespace GateWay.Data.Common
{
    public static class RegexCheckHelper
    {
        /// <summary>
        /// Accepts one or more characters from the U+4E00–U+9FA5 ideograph range, underscore, ASCII
        /// letters and digits; an empty string fails.
        /// </summary>
        private static string NamePattern = "^[\u4e00-\u9fa5_a-zA-Z0-9]+$";
        private static int NameMaxLength = 32;//字符
        public static bool NameCharCheck(string name)
        {
            //检查字符匹配
            if (!System.Text.RegularExpressions.Regex.IsMatch(name, NamePattern))
            {
                return false;
            }
            return true;
        }
        public static bool NameLengthCheck(string name)
        {
            //检查字符长度
            if (name.Length > NameMaxLength)
            {
                return false;
            }
            return true;
        }
        public static bool ImagePathCheck(string filePath)
        {
            try
            {
                var directory = System.IO.Path.GetDirectoryName(filePath);
                var ext = System.IO.Path.GetExtension(filePath);
                // Only the folder must exist, not the file itself; the extension test is
                // case-sensitive, so ".JPG" is rejected.
                if (!System.IO.Directory.Exists(directory)
                    || (ext != ".jpg" && ext != ".bmp" && ext != ".png" && ext != ".jpeg"))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

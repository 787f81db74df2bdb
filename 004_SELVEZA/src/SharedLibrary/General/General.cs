/*
 * Gathers static helpers used across the application. These cover a temp-folder path, a
 * process-wide list of requested file names, and regex checks on strings. They also cover
 * file-name validation, a number-to-letters conversion, Win32 calls on forms and windows, and a
 * product and activation key pair. GenerateProductKey builds a key from hardware digits, app
 * settings and a version, and caches it for the process. GenerateActivationKey derives a six-digit
 * code from such a key; both rely on RemoveChars to keep only digits.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Configuration;

namespace SELVEZA.SharedLibrary.General
{
    public static class General
    {
        #region Create and Get TempPath

        /// <summary>
        /// Yields the system temp path followed by SELVEZA and a trailing separator; nothing here
        /// creates the directory.
        /// </summary>
        public static string ReportingTempPath
        {
            get
            {
                return System.IO.Path.GetTempPath() + @"SELVEZA" + System.IO.Path.DirectorySeparatorChar;
            }
        }
        #endregion

        #region Used By AcquisitionInfo

        /// <summary>
        /// Shared by the whole process; entries accumulate across every set and are never removed
        /// here.
        /// </summary>
        private static ArrayList requestedFileList = new ArrayList();

        public static String[] GetRequestedFileList 
        { 
            get 
            {
                return GetStringArray(requestedFileList);
             
            }
            // Setting appends the given names rather than replacing the list, so duplicates are
            // kept; a null array throws from the foreach.
            set 
            {
                foreach (String str in value)
                {
                    requestedFileList.Add(str);
                }
            } 
        }
        public static String[] GetStringArray(ArrayList list)
        {
            return (String[])list.ToArray(typeof(String));
        }

        #endregion

        #region Check IsAlpha, IsAlphaNumber, IsNumber

        /// <summary>
        /// The pattern finds any character outside A–Z and a–z, and the method returns true when
        /// none is found. An empty string therefore passes, while accented letters fail.
        /// IsAlphaNumeric and IsWholeNumber work the same way with their own classes.
        /// </summary>
        public static bool IsAlpha(string strToCheck)
        {
            Regex objAlphaPattern = new Regex("[^a-zA-Z]");
            return !objAlphaPattern.IsMatch(strToCheck);
        }

        public static bool IsAlphaNumeric(string strToCheck)
        {
            Regex objAlphaPattern = new Regex("[^a-zA-Z0-9]");
            return !objAlphaPattern.IsMatch(strToCheck);
        }

        /// <summary>
        /// Requires digits only and at least one nonzero digit: "007" is true, while "000" and ""
        /// are false.
        /// </summary>
        public static bool IsNaturalNumber(String strNumber)
        {
            Regex objNotNaturalPattern = new Regex("[^0-9]");
            Regex objNaturalPattern = new Regex("0*[1-9][0-9]*");
            return !objNotNaturalPattern.IsMatch(strNumber) && objNaturalPattern.IsMatch(strNumber);
        }

        public static bool IsWholeNumber(String strNumber)
        {
            Regex objNotWholePattern = new Regex("[^0-9]");
            return !objNotWholePattern.IsMatch(strNumber);
        }

        /// <summary>
        /// The second pattern is anchored, so a minus is allowed only at the front: "-12" passes,
        /// while "1-2" and "-" fail.
        /// </summary>
        public static bool IsInteger(String strNumber)
        {
            Regex objNotIntPattern = new Regex("[^0-9-]");
            Regex objIntPattern = new Regex("^-[0-9]+$|^[0-9]+$");            
            return !objNotIntPattern.IsMatch(strNumber) && objIntPattern.IsMatch(strNumber);
        }

        /// <summary>
        /// Accepts unsigned decimals that end in a digit and hold at most one dot. ".5", "3" and
        /// "0" pass, "5." fails for lack of a final digit, and "1.2.3" fails the two-dot check.
        /// </summary>
        public static bool IsPositiveNumber(String strNumber)
        {
            Regex objNotPositivePattern = new Regex("[^0-9.]");
            Regex objPositivePattern = new Regex("^[.][0-9]+$|[0-9]*[.]*[0-9]+$");
            Regex objTwoDotPattern = new Regex("[0-9]*[.][0-9]*[.][0-9]*");
            
            return !objNotPositivePattern.IsMatch(strNumber) &&
                   objPositivePattern.IsMatch(strNumber) &&
                  !objTwoDotPattern.IsMatch(strNumber);
        }

        /// <summary>
        /// Adds one leading minus to what IsPositiveNumber accepts: "-1.5" and "-.5" pass. "1-2"
        /// fails because the minus is not at the start, while "1.2.3" and "--1" fail the repeat
        /// checks.
        /// </summary>
        public static bool IsNumber(String strNumber)
        {
            Regex objNotNumberPattern = new Regex("[^0-9.-]");
            Regex objTwoDotPattern = new Regex("[0-9]*[.][0-9]*[.][0-9]*");
            Regex objTwoMinusPattern = new Regex("[0-9]*[-][0-9]*[-][0-9]*");

            String strValidRealPattern = @"^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$";
            String strValidIntegerPattern = @"^[-]?[0-9]+$";
            Regex objNumberPattern =new Regex("(" + strValidRealPattern + ")|(" + strValidIntegerPattern + ")");

            return  !objNotNumberPattern.IsMatch(strNumber) &&
                    !objTwoDotPattern.IsMatch(strNumber) &&
                    !objTwoMinusPattern.IsMatch(strNumber) &&
                    objNumberPattern.IsMatch(strNumber);
        }



        /// <summary>
        /// A string counts when DateTime.TryParse reads it under the current culture; null and
        /// types other than DateTime and string give false.
        /// </summary>
        public static bool IsDate(Object Expression)
        {
            if (Expression != null)
            {
                if (Expression is DateTime) return true;
                if (Expression is String)
                {
                    try
                    {
                        DateTime TempDate;
                        bool isDate = DateTime.TryParse((string)Expression, out TempDate);
                        return isDate;
                    }
                    catch
                    {
                    }

                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Keeps only characters that char.IsDigit accepts and drops the rest: "AV12-3" becomes
        /// "123".
        /// </summary>
        public static string RemoveChars(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (char.IsDigit(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }



        #region IsValidFileName

        /// <summary>
        /// Returns false for null or empty input, and for a file name over 255 characters. It also
        /// rejects invalid path characters, '?' or '*', and reserved device names. A colon is
        /// allowed only right after a leading drive letter, so "C:\data\a.tif" passes while
        /// "data:1" fails.
        /// </summary>
        public static bool IsValidFileName(string fileName)
        {
            // First, check the length.
            // 文件最大260位，文件名最多255位。
            // Path.GetFileName throws on invalid characters, so such names are left to the next check.
            if (fileName == null || fileName.Length == 0 ||
                (fileName.IndexOfAny(Path.GetInvalidPathChars()) < 0 && Path.GetFileName(fileName).Length > 255))
                return false;

            // Next, check for invalid characters.
            foreach (char c in Path.GetInvalidPathChars())
            {
                if (fileName.IndexOf(c) >= 0)
                    return false;
            }

            // Check for other invalid characters not listed in Path.GetInvalidPathChars().
            if (fileName.IndexOf('?') >= 0 ||
                fileName.IndexOf('*') >= 0)
                return false;

            // Check for the colon (:) separately, because it might be a valid drive specifier.
            if (!Regex.IsMatch(fileName, @"^(([a-zA-Z]:)|.)[^:]*$"))
                return false;

            // Finally, check for special DOS file names.
            string nameOnly = Path.GetFileNameWithoutExtension(fileName).ToUpper();
            if (nameOnly != null &&
                (nameOnly == "CON" || nameOnly == "PRN" ||
                nameOnly == "AUX" || nameOnly == "NUL"))
                return false;

            // COM and LPT names fail only when exactly four characters long and ending in 1–9.
            // "COM1" fails, while "COM0", "COMX" and "COMPUTER" pass, the last because lastChar is
            // '\0'.
            char lastChar = (nameOnly.Length == 4) ? nameOnly[3] : '\0';
            if (nameOnly.StartsWith("COM") || nameOnly.StartsWith("LPT"))
                return (!char.IsDigit(lastChar) || lastChar == '0');

            return true;
        }

        #endregion

        #region Numeric to Character

        /// <summary>
        /// Converts a number to letters, with 1 mapping to A and 26 to Z; for example 28 gives "AB",
        /// because count 1 becomes 'A' and residue 2 becomes 'B'. Each decimal digit of the count
        /// becomes one letter, and a digit 0 becomes '@'.
        /// </summary>
        public static string Numeric2Character(int number)
        {
            string strNo = string.Empty;

            // Integer division truncates toward zero, so 0 gives count 0 and residue 0, and the
            // result is "". 26 gives "Z". 261 gives count 10, whose digits become "A@", then
            // residue 1 adds "A", for "A@A".
            int count = (number - 1) / 26;
            int residue = (number - 1) % 26 + 1;

            if (count != 0)
            {
                for (int i = 0; i < count.ToString().Length; i++)
                {
                    strNo = strNo + ((char)(int.Parse(count.ToString()[i].ToString()) + 64)).ToString();
                }
            }
            if (residue != 0)
            {
                strNo = strNo + ((char)(residue + 64)).ToString();
            }
            return strNo;
        }

        #endregion

        #region Remove Windows Form Close Button

        /// <summary>
        /// Removes the last two entries of the form's system menu by position, then redraws. num -
        /// 1 goes first so that num - 2 still points at the intended entry. Nothing happens for a
        /// zero menu handle or an empty menu.
        /// </summary>
        public static void RemoveCloseButton(Form frm)
        {
            IntPtr hMenu = SELVEZA.SharedLibrary.General.WindowsAPIs.WindowsInvoke.GetSystemMenu(frm.Handle, false);
            if (hMenu != IntPtr.Zero)
            {
                int num = SELVEZA.SharedLibrary.General.WindowsAPIs.WindowsInvoke.GetMenuItemCount(hMenu);
                if (num > 0)
                {
                    SELVEZA.SharedLibrary.General.WindowsAPIs.WindowsInvoke.RemoveMenu(hMenu, (uint)(num - 1), 5120);
                    SELVEZA.SharedLibrary.General.WindowsAPIs.WindowsInvoke.RemoveMenu(hMenu, (uint)(num - 2), 5120);
                    SELVEZA.SharedLibrary.General.WindowsAPIs.WindowsInvoke.DrawMenuBar(frm.Handle);
                }
            }
        }

        #endregion

        #region Generate Product Key And Activate Key
        
        /// <summary>
        /// Once set, this cached key is returned for the rest of the process, so later changes to
        /// settings or hardware are not picked up.
        /// </summary>
        private  static String productKey= String.Empty;
        public static String GenerateProductKey
        {
            get {
                if (!String.IsNullOrEmpty(productKey))
                {
                    return productKey;
                }
                // Anything other than exactly two characters is replaced by "AV"; the uppercased
                // result forms the key's first two characters.
                String abbriStr = ConfigurationManager.AppSettings["Abbriviation"];
                if (String.IsNullOrEmpty(abbriStr) || abbriStr.Length != 2)
                {
                    abbriStr = "AV";
                }        
                
                abbriStr=abbriStr.ToUpper();
                String str;
                String hardwareInfo=SystemInformations.MotherBoardInfo()+SystemInformations.GetVolumeSerial(String.Empty)+SystemInformations.GetCPUId();
                // Zeros are stripped before RemoveChars keeps the digits, so only padding adds
                // zeros. The digit string is cut to its first 10 or left-padded with '0' to 10.
                str = hardwareInfo.Replace("0", "");
                str = RemoveChars(str);
                int length;
                int seedKeyLength = 10;
                if (str.Length > seedKeyLength)
                {
                    str = str.Substring(0, seedKeyLength);
                }
                else
                {
                    length = seedKeyLength - str.Length;
                    for (int i = 0; i < length; i++)
                    {
                        str = '0' + str;
                    }
                }
                int versionKeyLength = 4;
                String version = ConfigurationManager.AppSettings["Version"];
                if (String.IsNullOrEmpty(version) || version.Length < 7)
                {
                    version = "1.0.2.2";
                }  
                version = version.Replace(".", "");
                version = version.ToUpper();
                length = versionKeyLength - version.Length;
                for (int i = 0; i < length; i++)
                {
                    version = '0' + version;
                }
                if (version.Length > versionKeyLength)
                {
                    version = version.Substring(0, versionKeyLength);
                }
                productKey = abbriStr + str + version;
                return productKey; 
            }
        }

        /// <summary>
        /// Only digits survive, so a product key's two-character prefix is dropped. Digits are
        /// paired from both ends, so "123456" gives "16", "25", "34", joined as "162534". With an
        /// odd count, the middle digit is left out.
        /// </summary>
        public static String GenerateActivationKey(String productkey)
        {
            productkey=productkey.ToUpper();
            productkey = RemoveChars(productkey);
            StringBuilder sb = new StringBuilder();
            int length = productkey.Length;
            int half = length / 2;
            for (int i = 0; i < half; i++)
            {
                sb.Append(productkey[i]);
                sb.Append(productkey[length - 1 - i]);
            }
            // b is the first interleaved digit that is neither 0 nor 1, or 9 if there is none. For
            // "162534", b is 6, and 162534 * 6 = 975204, which is already six digits. Longer
            // products keep their first six digits, and shorter ones are left-padded with '0'.
            // Input with no digits makes long.Parse throw.
            int b = 9;
            String sbStr=sb.ToString();
            for (int i = 0; i < sbStr.Length; i++)
            {
                char c = sbStr[i];
                if (c != '0' && c != '1')
                {
                    b = int.Parse(c.ToString());
                    break;
                }
            }
            long sum = long.Parse(sb.ToString());
            sum *= b;
            String result = sum.ToString();
            int activeKeyLength = 6;
            if (result.Length > activeKeyLength)
            {
                result = result.Substring(0, activeKeyLength);
            }
            else
            {
                int len = activeKeyLength - result.Length;
                for (int i = 0; i < len; i++)
                {
                    result = '0' + result;
                }
            }
            return result; 
        }
        #endregion

        #region Exclude Some Form in Background

        /// <summary>
        /// Walks the z-order and counts visible windows with non-empty titles that lie above hwnd.
        /// It returns true only when exactly one is found. The walk starts after the window
        /// GetTopWindow returns, so that one is neither matched nor counted. Reaching handle 0
        /// before hwnd gives false. Handles are compared as 32-bit integers.
        /// </summary>
        public static Boolean IsOnTop(IntPtr hwnd)
        {
            int num = SELVEZA.SharedLibrary.General.WindowsAPIs.WindowsInvoke.GetTopWindow(IntPtr.Zero);
            int t = 0;
            StringBuilder text = new StringBuilder(255);
            while (true)
            {
                num = SELVEZA.SharedLibrary.General.WindowsAPIs.WindowsInvoke.GetWindow(new IntPtr(num), SELVEZA.SharedLibrary.General.WindowsAPIs.
                    WindowsConstant.GW_HWNDNEXT);
                if (num == hwnd.ToInt32())
                {
                    break;
                }
                else if (num == 0)
                {
                    return false;
                }
                else
                {
                    IntPtr nextHandle = new IntPtr(num);
                    if (SELVEZA.SharedLibrary.General.WindowsAPIs.WindowsInvoke.IsWindowVisible(nextHandle))
                    {
                        // A window with an empty title returns 0 here and is not counted.
                        int use = SELVEZA.SharedLibrary.General.WindowsAPIs.WindowsInvoke.GetWindowTextA(nextHandle, text, 255);
                        if (use != 0)
                        {
                            t++;
                        }
                    }
                }
            }
            if (t == 1)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}

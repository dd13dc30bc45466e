using System.Text.RegularExpressions;

/// <summary>
/// Useful utility methods.
/// </summary>
public class Utility
{
    /// <summary>
    /// Check if text has valid URL format.
    /// </summary>
    public static bool CheckIsUrlFormat(string strValue)
    {
        return CheckIsFormat("^(http://)?([\\w-]+\\.)+[\\w-]+(/[\\w- ./?%&=]*)?$", strValue);
    }

    /// <summary>
    /// Check if text matches regex pattern.
    /// </summary>
    public static bool CheckIsFormat(string strRegex, string strValue)
    {
        if (strValue != null && strValue.Trim() != string.Empty)
        {
            Regex regex = new Regex(strRegex);
            return regex.IsMatch(strValue);
        }
        return false;
    }
}

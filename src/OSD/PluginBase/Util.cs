/*
 * Static helpers wrap the Regex statics with the pattern given first and the input second, the
 * reverse of the order Regex itself takes.
 */
using System;
using System.Text.RegularExpressions;

namespace OSD.PluginBase
{
    public static class Util
    {
        public static bool RegexMatch(String pattern, String input)
        {
            return Regex.IsMatch(input, pattern);
        }

        public static bool RegexMatch(String pattern, String input, out GroupCollection groups)
        {
            Match match = Regex.Match(input, pattern);
            // Groups is set even when nothing matches, so check the returned bool before reading
            // it.
            groups = match.Groups;
            return match.Success;
        }

        public static String RegexReplace(String pattern, String input, String replacement)
        {
            return Regex.Replace(input, pattern, replacement);
        }
    }
}

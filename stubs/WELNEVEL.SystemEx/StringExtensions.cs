// Stand-in for WELNEVEL.SystemEx, which can't be had: only the members the program calls.
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace WELNEVEL.SystemEx.Extension.StringExtensions
{
    public static class StringExtensions
    {
        public const string APPLICATION_USERLOCAL_DIRECTORY = "APPLICATION_USERLOCAL_DIRECTORY";

        /// <summary>
        /// Replaces each $(NAME) with the environment variable NAME. APPLICATION_USERLOCAL_DIRECTORY,
        /// when the environment has none, is the user's local application data folder joined with
        /// the entry assembly's name. A variable that is not set stays as written.
        /// </summary>
        public static string EvaluateEnvironmentVariables(this string text)
        {
            return Regex.Replace(text, @"\$\((\w+)\)", match =>
            {
                string name = match.Groups[1].Value;
                string value = Environment.GetEnvironmentVariable(name);
                if (value == null && name == APPLICATION_USERLOCAL_DIRECTORY)
                {
                    value = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                         Assembly.GetEntryAssembly().GetName().Name);
                }
                return value ?? match.Value;
            });
        }
    }
}

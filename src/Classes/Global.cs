/*
 * Builds the SQL Server connection string from a connect.ini file located in the parent of the
 * current working directory, reading the Login section keys Host, DB, usr and pass. If the file is
 * missing, an empty string is returned. If usr is empty, Windows integrated authentication is
 * used; otherwise the user id is used together with the password, which is passed through
 * VaFunc.UGlobal.Pass before being embedded.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Linq;
using VaFunc.Ini;

namespace SE_connectservice.Classes
{
    public static class Global
    {
        static byte[] StringToByteArray(this string hex)
        {
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        /// <summary>
        /// Stellt den Connection-String für die Datenbank zusammen
        /// </summary>
        /// <returns></returns>
        public static string GetConnectionString()
        {
            string res = string.Empty;

            string CurPath = Directory.GetCurrentDirectory();
            DirectoryInfo dai = Directory.GetParent(CurPath);
            var pf = dai.FullName;
            string cfn = Path.Combine(pf, "connect.ini");
            if (!File.Exists(cfn)) return string.Empty;

            IniFile cfg = new IniFile(cfn);
            string host = cfg.IniRead("Login", "Host");
            string db = cfg.IniRead("Login", "DB");
            string usr = cfg.IniRead("Login", "usr");
            string pass = cfg.IniRead("Login", "pass");

            // Host and database go in unescaped, so a value containing ';' would change the
            // meaning of the connection string.
            res = $@"Server={host};Database={db};";
            if(usr == string.Empty)
            {
                // MultipleActiveResultSets is only added in the integrated-security branch.
                res += "Trusted_Connection=True;MultipleActiveResultSets=true;";
            } else
            {
                res += $@"User Id={usr};Password={VaFunc.UGlobal.Pass(pass)};";
            }

            return res;
        }
    }
}

/*
 * Looks up an IPv4 address's location in ipdata.txt, which sits next to this assembly. Each line
 * gives a start IP, an end IP and the location text, and the file is read once and kept in memory.
 * Addresses are compared as numbers, so a lookup is a linear scan that returns the first range
 * containing the address.
 */
using System;
using System.IO;

namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// IP所在地查询，数据为 yuedulib 旁的 ipdata.txt：每行 起始IP 结束IP 所在地
    /// </summary>
    public static class IPSearch
    {
        private static string[] _lines;

        /// <summary>
        /// 取IP所在地，* 按 0 计；查不到时为空字符串
        /// </summary>
        public static string GetIPLocal(string ip)
        {
            // Lazy one-time read. If the file is missing the read throws and the cache stays null,
            // so the next call tries again.
            if (_lines == null)
            {
                string dir = Path.GetDirectoryName(typeof(IPSearch).Assembly.Location);
                _lines = File.ReadAllLines(Path.Combine(dir, "ipdata.txt"));
            }

            long value = toNumber(ip);
            foreach (string line in _lines)
            {
                // A limit of 3 keeps the location whole even when it contains spaces. Lines with
                // fewer than three fields are skipped.
                string[] parts = line.Split(new char[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 3) continue;
                if (toNumber(parts[0]) <= value && value <= toNumber(parts[1]))
                    return parts[2].Trim();
            }
            return string.Empty;
        }

        private static long toNumber(string ip)
        {
            long value = 0;
            foreach (string part in ip.Trim().Split('.'))
            {
                value = value * 256 + (part == "*" ? 0 : long.Parse(part));
            }
            return value;
        }
    }
}

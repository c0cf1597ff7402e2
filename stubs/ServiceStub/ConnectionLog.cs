// The stand-in for the product's background service: its connection log, read from a plain text
// file in place of the Windows security event log (events 5156 allowed, 5157 blocked).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;

namespace WindowsFirewallControl.ServiceStub
{
    /// <summary>
    /// One entry a line, fields separated by '|':
    /// time|event|direction|program|process id|local address|local port|remote address|remote port|protocol
    /// e.g. 2026-12-13T15:30:00|5157|out|C:\Apps\app.exe|1234|192.168.1.2|50000|93.184.216.34|443|6
    /// Time is ISO 8601 local time, event 5156 or 5157, direction in or out, protocol the IANA
    /// number. Empty lines, lines starting with '#' and malformed lines are skipped.
    /// </summary>
    public class ConnectionLog
    {
        private readonly string m_File;
        private readonly object m_Lock = new object();
        private long m_Position;

        /// <summary>
        /// Entries already in the file count as read; ReadNew returns those appended later.
        /// </summary>
        public ConnectionLog(string file)
        {
            m_File = file;
            m_Position = File.Exists(file) ? new FileInfo(file).Length : 0;
        }

        /// <summary>
        /// The newest entries first, every one that matches, at most entries (all when entries is 0
        /// or less); direction 0 out, 1 in, other both; eventId 5156 or 5157, other both.
        /// </summary>
        public List<RuleData> GetConnections(int entries, int direction, int eventId)
        {
            List<RuleData> all;
            lock (m_Lock)
            {
                all = File.Exists(m_File) ? ParseLines(File.ReadAllLines(m_File)) : new List<RuleData>();
            }

            // Later lines are newer when their times are equal, so the file order is reversed
            // before the stable sort by time.
            all.Reverse();
            IEnumerable<RuleData> query = all.OrderByDescending(x => x.TimeGenerated)
                .Where(x => direction != 0 && direction != 1 || x.Direction == (RuleDirection)direction)
                .Where(x => eventId != 5156 && eventId != 5157 || x.Action == (eventId == 5157 ? RuleAction.Block : RuleAction.Allow));
            if (entries > 0)
                query = query.Take(entries);
            return query.ToList();
        }

        /// <summary>
        /// The complete lines appended since the last call.
        /// </summary>
        public List<RuleData> ReadNew()
        {
            lock (m_Lock)
            {
                if (!File.Exists(m_File))
                {
                    m_Position = 0;
                    return new List<RuleData>();
                }

                using (var stream = new FileStream(m_File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    // A shorter file was emptied or rewritten: read it from the start.
                    if (stream.Length < m_Position)
                        m_Position = 0;
                    stream.Position = m_Position;
                    var bytes = new byte[stream.Length - m_Position];
                    int read = 0;
                    while (read < bytes.Length)
                    {
                        int count = stream.Read(bytes, read, bytes.Length - read);
                        if (count == 0)
                            break;
                        read += count;
                    }

                    // A line still being written waits for its end of line.
                    int end = read == 0 ? -1 : Array.LastIndexOf(bytes, (byte)'\n', read - 1);
                    if (end < 0)
                        return new List<RuleData>();
                    m_Position += end + 1;
                    return ParseLines(Encoding.UTF8.GetString(bytes, 0, end + 1).Split('\n'));
                }
            }
        }

        /// <summary>
        /// Empties the file.
        /// </summary>
        public bool Clear()
        {
            lock (m_Lock)
            {
                try
                {
                    File.WriteAllText(m_File, string.Empty);
                    m_Position = 0;
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        private static List<RuleData> ParseLines(IEnumerable<string> lines)
        {
            return lines.Select(Parse).Where(x => x != null).ToList();
        }

        /// <summary>
        /// The entry as a rule of the program: Action Block for 5157, Allow for 5156. Null when
        /// the line is not an entry.
        /// </summary>
        public static RuleData Parse(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                return null;
            string[] fields = line.Split('|').Select(x => x.Trim()).ToArray();
            if (fields.Length != 10
                || !DateTime.TryParse(fields[0], CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime time)
                || fields[1] != "5156" && fields[1] != "5157"
                || fields[2] != "in" && fields[2] != "out"
                || fields[3].Length == 0
                || !int.TryParse(fields[4], NumberStyles.None, CultureInfo.InvariantCulture, out int processId)
                || !int.TryParse(fields[9], NumberStyles.None, CultureInfo.InvariantCulture, out int protocol))
                return null;

            string program = fields[3];
            return new RuleData
            {
                Name = FileName(program),
                Program = program,
                TimeGenerated = time,
                Action = fields[1] == "5157" ? RuleAction.Block : RuleAction.Allow,
                Direction = fields[2] == "in" ? RuleDirection.In : RuleDirection.Out,
                ProcessId = processId,
                LocalAddresses = fields[5],
                LocalPorts = fields[6],
                RemoteAddresses = fields[7],
                RemotePorts = fields[8],
                Protocol = protocol,
                Location = int.MaxValue
            };
        }

        /// <summary>
        /// The file name of a program's path, Windows or not.
        /// </summary>
        public static string FileName(string program)
        {
            return program.Substring(program.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }
    }
}

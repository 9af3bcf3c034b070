// Stand-in for Microsoft SQL Server, which can't be had here. It listens on 127.0.0.1 and speaks
// TDS 7.4 without encryption to System.Data.SqlClient, takes any SQL login, keeps each database
// (the connection's initial catalog) as one SQLite file in its data folder, made on first use from
// schema.sql, and runs the T-SQL that the project sends on SQLite: [dbo]. prefixes, IDENTITY columns,
// CREATE PROCEDURE (kept in the database file and listed in sysobjects), EXEC of a kept procedure with
// literal arguments, DECLAREd @variables and Subiekt's spIdentyfikator (the next free id of a table).
// Usage: SqlServer [port (1433)] [data folder (data)]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class Program
    {
        static readonly object _lock = new object();

        public static void Main(string[] args)
        {
            int iPort = args.Length > 0 ? int.Parse(args[0]) : 1433;
            string strDataDir = Path.GetFullPath(args.Length > 1 ? args[1] : "data");
            Directory.CreateDirectory(strDataDir);
            TcpListener listener = new TcpListener(IPAddress.Loopback, iPort);
            listener.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + iPort + ", data in " + strDataDir);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Sesja(client, strDataDir).Run()) { IsBackground = true }.Start();
            }
        }

        public static SqliteConnection OpenDatabase(string strDataDir, string strName)
        {
            string strPath = Path.Combine(strDataDir, (strName == "" ? "master" : strName) + ".db");
            lock (_lock)
            {
                bool bNowa = !File.Exists(strPath);
                SqliteConnection db = new SqliteConnection("Data Source=" + strPath);
                db.Open();
                // A database file that does not exist yet is created here from schema.sql, unlike
                // SQL Server, which refuses a login whose initial catalog does not exist.
                if (bNowa)
                {
                    using SqliteCommand cmd = new SqliteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")), db);
                    cmd.ExecuteNonQuery();
                }
                return db;
            }
        }
    }

    class Sesja
    {
        readonly TcpClient _client;
        readonly NetworkStream _stream;
        readonly string _strDataDir;
        SqliteConnection _db;
        byte _packetId;

        public Sesja(TcpClient client, string strDataDir)
        {
            _client = client;
            _stream = client.GetStream();
            _strDataDir = strDataDir;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] msg;
                while ((msg = ReadMessage(out type)) != null)
                {
                    if (type == 0x12)
                    {
                        Send(Prelogin());
                    }
                    else if (type == 0x10)
                    {
                        Send(Login(msg));
                    }
                    else if (type == 0x01)
                    {
                        int iHeaders = BitConverter.ToInt32(msg, 0);
                        Send(Batch(Encoding.Unicode.GetString(msg, iHeaders, msg.Length - iHeaders)));
                    }
                    else
                    {
                        // Any other message type gets an error here, including the RPC requests
                        // that SqlClient sends for stored procedure calls and for commands with
                        // parameters, whereas SQL Server runs them.
                        TokenWriter w = new TokenWriter();
                        w.Error("Message type " + type + " is not supported by the SQL Server stand-in");
                        Send(w);
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                _db?.Dispose();
                _client.Close();
            }
        }

        byte[] ReadMessage(out byte type)
        {
            MemoryStream msg = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadExactly(header))
                {
                    return null;
                }
                type = header[0];
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(data))
                {
                    return null;
                }
                msg.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return msg.ToArray();
                }
            }
        }

        bool ReadExactly(byte[] buffer)
        {
            int iRead = 0;
            while (iRead < buffer.Length)
            {
                int n = _stream.Read(buffer, iRead, buffer.Length - iRead);
                if (n == 0)
                {
                    return false;
                }
                iRead += n;
            }
            return true;
        }

        void Send(TokenWriter w)
        {
            byte[] data = w.ToArray();
            int iOffset = 0;
            do
            {
                int n = Math.Min(4096 - 8, data.Length - iOffset);
                bool bLast = iOffset + n == data.Length;
                byte[] header = { 0x04, (byte)(bLast ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, _packetId++, 0 };
                _stream.Write(header, 0, 8);
                _stream.Write(data, iOffset, n);
                iOffset += n;
            }
            while (iOffset < data.Length);
        }

        TokenWriter Prelogin()
        {
            TokenWriter w = new TokenWriter();
            byte[][] options = { new byte[] { 0x0F, 0x00, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[0], new byte[] { 0x00 } };
            int iOffset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Bytes((byte)i, (byte)(iOffset >> 8), (byte)iOffset, 0, (byte)options[i].Length);
                iOffset += options[i].Length;
            }
            w.Bytes(0xFF);
            foreach (byte[] option in options)
            {
                w.Bytes(option);
            }
            return w;
        }

        TokenWriter Login(byte[] msg)
        {
            string strBaza = Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, 68), BitConverter.ToUInt16(msg, 70) * 2);
            _db = Program.OpenDatabase(_strDataDir, strBaza);
            TokenWriter w = new TokenWriter();
            w.EnvChange(1, w.BVarChar(strBaza).Concat(w.BVarChar("master")).ToArray());
            w.EnvChange(7, new byte[] { 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });
            w.EnvChange(4, w.BVarChar("4096").Concat(w.BVarChar("4096")).ToArray());
            byte[] ack = new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 }.Concat(w.BVarChar("SqlServer")).Concat(new byte[] { 15, 0, 0x07, 0xD0 }).ToArray();
            w.Bytes(0xAD);
            w.UShort(ack.Length);
            w.Bytes(ack);
            w.Done(0, 0);
            return w;
        }

        TokenWriter Batch(string strSql)
        {
            TokenWriter w = new TokenWriter();
            try
            {
                Execute(strSql.Trim(), new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), w);
                w.Done(0, 0);
            }
            catch (Exception e)
            {
                w.Error(e.Message);
            }
            return w;
        }

        void Execute(string strSql, Dictionary<string, object> vars, TokenWriter w)
        {
            Match m;
            if ((m = Regex.Match(strSql, @"^CREATE\s+PROC(?:EDURE)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                string strParams = string.Join(",", Regex.Matches(m.Groups[2].Value, @"@\w+").Select(p => p.Value));
                Run("INSERT INTO sysprocedures (name, params, body) VALUES (@n, @p, @b)", new Dictionary<string, object> { { "@n", m.Groups[1].Value }, { "@p", strParams }, { "@b", m.Groups[3].Value } }, w);
            }
            else if ((m = Regex.Match(strSql, @"^EXEC(?:UTE)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                Exec(m.Groups[1].Value, m.Groups[2].Value, vars, w);
            }
            else if ((m = Regex.Match(strSql, @"^DECLARE\s+(@\w+)", RegexOptions.IgnoreCase)).Success)
            {
                vars[m.Groups[1].Value] = null;
            }
            else
            {
                strSql = Regex.Replace(strSql, @"\[?dbo\]?\.", "", RegexOptions.IgnoreCase);
                strSql = Regex.Replace(strSql, @"\[?int\]?\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
                Run(strSql, vars, w);
            }
        }

        void Exec(string strProc, string strArgs, Dictionary<string, object> vars, TokenWriter w)
        {
            List<object> args = new List<object>();
            List<string> argVars = new List<string>();
            foreach (Match a in Regex.Matches(strArgs, @"'((?:[^']|'')*)'|(@\w+)|(-?\d+(?:\.\d+)?)"))
            {
                argVars.Add(a.Groups[2].Success ? a.Groups[2].Value : null);
                if (a.Groups[1].Success)
                {
                    args.Add(a.Groups[1].Value.Replace("''", "'"));
                }
                else if (a.Groups[2].Success)
                {
                    args.Add(vars.TryGetValue(a.Value, out object v) ? v : throw new Exception("Must declare the scalar variable \"" + a.Value + "\"."));
                }
                else
                {
                    args.Add(a.Value.Contains('.') ? double.Parse(a.Value, System.Globalization.CultureInfo.InvariantCulture) : (object)long.Parse(a.Value));
                }
            }
            if (strProc.Equals("spIdentyfikator", StringComparison.OrdinalIgnoreCase))
            {
                string strTable = Regex.Replace((string)args[0], @"\W", "");
                string strIdColumn = Scalar("SELECT name FROM pragma_table_info('" + strTable + "') ORDER BY cid LIMIT 1")?.ToString() ?? throw new Exception("Invalid object name '" + strTable + "'.");
                vars[argVars[2]] = Scalar("SELECT COALESCE(MAX(" + strIdColumn + "), 0) + 1 FROM " + strTable);
                return;
            }
            string strParams, strBody;
            using (SqliteCommand cmd = new SqliteCommand("SELECT params, body FROM sysprocedures WHERE name = @n COLLATE NOCASE", _db))
            {
                cmd.Parameters.AddWithValue("@n", strProc);
                using SqliteDataReader r = cmd.ExecuteReader();
                if (!r.Read())
                {
                    throw new Exception("Could not find stored procedure '" + strProc + "'.");
                }
                strParams = r.GetString(0);
                strBody = r.GetString(1).Trim();
            }
            string[] parametry = strParams.Split(',', StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, object> locals = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < parametry.Length; i++)
            {
                // Parameter types and defaults are not stored, so a parameter with no matching
                // argument is set to NULL, while SQL Server applies the parameter's default or
                // reports that the parameter was not supplied.
                locals[parametry[i]] = i < args.Count ? args[i] : null;
            }
            strBody = Regex.Replace(strBody, @"^BEGIN\b(.*)\bEND$", "$1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // The body is cut at every line break and semicolon and each piece runs on its own, so
            // a statement written over several lines is split apart, whereas SQL Server runs the
            // whole body as one unit.
            foreach (string strStatement in strBody.Split('\n', ';'))
            {
                if (strStatement.Trim() != "")
                {
                    Execute(strStatement.Trim(), locals, w);
                }
            }
        }

        object Scalar(string strSql)
        {
            using SqliteCommand cmd = new SqliteCommand(strSql, _db);
            return cmd.ExecuteScalar();
        }

        void Run(string strSql, Dictionary<string, object> vars, TokenWriter w)
        {
            using SqliteCommand cmd = new SqliteCommand(strSql, _db);
            foreach (string strName in Regex.Matches(strSql, @"@\w+").Select(p => p.Value).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (vars.TryGetValue(strName, out object v))
                {
                    cmd.Parameters.AddWithValue(strName, v ?? DBNull.Value);
                }
            }
            using SqliteDataReader r = cmd.ExecuteReader();
            do
            {
                if (r.FieldCount > 0)
                {
                    List<object[]> rows = new List<object[]>();
                    while (r.Read())
                    {
                        object[] row = new object[r.FieldCount];
                        r.GetValues(row);
                        rows.Add(row);
                    }
                    w.ResultSet(r, rows);
                }
            }
            while (r.NextResult());
            w.Done(0x10, Math.Max(r.RecordsAffected, 0));
        }
    }

    class TokenWriter
    {
        readonly MemoryStream _ms = new MemoryStream();
        long _lastDone = -1;

        public byte[] ToArray()
        {
            return _ms.ToArray();
        }

        public void Bytes(params byte[] bytes)
        {
            _ms.Write(bytes, 0, bytes.Length);
        }

        public void UShort(int i)
        {
            Bytes((byte)i, (byte)(i >> 8));
        }

        public byte[] BVarChar(string s)
        {
            return new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
        }

        public void EnvChange(byte type, byte[] values)
        {
            Bytes(0xE3);
            UShort(values.Length + 1);
            Bytes(type);
            Bytes(values);
        }

        // a DONE that another follows gets the "more" bit
        public void Done(int iStatus, long lCount)
        {
            if (_lastDone >= 0)
            {
                _ms.GetBuffer()[_lastDone] |= 0x01;
            }
            _lastDone = _ms.Length + 1;
            Bytes(0xFD);
            UShort(iStatus);
            UShort(0);
            Bytes(BitConverter.GetBytes(lCount));
        }

        public void Error(string strMessage)
        {
            byte[] tekst = Encoding.Unicode.GetBytes(strMessage);
            byte[] serwer = BVarChar("SqlServer");
            Bytes(0xAA);
            UShort(4 + 1 + 1 + 2 + tekst.Length + serwer.Length + 1 + 4);
            // Every error carries number 50000, state 1 and class 16 whatever went wrong, while
            // SQL Server reports the number and severity of the actual error.
            Bytes(BitConverter.GetBytes(50000));
            Bytes(1, 16);
            UShort(strMessage.Length);
            Bytes(tekst);
            Bytes(serwer);
            Bytes(0);
            Bytes(BitConverter.GetBytes(1));
            Done(0x02, 0);
        }

        // column kinds: 4 = INT, 8 = BIGINT, 'f' = FLOAT, 's' = NVARCHAR
        public void ResultSet(SqliteDataReader r, List<object[]> rows)
        {
            char[] kinds = new char[r.FieldCount];
            Bytes(0x81);
            UShort(r.FieldCount);
            for (int i = 0; i < r.FieldCount; i++)
            {
                // Each column's TDS type is taken from the values returned, and from the declared
                // SQLite type only when all of them are NULL. The same column can therefore come
                // back as INT, BIGINT, FLOAT or NVARCHAR from one query to the next, unlike SQL
                // Server, which reports the column's declared type.
                List<object> values = rows.Select(row => row[i]).Where(v => v != DBNull.Value).ToList();
                string strDeclared = values.Count > 0 ? "" : r.GetDataTypeName(i).ToUpperInvariant();
                if (values.Count > 0 ? values.All(v => v is long) : strDeclared.Contains("INT"))
                {
                    kinds[i] = values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? (char)4 : (char)8;
                    Bytes(0, 0, 0, 0, 1, 0, 0x26, (byte)kinds[i]);
                }
                else if (values.Count > 0 ? values.All(v => v is long || v is double) : Regex.IsMatch(strDeclared, "REAL|FLOA|DOUB"))
                {
                    kinds[i] = 'f';
                    Bytes(0, 0, 0, 0, 1, 0, 0x6D, 8);
                }
                else
                {
                    kinds[i] = 's';
                    Bytes(0, 0, 0, 0, 1, 0, 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34);
                }
                Bytes(BVarChar(r.GetName(i)));
            }
            foreach (object[] row in rows)
            {
                Bytes(0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    if (row[i] == DBNull.Value)
                    {
                        if (kinds[i] == 's')
                        {
                            UShort(0xFFFF);
                        }
                        else
                        {
                            Bytes(0);
                        }
                    }
                    else if (kinds[i] == 4)
                    {
                        Bytes(4);
                        Bytes(BitConverter.GetBytes((int)(long)row[i]));
                    }
                    else if (kinds[i] == 8)
                    {
                        Bytes(8);
                        Bytes(BitConverter.GetBytes((long)row[i]));
                    }
                    else if (kinds[i] == 'f')
                    {
                        Bytes(8);
                        Bytes(BitConverter.GetBytes(Convert.ToDouble(row[i])));
                    }
                    else
                    {
                        byte[] tekst = Encoding.Unicode.GetBytes(Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture));
                        UShort(tekst.Length);
                        Bytes(tekst);
                    }
                }
            }
            Done(0x10, rows.Count);
        }
    }
}

// Stand-in for SQL Server, not the product itself: one client connection, spoken to in as much TDS
// 7.4 as System.Data.SqlClient sends (PRELOGIN without TLS, LOGIN7, SQL batches, sp_executesql).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class TdsSession
    {
        private const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
        private const int PacketSize = 4096;
        // Latin1_General, case-insensitive: the default collation the client writes into its
        // NVARCHAR parameters.
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly Catalog catalog;
        private readonly MemoryStream response = new MemoryStream();
        private readonly BinaryWriter writer;
        private byte doneToken = DoneToken;

        public TdsSession(TcpClient client, Catalog catalog)
        {
            this.client = client;
            this.catalog = catalog;
            stream = client.GetStream();
            writer = new BinaryWriter(response, Encoding.Unicode);
        }

        /// <summary>
        /// The database the session's statements run in.
        /// </summary>
        public string Database { get; set; }

        public Catalog Catalog
        {
            get { return catalog; }
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(out type)) != null)
                {
                    bool keepOpen = true;
                    switch (type)
                    {
                        case 0x12:
                            PreLogin();
                            break;
                        case 0x10:
                            keepOpen = Login(message);
                            break;
                        case 0x01:
                            SqlBatch(message);
                            break;
                        case 0x03:
                            Rpc(message);
                            break;
                        default:
                            // An attention message (type 6) also lands here and gets an error,
                            // unlike SQL Server, which answers it with a DONE carrying the
                            // attention flag.
                            WriteError(new SqlError(40000, "The SQL Server stand-in does not take TDS messages of type " + type + "."));
                            WriteDone(DoneToken, DoneError, 0, 0);
                            break;
                    }
                    Send();
                    if (!keepOpen)
                    {
                        break;
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        private byte[] ReadMessage(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            while (true)
            {
                if (stream.ReadAtLeast(header, 8, false) < 8)
                {
                    type = 0;
                    return null;
                }
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                stream.ReadExactly(body);
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        /// <summary>
        /// Sends what the tokens wrote as one reply, in packets the client's buffer holds.
        /// </summary>
        private void Send()
        {
            byte[] data = response.ToArray();
            response.SetLength(0);
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
        }

        /// <summary>
        /// Answers with the server version and encryption "not supported", so no TLS follows.
        /// </summary>
        private void PreLogin()
        {
            byte[][] options = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] order = { 0x00, 0x01, 0x02, 0x04 };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                writer.Write(order[i]);
                WriteBigEndian((ushort)offset);
                WriteBigEndian((ushort)options[i].Length);
                offset += options[i].Length;
            }
            writer.Write((byte)0xFF);
            foreach (byte[] option in options)
            {
                writer.Write(option);
            }
        }

        /// <summary>
        /// Opens the database the login names, else master; an unknown one fails the login.
        /// </summary>
        private bool Login(byte[] message)
        {
            // Only the database name is read from the login; user name and password are never
            // checked, unlike SQL Server, which authenticates the login.
            int offset = BitConverter.ToUInt16(message, 68);
            int length = BitConverter.ToUInt16(message, 70);
            string database = length == 0 ? "master" : Encoding.Unicode.GetString(message, offset, length * 2);
            if (!catalog.Exists(database))
            {
                WriteError(new SqlError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed."));
                WriteDone(DoneToken, DoneError, 0, 0);
                return false;
            }
            Database = database;
            WriteEnvChange(1, database, "master");
            writer.Write((byte)0xE3);
            writer.Write((ushort)8);
            writer.Write((byte)7);
            writer.Write((byte)5);
            writer.Write(Collation);
            writer.Write((byte)0);
            WriteEnvChange(4, PacketSize.ToString(CultureInfo.InvariantCulture), PacketSize.ToString(CultureInfo.InvariantCulture));
            string program = "SQL Server stand-in";
            writer.Write((byte)0xAD);
            writer.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            writer.Write((byte)1);
            writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(program);
            writer.Write(new byte[] { 11, 0, 0x0C, 0x38 });
            WriteDone(DoneToken, 0, 0, 0);
            return true;
        }

        private void SqlBatch(byte[] message)
        {
            int headers = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
            Execute(sql, new Dictionary<string, object>(), DoneToken);
        }

        /// <summary>
        /// Runs sp_executesql: its first parameter is the statement, its second declares the
        /// others, which are bound by name.
        /// </summary>
        private void Rpc(byte[] message)
        {
            int position = BitConverter.ToInt32(message, 0);
            ushort nameLength = BitConverter.ToUInt16(message, position);
            position += 2;
            string procedure;
            if (nameLength == 0xFFFF)
            {
                procedure = BitConverter.ToUInt16(message, position) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(message, position);
                position += 2;
            }
            else
            {
                procedure = Encoding.Unicode.GetString(message, position, nameLength * 2);
                position += nameLength * 2;
            }
            position += 2;

            List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
            while (position < message.Length)
            {
                string name = Encoding.Unicode.GetString(message, position + 1, message[position] * 2);
                position += 1 + message[position] * 2 + 1;
                values.Add(new KeyValuePair<string, object>(name, ReadValue(message, ref position)));
            }

            // Any other procedure called by RPC fails here, where SQL Server would run it.
            if (!string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
            {
                WriteError(new SqlError(2812, "Could not find stored procedure '" + procedure + "'."));
                WriteDone(DoneProcToken, DoneError, 0, 0);
                return;
            }
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // values[1], the declaration list, is skipped, so each parameter is bound as the
            // string the client sent, unlike SQL Server, which gives it the type declared there.
            for (int i = 2; i < values.Count; i++)
            {
                parameters[values[i].Key] = values[i].Value;
            }
            Execute((string)values[0].Value, parameters, DoneInProcToken);
        }

        /// <summary>
        /// Reads one RPC parameter value: NVARCHAR, in its short or its PLP (max) form.
        /// </summary>
        private static object ReadValue(byte[] message, ref int position)
        {
            byte type = message[position];
            if (type != 0xE7)
            {
                throw new SqlError(8009, "The SQL Server stand-in takes NVARCHAR parameters only, not type 0x" + type.ToString("X2") + ".");
            }
            ushort maxLength = BitConverter.ToUInt16(message, position + 1);
            position += 1 + 2 + 5;
            if (maxLength != 0xFFFF)
            {
                ushort length = BitConverter.ToUInt16(message, position);
                position += 2;
                if (length == 0xFFFF)
                {
                    return null;
                }
                position += length;
                return Encoding.Unicode.GetString(message, position - length, length);
            }
            ulong total = BitConverter.ToUInt64(message, position);
            position += 8;
            if (total == ulong.MaxValue)
            {
                return null;
            }
            MemoryStream text = new MemoryStream();
            int chunk;
            while ((chunk = BitConverter.ToInt32(message, position)) != 0)
            {
                text.Write(message, position + 4, chunk);
                position += 4 + chunk;
            }
            position += 4;
            return Encoding.Unicode.GetString(text.ToArray());
        }

        /// <summary>
        /// Runs the statements; the first failing one ends them with an ERROR token.
        /// </summary>
        private void Execute(string sql, Dictionary<string, object> parameters, byte statementDone)
        {
            doneToken = statementDone;
            byte finalToken = statementDone == DoneInProcToken ? DoneProcToken : DoneToken;
            try
            {
                new Batch(this, sql, parameters).Run();
            }
            catch (Exception e)
            {
                // Statements after the failing one never run, unlike SQL Server, where many
                // errors, a constraint violation among them, end only their own statement.
                WriteError(e);
                WriteDone(finalToken, DoneError, 0, 0);
                return;
            }
            if (finalToken == DoneProcToken)
            {
                writer.Write((byte)0x79);
                writer.Write(0);
            }
            WriteDone(finalToken, 0, 0, 0);
        }

        /// <summary>
        /// Sends a result set: integer columns as INTN, the rest as NVARCHAR(max).
        /// </summary>
        public void WriteRows(SqliteDataReader reader)
        {
            int count = reader.FieldCount;
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[count];
                reader.GetValues(row);
                rows.Add(row);
            }
            bool[] integer = new bool[count];
            for (int i = 0; i < count; i++)
            {
                // SQLite types each value: a column is an integer one when all its values are,
                // or, with none, when its declared type says so.
                bool hasValue = false;
                integer[i] = true;
                foreach (object[] row in rows)
                {
                    hasValue |= !(row[i] is DBNull);
                    integer[i] &= row[i] is long || row[i] is DBNull;
                }
                integer[i] &= hasValue || DeclaredType(reader, i).Contains("INT");
            }

            writer.Write((byte)0x81);
            writer.Write((ushort)count);
            for (int i = 0; i < count; i++)
            {
                writer.Write(0);
                writer.Write((ushort)0x0001);
                if (integer[i])
                {
                    writer.Write((byte)0x26);
                    writer.Write((byte)8);
                }
                else
                {
                    writer.Write((byte)0xE7);
                    writer.Write((ushort)0xFFFF);
                    writer.Write(Collation);
                }
                WriteBVarChar(reader.GetName(i));
            }
            foreach (object[] row in rows)
            {
                writer.Write((byte)0xD1);
                for (int i = 0; i < count; i++)
                {
                    if (integer[i])
                    {
                        writer.Write((byte)(row[i] is DBNull ? 0 : 8));
                        if (!(row[i] is DBNull))
                        {
                            writer.Write((long)row[i]);
                        }
                    }
                    else if (row[i] is DBNull)
                    {
                        writer.Write(ulong.MaxValue);
                    }
                    else
                    {
                        // A REAL comes out as its invariant-culture text and a BLOB as the type
                        // name that Convert.ToString gives a byte array, unlike SQL Server, which
                        // sends float and varbinary values in their own types.
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                        writer.Write((ulong)text.Length);
                        if (text.Length > 0)
                        {
                            writer.Write(text.Length);
                            writer.Write(text);
                        }
                        writer.Write(0);
                    }
                }
            }
            WriteStatementDone(DoneMore | DoneCount, 0xC1, rows.Count);
        }

        private static string DeclaredType(SqliteDataReader reader, int column)
        {
            try
            {
                return reader.GetDataTypeName(column).ToUpperInvariant();
            }
            catch (Exception)
            {
                return "";
            }
        }

        public void WriteStatementDone(ushort status, ushort command, long count)
        {
            WriteDone(doneToken, status, command, count);
        }

        public void WriteEnvChange(byte type, string newValue, string oldValue)
        {
            writer.Write((byte)0xE3);
            writer.Write((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2));
            writer.Write(type);
            WriteBVarChar(newValue);
            WriteBVarChar(oldValue);
        }

        private void WriteDone(byte token, ushort status, ushort command, long count)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write(command);
            writer.Write(count);
        }

        private void WriteError(Exception error)
        {
            int number = error is SqlError ? ((SqlError)error).Number : 50000;
            string message = error is SqliteException ? ((SqliteException)error).Message.Replace("SQLite Error", "Error") : error.Message;
            string server = "SqlServer";
            writer.Write((byte)0xAA);
            writer.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            writer.Write(number);
            writer.Write((byte)1);
            writer.Write((byte)16);
            writer.Write((ushort)message.Length);
            writer.Write(Encoding.Unicode.GetBytes(message));
            WriteBVarChar(server);
            writer.Write((byte)0);
            writer.Write(1);
        }

        private void WriteBVarChar(string value)
        {
            writer.Write((byte)value.Length);
            writer.Write(Encoding.Unicode.GetBytes(value));
        }

        private void WriteBigEndian(ushort value)
        {
            writer.Write((byte)(value >> 8));
            writer.Write((byte)value);
        }
    }
}

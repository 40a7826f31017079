// Stand-in for SQL Server, which can't be had here: a small TDS 7.4 server on 127.0.0.1 that hands each
// request on to MariaDB. The database and the user named at login pick the MariaDB database and account;
// `Exec name args` batches and RPC calls become CALL name(...) with the missing trailing arguments NULL,
// other SQL passes through; result sets, row counts, errors and transactions go back in TDS.
// Usage: TdsServer <port> [mariadb host]
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
string mariaDbHost = args.Length > 1 ? args[1] : "127.0.0.1";
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, mariaDbHost).Run());
}

class TdsSession
{
    private readonly TcpClient client;
    private readonly Stream stream;
    private readonly string mariaDbHost;
    private MySqlConnection connection;
    private MySqlTransaction transaction;
    private byte packetId;

    public TdsSession(TcpClient client, string mariaDbHost)
    {
        this.client = client;
        this.mariaDbHost = mariaDbHost;
        stream = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte[] message = ReadMessage(out byte type, out bool reset);
                // A reset-connection flag only rolls back an open transaction here. SQL Server
                // also resets the rest of the session state, such as temporary tables and SET
                // options.
                if (reset && transaction != null)
                {
                    transaction.Rollback();
                    transaction = null;
                }
                // Packet types other than these five get no reply, so an attention request is
                // ignored here. SQL Server acknowledges attention with a DONE token.
                switch (type)
                {
                    case 0x12: Send(PreLoginResponse()); break;
                    case 0x10: Send(Login(message)); break;
                    case 0x01: Send(Execute(() => SqlBatch(Encoding.Unicode.GetString(message, SkipHeaders(message), message.Length - SkipHeaders(message))), 0xFD)); break;
                    case 0x03: Send(Execute(() => Rpc(message), 0xFE)); break;
                    case 0x0E: Send(Execute(() => TransactionRequest(message), 0xFD)); break;
                }
            }
        }
        catch (EndOfStreamException)
        {
        }
        catch (IOException)
        {
        }
        finally
        {
            connection?.Dispose();
            client.Dispose();
        }
    }

    private byte[] ReadMessage(out byte type, out bool reset)
    {
        var message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        reset = false;
        byte status;
        do
        {
            stream.ReadExactly(header);
            type = header[0];
            status = header[1];
            reset |= (status & 0x08) != 0;
            byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(data);
            message.Write(data);
        } while ((status & 0x01) == 0);
        return message.ToArray();
    }

    private void Send(byte[] data)
    {
        const int packetData = 4088;
        for (int offset = 0; offset < data.Length || offset == 0; offset += packetData)
        {
            int length = Math.Min(packetData, data.Length - offset);
            bool last = offset + length >= data.Length;
            byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 };
            stream.Write(header);
            stream.Write(data, offset, length);
            if (last)
            {
                break;
            }
        }
    }

    private static byte[] PreLoginResponse()
    {
        // VERSION at 11 (6 bytes), ENCRYPTION at 17 (1 byte: not supported), terminator
        return new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 };
    }

    private byte[] Login(byte[] login)
    {
        string Field(int at) => Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, at), BitConverter.ToUInt16(login, at + 2) * 2);
        byte[] password = login.AsSpan(BitConverter.ToUInt16(login, 44), BitConverter.ToUInt16(login, 46) * 2).ToArray();
        for (int i = 0; i < password.Length; i++)
        {
            int b = password[i] ^ 0xA5;
            password[i] = (byte)((b << 4 | b >> 4) & 0xFF);
        }
        string database = Field(68);
        var builder = new MySqlConnectionStringBuilder
        {
            Server = mariaDbHost, UserID = Field(40), Password = Encoding.Unicode.GetString(password), Database = database,
        };
        var response = new TokenWriter();
        try
        {
            connection = new MySqlConnection(builder.ConnectionString);
            connection.Open();
        }
        catch (MySqlException ex)
        {
            response.Error(18456, ex.Message);
            response.Write(Done(0xFD, 0x02, 0));
            return response.ToArray();
        }
        response.EnvChange(1, Encoding.Unicode.GetBytes(database), Array.Empty<byte>(), true);
        response.EnvChange(7, Collation, Array.Empty<byte>(), false);
        byte[] program = Encoding.Unicode.GetBytes("TdsServer");
        response.Byte(0xAD);
        response.UShort(1 + 4 + 1 + program.Length + 4);
        response.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(program.Length / 2) });
        response.Write(program);
        response.Write(new byte[] { 1, 0, 0, 0 });
        response.Write(Done(0xFD, 0, 0));
        return response.ToArray();
    }

    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    private static int SkipHeaders(byte[] message)
    {
        return (int)BitConverter.ToUInt32(message, 0);
    }

    private static byte[] Done(byte token, ushort status, long rows)
    {
        var done = new TokenWriter();
        done.Byte(token);
        done.UShort(status);
        done.UShort(0);
        done.Write(BitConverter.GetBytes(rows));
        return done.ToArray();
    }

    private byte[] Execute(Func<TokenWriter> request, byte doneToken)
    {
        try
        {
            return request().ToArray();
        }
        catch (Exception ex)
        {
            var response = new TokenWriter();
            // Failures that aren't MariaDB errors all get number 50000. MariaDB errors keep
            // MariaDB's numbers, which differ from SQL Server's for the same condition.
            response.Error(ex is MySqlException mySqlException ? mySqlException.Number : 50000, ex.Message);
            response.Write(Done(doneToken, 0x02, 0));
            return response.ToArray();
        }
    }

    private TokenWriter TransactionRequest(byte[] message)
    {
        int requestType = BitConverter.ToUInt16(message, SkipHeaders(message));
        var response = new TokenWriter();
        // Only one transaction is kept per session, and its descriptor is always 1. SQL Server
        // issues a distinct descriptor for each transaction.
        byte[] descriptor = BitConverter.GetBytes(1L);
        if (requestType == 5)
        {
            transaction = connection.BeginTransaction();
            response.EnvChange(8, descriptor, Array.Empty<byte>(), false);
        }
        else if (transaction != null)
        {
            if (requestType == 7)
            {
                transaction.Commit();
            }
            else
            {
                transaction.Rollback();
            }
            transaction = null;
            response.EnvChange((byte)(requestType == 7 ? 9 : 10), Array.Empty<byte>(), descriptor, false);
        }
        response.Write(Done(0xFD, 0, 0));
        return response;
    }

    private static readonly Regex ExecPattern = new Regex(@"^\s*exec(?:ute)?\s+\[?(\w+)\]?(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    private static readonly Regex ArgumentPattern = new Regex(@"\G\s*(?:@(\w+)\s*=\s*)?(?:N?'((?:[^']|'')*)'|([^,\s]+))\s*(?:,|$)", RegexOptions.IgnoreCase);

    private TokenWriter SqlBatch(string sql)
    {
        Match exec = ExecPattern.Match(sql);
        if (!exec.Success)
        {
            // Anything that isn't an EXEC goes to MariaDB unchanged, so T-SQL that MariaDB can't
            // parse fails here though SQL Server would run it.
            return Run(NewCommand(sql), 0xFD);
        }
        var arguments = new List<(string Name, object Value)>();
        foreach (Match argument in ArgumentPattern.Matches(exec.Groups[2].Value.Trim()))
        {
            object value;
            if (argument.Groups[2].Success)
            {
                value = argument.Groups[2].Value.Replace("''", "'");
            }
            else if (argument.Groups[3].Value.Equals("NULL", StringComparison.OrdinalIgnoreCase))
            {
                value = DBNull.Value;
            }
            else if (long.TryParse(argument.Groups[3].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number))
            {
                value = number;
            }
            else
            {
                // Only literal arguments are taken. A variable such as @x fails to parse and comes
                // back as error 50000, where SQL Server would accept it.
                value = double.Parse(argument.Groups[3].Value, CultureInfo.InvariantCulture);
            }
            arguments.Add((argument.Groups[1].Success ? argument.Groups[1].Value : null, value));
        }
        return Call(exec.Groups[1].Value, arguments, 0xFD);
    }

    private TokenWriter Rpc(byte[] message)
    {
        var reader = new BinaryReader(new MemoryStream(message));
        reader.BaseStream.Position = SkipHeaders(message);
        string procedure = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
        reader.ReadUInt16();
        var arguments = new List<(string Name, object Value)>();
        while (reader.BaseStream.Position < message.Length)
        {
            string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2)).TrimStart('@');
            reader.ReadByte();
            arguments.Add((name, ReadValue(reader)));
        }
        return Call(procedure, arguments, 0xFE);
    }

    private static object ReadValue(BinaryReader reader)
    {
        byte type = reader.ReadByte();
        switch (type)
        {
            case 0x26:
            case 0x6D:
            case 0x68:
                {
                    reader.ReadByte();
                    byte length = reader.ReadByte();
                    byte[] data = reader.ReadBytes(length);
                    if (length == 0)
                    {
                        return DBNull.Value;
                    }
                    if (type == 0x68)
                    {
                        return data[0] != 0;
                    }
                    if (type == 0x6D)
                    {
                        return BitConverter.ToDouble(data);
                    }
                    return length == 8 ? BitConverter.ToInt64(data) : BitConverter.ToInt32(data);
                }
            case 0xE7:
                {
                    reader.ReadBytes(7);
                    ushort length = reader.ReadUInt16();
                    return length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(reader.ReadBytes(length));
                }
            default:
                // Parameter types other than the few handled above fail the whole call with error
                // 50000, where SQL Server accepts them.
                throw new NotSupportedException("TDS type 0x" + type.ToString("X2") + " is not supported by this stand-in");
        }
    }

    private TokenWriter Call(string procedure, List<(string Name, object Value)> arguments, byte doneToken)
    {
        var names = new List<string>();
        using (MySqlCommand lookup = NewCommand("SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name AND PARAMETER_NAME IS NOT NULL ORDER BY ORDINAL_POSITION"))
        {
            lookup.Parameters.AddWithValue("@name", procedure);
            using MySqlDataReader reader = lookup.ExecuteReader();
            while (reader.Read())
            {
                names.Add(reader.GetString(0));
            }
        }
        object[] values = Enumerable.Repeat<object>(DBNull.Value, Math.Max(names.Count, arguments.Count)).ToArray();
        int position = 0;
        foreach ((string name, object value) in arguments)
        {
            int named = names.FindIndex(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
            // A named argument the procedure doesn't have is placed by position here. SQL Server
            // rejects a parameter name the procedure doesn't declare.
            values[named >= 0 ? named : position++] = value;
        }
        MySqlCommand command = NewCommand("CALL `" + procedure + "`(" + string.Join(", ", values.Select((v, i) => "@p" + i)) + ")");
        for (int i = 0; i < values.Length; i++)
        {
            command.Parameters.AddWithValue("@p" + i, values[i]);
        }
        return Run(command, doneToken);
    }

    private MySqlCommand NewCommand(string sql)
    {
        return new MySqlCommand(sql, connection, transaction);
    }

    private static TokenWriter Run(MySqlCommand command, byte doneToken)
    {
        var response = new TokenWriter();
        using (command)
        using (MySqlDataReader reader = command.ExecuteReader())
        {
            do
            {
                if (reader.FieldCount > 0)
                {
                    response.ResultSet(reader);
                    response.Write(Done(doneToken == 0xFE ? (byte)0xFF : (byte)0xFD, 0x11, reader.RecordsAffected));
                }
            } while (reader.NextResult());
            response.Write(Done(doneToken, 0x10, Math.Max(reader.RecordsAffected, 0)));
        }
        return response;
    }
}

class TokenWriter : MemoryStream
{
    public void Byte(byte value) => WriteByte(value);

    public void UShort(int value) => Write(BitConverter.GetBytes((ushort)value));

    public void Text(string value, bool longLength)
    {
        byte[] text = Encoding.Unicode.GetBytes(value ?? "");
        if (longLength)
        {
            UShort(text.Length / 2);
        }
        else
        {
            Byte((byte)(text.Length / 2));
        }
        Write(text);
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue, bool text)
    {
        int unit = text ? 2 : 1;
        Byte(0xE3);
        UShort(3 + newValue.Length + oldValue.Length);
        Byte(type);
        Byte((byte)(newValue.Length / unit));
        Write(newValue);
        Byte((byte)(oldValue.Length / unit));
        Write(oldValue);
    }

    public void Error(int number, string message)
    {
        var error = new TokenWriter();
        error.Write(BitConverter.GetBytes(number));
        error.Byte(1);
        error.Byte(16);
        error.Text(message, true);
        error.Text("", false);
        error.Text("", false);
        error.Write(BitConverter.GetBytes(1));
        Byte(0xAA);
        UShort((int)error.Length);
        Write(error.ToArray());
    }

    public void ResultSet(MySqlDataReader reader)
    {
        var types = new byte[reader.FieldCount];
        Byte(0x81);
        UShort(reader.FieldCount);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            Type type = reader.GetFieldType(i);
            Write(new byte[] { 0, 0, 0, 0, 1, 0 });
            if (type == typeof(bool))
            {
                types[i] = 0x68;
                Write(new byte[] { 0x68, 1 });
            }
            else if (type == typeof(int) || type == typeof(short) || type == typeof(sbyte) || type == typeof(byte) || type == typeof(ushort))
            {
                types[i] = 4;
                Write(new byte[] { 0x26, 4 });
            }
            else if (type == typeof(long) || type == typeof(uint) || type == typeof(ulong))
            {
                types[i] = 8;
                Write(new byte[] { 0x26, 8 });
            }
            else if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
            {
                // Decimal columns go out as 8-byte floats here. SQL Server sends decimal with its
                // own precision and scale.
                types[i] = 0x6D;
                Write(new byte[] { 0x6D, 8 });
            }
            else
            {
                // Every remaining type, dates included, goes out as nvarchar text formatted in the
                // invariant culture. SQL Server sends each in its native type.
                types[i] = 0xE7;
                Write(new byte[] { 0xE7, 0x40, 0x1F });
                Write(TdsSession.Collation);
            }
            Text(reader.GetName(i), false);
        }
        while (reader.Read())
        {
            Byte(0xD1);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                object value = reader.GetValue(i);
                bool isNull = value is DBNull;
                switch (types[i])
                {
                    case 0x68:
                        Write(isNull ? new byte[] { 0 } : new byte[] { 1, (byte)((bool)value ? 1 : 0) });
                        break;
                    case 4:
                    case 8:
                        Byte(isNull ? (byte)0 : types[i]);
                        if (!isNull)
                        {
                            Write(types[i] == 4 ? BitConverter.GetBytes(Convert.ToInt32(value)) : BitConverter.GetBytes(Convert.ToInt64(value)));
                        }
                        break;
                    case 0x6D:
                        Byte(isNull ? (byte)0 : (byte)8);
                        if (!isNull)
                        {
                            Write(BitConverter.GetBytes(Convert.ToDouble(value)));
                        }
                        break;
                    default:
                        if (isNull)
                        {
                            UShort(0xFFFF);
                        }
                        else
                        {
                            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                            UShort(text.Length);
                            Write(text);
                        }
                        break;
                }
            }
        }
    }
}

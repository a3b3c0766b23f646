// Stand-in for SQL Server, not the product itself: the T-SQL that this project sends, and only that.
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// One batch of T-SQL. The install script's IF EXISTS / BEGIN ... END / ELSE, USE, CREATE and DROP
    /// DATABASE, the dump device procedures and RESTORE run here; every other statement goes to SQLite
    /// in the session's database. Statements may follow each other with no separator.
    /// </summary>
    public class Batch
    {
        private enum Kind
        {
            Word,
            Identifier,
            Text,
            Symbol
        }

        private struct Token
        {
            public Kind Kind;
            public string Value;
            public int Start;
            public int End;
        }

        // Words that start a statement wherever they stand outside parentheses.
        private static readonly HashSet<string> StatementWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "select", "insert", "update", "delete", "use", "if", "else", "begin", "end", "create", "drop", "exec", "execute", "restore"
        };

        private readonly TdsSession session;
        private readonly string sql;
        private readonly Dictionary<string, object> parameters;
        private readonly List<Token> tokens;
        private int position;

        public Batch(TdsSession session, string sql, Dictionary<string, object> parameters)
        {
            this.session = session;
            this.sql = sql;
            this.parameters = parameters;
            tokens = Tokenize(sql);
        }

        public void Run()
        {
            while (position < tokens.Count)
            {
                Statement(true);
            }
        }

        /// <summary>
        /// Reads one statement, and runs it when run is true (a branch not taken is only read).
        /// </summary>
        private void Statement(bool run)
        {
            if (Accept(";"))
            {
                return;
            }
            int first = position;
            if (Accept("begin"))
            {
                while (!Accept("end"))
                {
                    Expect(null);
                    Statement(run);
                }
            }
            else if (Accept("if"))
            {
                bool negate = Accept("not");
                Expect("exists");
                string query = Parenthesized();
                // Only [NOT] EXISTS (subquery) is read as a condition here, unlike SQL Server,
                // whose IF takes any boolean expression; the query runs only on a branch that
                // runs.
                bool condition = run && Exists(query) != negate;
                Statement(run && condition);
                if (Accept("else"))
                {
                    Statement(run && !condition);
                }
            }
            else if (Accept("use"))
            {
                string name = Name();
                if (run)
                {
                    if (!session.Catalog.Exists(name))
                    {
                        throw new SqlError(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
                    }
                    session.WriteEnvChange(1, name, session.Database);
                    session.Database = name;
                    session.WriteStatementDone(TdsSession.DoneMore, 0, 0);
                }
            }
            else if (Accept("create", "database") || Accept("drop", "database"))
            {
                // Only the bare name is read here: options that SQL Server takes after CREATE
                // DATABASE, such as ON or COLLATE, go on to SQLite as a statement of their own.
                string name = Name();
                if (run && IsWord(first, "create"))
                {
                    session.Catalog.CreateDatabase(name);
                }
                else if (run)
                {
                    session.Catalog.DropDatabase(name);
                }
                Done(run);
            }
            else if (Accept("exec") || Accept("execute"))
            {
                string procedure = Name();
                List<string> arguments = new List<string>();
                // Every argument must be a quoted string and at least one is needed, unlike SQL
                // Server, which also takes no arguments, numbers, variables and @name = value.
                do
                {
                    arguments.Add(Literal());
                }
                while (Accept(","));
                if (run)
                {
                    Procedure(procedure, arguments);
                }
                Done(run);
            }
            else if (Accept("restore"))
            {
                Expect("database");
                string name = Name();
                Expect("from");
                Expect("disk");
                Expect("=");
                string path = Literal();
                if (Accept("with"))
                {
                    // REPLACE is read but changes nothing: the database is replaced either way,
                    // unlike SQL Server, where a restore without REPLACE can refuse to overwrite
                    // an existing database.
                    Expect("replace");
                }
                if (run)
                {
                    session.Catalog.Restore(name, path);
                }
                Done(run);
            }
            else
            {
                Query(run);
            }
        }

        private void Procedure(string procedure, List<string> arguments)
        {
            if (string.Equals(procedure, "sp_addumpdevice", StringComparison.OrdinalIgnoreCase) && arguments.Count == 3)
            {
                // The first argument, the device type, is not checked, and a fourth or later
                // argument makes the call fail, unlike SQL Server, which checks the type and takes
                // further optional arguments.
                session.Catalog.AddDumpDevice(arguments[1], arguments[2]);
            }
            else if (string.Equals(procedure, "sp_dropdevice", StringComparison.OrdinalIgnoreCase) && arguments.Count == 1)
            {
                session.Catalog.DropDevice(arguments[0]);
            }
            else
            {
                throw new SqlError(2812, "Could not find stored procedure '" + procedure + "'.");
            }
        }

        /// <summary>
        /// A statement for SQLite: it ends where the next one starts. T-SQL's DELETE without FROM
        /// gets its FROM.
        /// </summary>
        private void Query(bool run)
        {
            int first = position;
            int depth = 0;
            do
            {
                depth += IsSymbol(position, "(") ? 1 : IsSymbol(position, ")") ? -1 : 0;
                position++;
            }
            while (position < tokens.Count && !IsSymbol(position, ";")
                && (depth > 0 || tokens[position].Kind != Kind.Word || !StatementWords.Contains(tokens[position].Value)));
            if (!run)
            {
                return;
            }
            string text = Text(first, position);
            if (IsWord(first, "delete") && first + 1 < position && !IsWord(first + 1, "from"))
            {
                text = "delete from " + Text(first + 1, position);
            }
            using (SqliteConnection database = session.Catalog.Open(session.Database, false))
            using (SqliteCommand command = Command(database, text))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                if (reader.FieldCount > 0)
                {
                    session.WriteRows(reader);
                }
                else
                {
                    session.WriteStatementDone(reader.RecordsAffected >= 0 ? (ushort)(TdsSession.DoneMore | TdsSession.DoneCount) : TdsSession.DoneMore, 0, Math.Max(reader.RecordsAffected, 0));
                }
            }
        }

        private bool Exists(string query)
        {
            using (SqliteConnection database = session.Catalog.Open(session.Database, false))
            using (SqliteCommand command = Command(database, query))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                return reader.Read();
            }
        }

        private SqliteCommand Command(SqliteConnection database, string text)
        {
            SqliteCommand command = database.CreateCommand();
            command.CommandText = text;
            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
            }
            return command;
        }

        private void Done(bool run)
        {
            if (run)
            {
                session.WriteStatementDone(TdsSession.DoneMore, 0, 0);
            }
        }

        private string Parenthesized()
        {
            Expect("(");
            int first = position;
            int depth = 1;
            while (depth > 0)
            {
                Expect(null);
                depth += IsSymbol(position, "(") ? 1 : IsSymbol(position, ")") ? -1 : 0;
                position++;
            }
            return Text(first, position - 1);
        }

        private string Name()
        {
            Expect(null);
            if (tokens[position].Kind != Kind.Word && tokens[position].Kind != Kind.Identifier)
            {
                Expect("name");
            }
            return tokens[position++].Value;
        }

        private string Literal()
        {
            Expect(null);
            if (tokens[position].Kind != Kind.Text)
            {
                Expect("'");
            }
            return tokens[position++].Value;
        }

        /// <summary>
        /// Takes the words or symbols given if they come next.
        /// </summary>
        private bool Accept(params string[] words)
        {
            for (int i = 0; i < words.Length; i++)
            {
                if (!IsWord(position + i, words[i]) && !IsSymbol(position + i, words[i]))
                {
                    return false;
                }
            }
            position += words.Length;
            return true;
        }

        /// <summary>
        /// Takes the word or symbol given, or, with null, makes sure the batch goes on.
        /// </summary>
        private void Expect(string word)
        {
            if (position >= tokens.Count)
            {
                throw new SqlError(102, "Incorrect syntax near the end of the batch.");
            }
            if (word != null && !Accept(word))
            {
                throw new SqlError(102, "Incorrect syntax near '" + Text(position, position + 1) + "'.");
            }
        }

        private bool IsWord(int index, string word)
        {
            return index < tokens.Count && tokens[index].Kind == Kind.Word && string.Equals(tokens[index].Value, word, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsSymbol(int index, string symbol)
        {
            return index < tokens.Count && tokens[index].Kind == Kind.Symbol && tokens[index].Value == symbol;
        }

        private string Text(int first, int end)
        {
            return sql.Substring(tokens[first].Start, tokens[end - 1].End - tokens[first].Start);
        }

        /// <summary>
        /// Words (names, numbers, @parameters), [identifiers] with ]] for ], 'strings' with '' for ',
        /// and single symbols; comments and white space fall away.
        /// </summary>
        private static List<Token> Tokenize(string sql)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                Token token = new Token();
                token.Start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (string.CompareOrdinal(sql, i, "--", 0, 2) == 0)
                {
                    int end = sql.IndexOf('\n', i);
                    i = end < 0 ? sql.Length : end + 1;
                    continue;
                }
                // N'text' becomes the word N followed by a string, and a "quoted" name becomes
                // symbols and words, unlike SQL Server, where the first is one Unicode string and
                // the second, with QUOTED_IDENTIFIER on, one identifier.
                if (c == '\'' || c == '[')
                {
                    char close = c == '[' ? ']' : '\'';
                    System.Text.StringBuilder value = new System.Text.StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= sql.Length)
                        {
                            throw new SqlError(105, "Unclosed quotation mark after the character string '" + value + "'.");
                        }
                        if (sql[i] == close && (i + 1 >= sql.Length || sql[i + 1] != close))
                        {
                            break;
                        }
                        value.Append(sql[i]);
                        i += sql[i] == close ? 2 : 1;
                    }
                    i++;
                    token.Kind = c == '[' ? Kind.Identifier : Kind.Text;
                    token.Value = value.ToString();
                }
                else if (char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#')
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$'))
                    {
                        i++;
                    }
                    token.Kind = Kind.Word;
                    token.Value = sql.Substring(token.Start, i - token.Start);
                }
                else
                {
                    i++;
                    token.Kind = Kind.Symbol;
                    token.Value = c.ToString();
                }
                token.End = i;
                tokens.Add(token);
            }
            return tokens;
        }
    }
}

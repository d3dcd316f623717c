// Stand-in for the ERP host API (Soneta.Business, .App, .Licence, .ImpExp): the company database, sessions,
// transactions, contexts, the log and the licence service of the host, kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Soneta.Business.App;
using Soneta.Config;
using Soneta.Core;
using Soneta.CRM;
using Soneta.EwidencjaVat;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Tools;
using Soneta.Types;

namespace Soneta.Business
{
    /// <summary>What the host does before any add-in code runs.</summary>
    static class HostStart
    {
        [ModuleInitializer]
        internal static void Start()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
        }
    }

    /// <summary>The rows, settings tree and stored files of one company database.</summary>
    class Database
    {
        internal int LastId;
        readonly Dictionary<Type, List<Row>> tables = new Dictionary<Type, List<Row>>();
        readonly Dictionary<Type, HashSet<string>> features = new Dictionary<Type, HashSet<string>>();
        internal readonly CfgNode Config = new CfgNode("");
        internal readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        internal List<Row> Rows(Type type) => tables.TryGetValue(type, out var rows) ? rows : tables[type] = new List<Row>();
        internal HashSet<string> Features(Type type) => features.TryGetValue(type, out var names) ? names : features[type] = new HashSet<string>();
    }

    public abstract class Row
    {
        public int ID { get; internal set; }
        public Guid Guid { get; set; } = Guid.NewGuid();
        public Features Features { get; } = new Features();
        internal Session Session { get; set; }

        internal virtual void OnAdded()
        {
        }
    }

    public class Features
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string name]
        {
            get => values.TryGetValue(name, out var value) ? value : null;
            set => values[name] = value;
        }
    }

    public class Table<T> : IEnumerable<T> where T : Row
    {
        readonly List<Row> rows;

        internal Table(Session session)
        {
            Session = session;
            rows = session.Login.Database.Rows(typeof(T));
        }

        internal Session Session { get; }

        public void AddRow(T row)
        {
            row.ID = ++Session.Login.Database.LastId;
            row.Session = Session;
            rows.Add(row);
            Session.Added(row, rows);
            row.OnAdded();
        }

        public View CreateView() => new View(() => this);
        public IEnumerator<T> GetEnumerator() => rows.Cast<T>().ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A key of a table: the indexer finds what the key gives.</summary>
    public class IndexWg<TKey, TResult>
    {
        readonly Func<TKey, TResult> find;

        internal IndexWg(Func<TKey, TResult> find)
        {
            this.find = find;
        }

        public TResult this[TKey key] => find(key);
    }

    public class SubTable : IEnumerable<Row>
    {
        readonly Func<IEnumerable<Row>> source;

        internal SubTable(Func<IEnumerable<Row>> source)
        {
            this.source = source;
        }

        public Row GetNext() => source().FirstOrDefault();
        public Row GetPrev() => source().LastOrDefault();
        public View CreateView() => new View(source);
        public IEnumerator<Row> GetEnumerator() => source().ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SubTable<T> : SubTable where T : Row
    {
        internal SubTable(Func<IEnumerable<T>> source) : base(source)
        {
        }

        public new T GetNext() => (T)base.GetNext();
        public new T GetPrev() => (T)base.GetPrev();
    }

    /// <summary>Rows of a source that meet the condition, read anew on every access.</summary>
    public class View : IEnumerable<Row>
    {
        readonly Func<IEnumerable<Row>> source;

        internal View(Func<IEnumerable<Row>> source)
        {
            this.source = source;
        }

        public RowCondition Condition { get; set; }
        List<Row> Rows() => source().Where(r => Condition == null || Condition.Match(r)).ToList();
        public int Count => Rows().Count;
        public Row this[int index] => Rows()[index];
        public bool IsEmpty => Count == 0;
        public Row GetFirst() => Rows().FirstOrDefault();
        public IEnumerator<Row> GetEnumerator() => Rows().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class RowCondition
    {
        internal abstract bool Match(Row row);

        public static RowCondition operator &(RowCondition a, RowCondition b) => a == null ? b : new Joined(r => a.Match(r) && b.Match(r));
        public static RowCondition operator |(RowCondition a, RowCondition b) => a == null ? b : new Joined(r => a.Match(r) || b.Match(r));

        class Joined : RowCondition
        {
            readonly Func<Row, bool> match;

            internal Joined(Func<Row, bool> match)
            {
                this.match = match;
            }

            internal override bool Match(Row row) => match(row);
        }
    }

    public static class FieldCondition
    {
        /// <summary>
        /// The path walks public properties by dots; "Features.X" reads feature X. A path the row
        /// lacks matches nothing. An enum field matches a text by its member's caption or name.
        /// </summary>
        public class Equal : RowCondition
        {
            readonly string path;
            readonly object value;

            public Equal(string path, object value)
            {
                this.path = path;
                this.value = value;
            }

            internal override bool Match(Row row)
            {
                object current = row;
                string[] parts = path.Split('.');
                for (int i = 0; i < parts.Length; i++)
                {
                    if (current == null)
                        return false;
                    if (parts[i] == "Features" && current is Row r && i + 1 < parts.Length)
                    {
                        current = r.Features[parts[++i]];
                        continue;
                    }
                    var property = current.GetType().GetProperty(parts[i]);
                    if (property == null)
                        return false;
                    current = property.GetValue(current);
                }
                if (current is Enum e && value is string text)
                    return e.ToString() == text || Caption(e) == text;
                return Equals(current, value);
            }

            static string Caption(Enum e) => e.GetType().GetField(e.ToString()) is System.Reflection.FieldInfo pole
                ? ((CaptionAttribute)Attribute.GetCustomAttribute(pole, typeof(CaptionAttribute)))?.Text : null;
        }
    }

    public interface ITransaction : IDisposable
    {
        void Commit();
        void CommitUI();
    }

    /// <summary>Rows added through a transaction that is disposed without a commit are removed again.</summary>
    class Transaction : ITransaction
    {
        readonly Session session;
        internal readonly List<(Row row, List<Row> table)> Added = new List<(Row, List<Row>)>();
        bool ended;

        internal Transaction(Session session)
        {
            this.session = session;
            session.Transactions.Push(this);
        }

        public void Commit()
        {
            End();
            if (session.Transactions.Count > 0)
                session.Transactions.Peek().Added.AddRange(Added);
        }

        public void CommitUI() => Commit();

        public void Dispose()
        {
            if (ended)
                return;
            End();
            foreach (var (row, table) in Added)
                table.Remove(row);
        }

        void End()
        {
            ended = true;
            if (session.Transactions.Count > 0 && session.Transactions.Peek() == this)
                session.Transactions.Pop();
        }
    }

    public class Session : IDisposable
    {
        internal readonly Stack<Transaction> Transactions = new Stack<Transaction>();

        internal Session(Login login)
        {
            Login = login;
        }

        public Login Login { get; }
        public ITransaction Logout(bool edit) => new Transaction(this);

        /// <summary>
        /// Save has an empty body in this stub, since rows are kept in memory from AddRow on; in
        /// the host, Save writes the session's changes to the database.
        /// </summary>
        public void Save()
        {
        }

        public void InvokeChanged()
        {
        }

        public void Dispose()
        {
        }

        internal void Added(Row row, List<Row> table)
        {
            if (Transactions.Count > 0)
                Transactions.Peek().Added.Add((row, table));
        }
    }

    public interface ISessionable
    {
        Session Session { get; }
    }

    /// <summary>Objects kept under their type, with the session they belong to.</summary>
    public class Context
    {
        readonly Dictionary<Type, object> items = new Dictionary<Type, object>();

        Context(Session session)
        {
            Session = session;
        }

        public static Context Empty => new Context(null);
        public Session Session { get; }
        public Login Login => Session?.Login;

        public Context Clone(Session session)
        {
            var context = new Context(session);
            foreach (var item in items)
                context.items[item.Key] = item.Value;
            return context;
        }

        public void Set(object value) => items[value.GetType()] = value;
        public bool Contains(Type type) => items.ContainsKey(type);
        public object this[Type type] => items.TryGetValue(type, out var value) ? value : null;
    }

    public class ContextBase : ISessionable
    {
        public ContextBase(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Session Session => Context.Session;
        public Login Login => Context.Login;
    }

    /// <summary>Writes each line to standard output and keeps it in Lines for the caller.</summary>
    public class Log
    {
        public Log(string name)
        {
        }

        public List<string> Lines { get; } = new List<string>();

        public void WriteLine(string line)
        {
            Console.WriteLine(line);
            Lines.Add(line);
        }
    }

    public class NamedStream
    {
        readonly byte[] data;

        public NamedStream(string fileName, byte[] data)
        {
            FileName = fileName;
            this.data = data;
        }

        public string FileName { get; }
        public Stream GetStream() => new MemoryStream(data, false);
    }
}

namespace Soneta.Business.App
{
    /// <summary>A fresh company database holding only the rows that the add-in names.</summary>
    public class Login
    {
        public Login()
        {
            using (var s = CreateSession(false, false))
            {
                var core = CoreModule.GetInstance(s);
                var polska = new KrajTbl { Nazwa = "Polska", UE = true };
                core.KrajeTbl.AddRow(polska);
                var vat23 = new DefinicjaStawkiVat();
                vat23.Stawka.Kraj = polska;
                vat23.Stawka.Procent = new Percent(0.23m);
                vat23.Stawka.Status = StatusStawkiVat.Normalna;
                core.DefStawekVat.AddRow(vat23);
                core.DefDokumentow.AddRow(new ZakupEwidencja.ZakupEwidencjaDefDok { Symbol = "ZR", Nazwa = "Zakup ewidencja" });
                core.DefDokumentow.AddRow(new SprzedazEwidencja.SprzedazEwidencjaDefDok { Symbol = "SPT", Nazwa = "Sprzedaż ewidencja" });
                foreach (string symbol in new[] { "KP", "KW", "BP", "BW" })
                    core.DefDokumentow.AddRow(new DefinicjaDokumentu { Symbol = symbol, Nazwa = symbol });
                CRMModule.GetInstance(s).Kontrahenci.AddRow(new Kontrahent { Guid = Kontrahent.INCYDENTALNY, Kod = "!INCYDENTALNY", Nazwa = "Incydentalny" });
                var kasa = KasaModule.GetInstance(s);
                kasa.SposobyZaplaty.AddRow(new SposobZaplaty { Guid = SposobZaplaty.Gotówka, Nazwa = "Gotówka" });
                kasa.SposobyZaplaty.AddRow(new SposobZaplaty { Guid = SposobZaplaty.Przelew, Nazwa = "Przelew" });
                HandelModule.GetInstance(s).Magazyny.Magazyny.AddRow(new Magazyn { Nazwa = "Firma" });
            }
        }

        internal Database Database { get; } = new Database();
        public IStorageProvider StorageProvider => new MemoryStorage(Database);
        /// <summary>
        /// Both overloads ignore every argument and return a new session over the same in-memory
        /// database; unlike the host, a session asked for as read-only still accepts changes.
        /// </summary>
        public Session CreateSession(bool readOnly, bool config) => new Session(this);
        public Session CreateSession(bool readOnly, bool config, string name) => new Session(this);
    }

    class MemoryStorage : IStorageProvider
    {
        readonly Database database;

        internal MemoryStorage(Database database)
        {
            this.database = database;
        }

        public Stream GetStreamReader(string path) =>
            database.Files.TryGetValue(path, out var data) ? new MemoryStream(data, false) : throw new FileNotFoundException("Brak pliku w magazynie: " + path);

        public Stream GetStreamWriter(string path, IStorageContext context) => new StoringStream(bytes => database.Files[path] = bytes);
        public IEnumerable<IStorageContext> GetContexts(bool all) => new[] { new StorageContext("Wszyscy operatorzy") };

        class StoringStream : MemoryStream
        {
            readonly Action<byte[]> store;

            internal StoringStream(Action<byte[]> store)
            {
                this.store = store;
            }

            protected override void Dispose(bool disposing)
            {
                store(ToArray());
                base.Dispose(disposing);
            }
        }

        class StorageContext : IStorageContext
        {
            internal StorageContext(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }
    }
}

namespace Soneta.Business.Licence
{
    /// <summary>The licence service: it refuses every add-in.</summary>
    public static class LicenceService
    {
        public static void CheckAddinLicence(this Login login, string company, string dllName, byte[] publicKey, Date date, bool check) =>
            throw new InvalidOperationException($"Dodatek {dllName} nie posiada licencji.");
    }
}

namespace Soneta.Business.ImpExp
{
    public abstract class ImportFilter
    {
        public Login Login { get; set; }
        public abstract object CreateReader10();
    }
}

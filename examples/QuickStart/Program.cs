// QuickStart: opens (and on first use creates) an ELO repository on PostgreSQL, logs in as the seeded administrator,
// creates a folder and a document in it, and reads both back.
// Usage: dotnet run --project examples/QuickStart [XPO connection string]   (default: $ELO_XPO_TEST_CONNECTION)
using System.Text;
using Belveza.Runtime.Wrappers.ELO.Xpo;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Configuration;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;

string connectionString = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("ELO_XPO_TEST_CONNECTION");
if (string.IsNullOrEmpty(connectionString))
{
    Console.Error.WriteLine("Give an XPO connection string (XpoProvider=Postgres;Server=...;Port=...;User ID=...;Password=...;Database=...)");
    return 1;
}

var config = new ELOIXConfigXpo
{
    ConnectionStringArchive = connectionString,
    ConnectionStringAccessManager = connectionString,
    ArcName = "QuickStart",
    // where a new repository lays out its document paths (an existing one keeps those it has stored)
    DocBasePath = Path.Combine(Path.GetTempPath(), "elo-quickstart-" + Guid.NewGuid().ToString("N")),
    UserName = "Administrator",
    Password = "elo",
};

using var ix = new ELOIXWrapperXpo(config);
ix.Init();
ix.Login();
Console.WriteLine($"Logged in to repository '{ix.GetArcName()}' as {config.UserName}");

ELORepositoryNode folder = ix.CreateNode("1");
folder.ShortName = "QuickStart folder";
ix.WriteNode(folder);

string docGuid = ix.StoreDocument(new ELOStoreDocumentParameters
{
    ParentGuid = folder.GUID,
    ShortName = "Hello",
    DocFileName = "hello.txt",
    DocFileStream = new MemoryStream(Encoding.UTF8.GetBytes("Hello, ELO!")),
});

foreach (string guid in new[] { folder.GUID, docGuid })
{
    ELORepositoryNode node = ix.ReadNode(guid, ReadNodeFlags.None);
    Console.WriteLine($"{(node.IsDocument ? "document" : "folder  ")} id={node.ID} guid={node.GUID} name='{node.ShortName}' parent={node.ParentID}");
}
ix.Logout();
return 0;

// Stands in for ELO's Index Server client library (EloixClient): plain data classes with the members this wrapper uses.
namespace EloixClient.IndexServer;

public class ArcPath
{
    public IdName[] path { get; set; }
    public string pathAsString { get; set; }
}

public class IdName
{
    public int id { get; set; }
    public string name { get; set; }
    public string guid { get; set; }
}

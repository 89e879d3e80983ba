// Stands in for ELO's Index Server client library (EloixClient): plain data classes with the members this wrapper uses.
namespace EloixClient.IndexServer;

public class WFDiagram
{
    public WFNode[] nodes { get; set; }
    public WFNodeMatrix matrix { get; set; }
}

public class WFNode
{
    public int id { get; set; }
    public string name { get; set; }
}

public class WFNodeMatrix
{
    public WFNodeAssoc[] assocs { get; set; }
}

public class WFNodeAssoc
{
    public int nodeFrom { get; set; }
    public int nodeTo { get; set; }
    public int type { get; set; }
    public bool done { get; set; }
}

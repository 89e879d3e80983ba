// Stands in for ELO's Index Server client library (EloixClient): plain data classes with the members this wrapper uses.
namespace EloixClient.IndexServer;

public class AclItem
{
    public int memberId { get; set; }
    public string member { get; set; }
    public string memberType { get; set; }
    public int type { get; set; }
    public int flags { get; set; }
    public string status { get; set; }
}

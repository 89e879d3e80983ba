// Stands in for ELO's Index Server client library (EloixClient): plain data classes with the members this wrapper uses.
namespace EloixClient.IndexServer;

public class DocVersion
{
    public int id { get; set; }
    public string guid { get; set; }
    public string md5 { get; set; }
    public string ext { get; set; }
    public long size { get; set; }
    public int ownerId { get; set; }
    public string ownerName { get; set; }
    public string createDateIso { get; set; }
    public string updateDateIso { get; set; }
    public string version { get; set; }
    public string comment { get; set; }
    public bool workVersion { get; set; }
    public bool deleted { get; set; }
    public bool milestone { get; set; }
    public string tStamp { get; set; }
    public string tStampSync { get; set; }
    public string url { get; set; }
    public string physPath { get; set; }
}

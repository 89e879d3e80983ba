// Stands in for ELO's Index Server client library (EloixClient): plain data classes with the members this wrapper uses.
namespace EloixClient.IndexServer;

public class UserProfile
{
    public string userId { get; set; }
    public int groupId { get; set; }
    public KeyValue[] options { get; set; }
    public KeyValue[] userOptions { get; set; }
    public KeyValue[] groupOptions { get; set; }
    public KeyValue[] defaultOptions { get; set; }
}

public class KeyValue
{
    public KeyValue(string key, string value)
    {
        this.key = key;
        this.value = value;
    }

    public string key { get; set; }
    public string value { get; set; }
}

// Stands in for ELO's Index Server client library (EloixClient): plain data classes with the members this wrapper uses.
namespace EloixClient.IndexServer;

public class Note
{
    public string guid { get; set; }
    public string objId { get; set; }
    public int type { get; set; }
    public string desc { get; set; }
    public NoteText noteText { get; set; }
    public int ownerId { get; set; }
    public string ownerName { get; set; }
    public string createDateIso { get; set; }
    public int lockId { get; set; }
    public bool deleted { get; set; }
    public string acl { get; set; }
    public AclItem[] aclItems { get; set; }
    public int access { get; set; }
}

public class NoteText
{
    public string text { get; set; }
}

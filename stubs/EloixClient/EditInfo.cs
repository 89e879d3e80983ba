// Stands in for ELO's Index Server client library (EloixClient): plain data classes with the members this wrapper uses.
namespace EloixClient.IndexServer;

public class EditInfo
{
}

public class EditInfoZ
{
}

/*
 * Carries one document's id, GUID, file path and extension; text properties start as empty
 * strings.
 */
namespace Belveza.Runtime.Wrappers.ELO.Xpo;

public sealed class ELOResolvedDocumentFileInfo
{
	public int DocId
	{
		get;
		set;
	}

	public string DocGuid
	{
		get;
		set;
	} = string.Empty;


	public string FilePath
	{
		get;
		set;
	} = string.Empty;


	public string Extension
	{
		get;
		set;
	} = string.Empty;
}

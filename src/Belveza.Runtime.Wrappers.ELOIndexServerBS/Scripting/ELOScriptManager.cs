namespace Belveza.Runtime.Wrappers.ELOIndexServerBS.Scripting
{
    /// <summary>
    /// The scripting context of a wrapper; the wrapper creates it when it opens a repository.
    /// </summary>
    public class ELOScriptManager
    {
        public ELOScriptManager(IELOIXWrapper wrapper)
        {
            Wrapper = wrapper;
        }

        public IELOIXWrapper Wrapper { get; private set; }
    }
}

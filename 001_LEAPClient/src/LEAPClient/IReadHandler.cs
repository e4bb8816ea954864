namespace LEAPClient
{
    /// <summary>
    /// Receives the entries of an array one at a time, with their zero-based index.
    /// </summary>
    public interface IReadHandler
    {
        void onData(int index, object data);
    }
}

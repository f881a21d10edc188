namespace Selrofen
{
    /// <summary>
    /// Base of every search node: a node can copy itself so a search can change the copy without
    /// touching the original.
    /// </summary>
    public abstract class Node
    {
        public abstract Node Clone();
    }
}

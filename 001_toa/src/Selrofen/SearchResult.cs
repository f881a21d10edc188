namespace Selrofen
{
    /// <summary>
    /// Outcome of a sequence search: Cost is the summed cost of every node in the chosen
    /// sequence, 0 when nothing was chosen.
    /// </summary>
    public class SearchResult
    {
        public SearchResult(float aCost)
        {
            Cost = aCost;
        }

        public float Cost { get; private set; }
    }
}

using System.Collections.Generic;

namespace Selrofen
{
    /// <summary>
    /// Searches the sequences of distinct nodes of a list for the best one.
    /// </summary>
    public static class SolutionSearch
    {
        /// <summary>
        /// Explores every set of 1 to aMaxLength distinct nodes of aNodes and keeps the one with the
        /// highest summed Score; a tie goes to the lower summed Cost, then to the shorter set, then
        /// to the set found first (list order). Scores {3, 1, 1} and costs {5, 1, 2} with a length
        /// of 2 give the first two nodes, score 4 and cost 6. The returned sequence is ordered by
        /// Score, highest first (ties: cheaper first, then list order), so its first node is the
        /// best single node of the set. The nodes are returned themselves, not copies. An empty or
        /// null list, or a length below 1, gives an empty sequence and a result cost of 0.
        /// </summary>
        public static List<WeightedNode> BestCostSequence(List<WeightedNode> aNodes, int aMaxLength, out SearchResult aResult)
        {
            List<WeightedNode> lBest = new List<WeightedNode>();
            if (aNodes == null || aNodes.Count == 0 || aMaxLength < 1)
            {
                aResult = new SearchResult(0f);
                return lBest;
            }

            // Deeper sets never repeat a node: each level only picks nodes after the previous
            // pick, so every set is visited exactly once.
            Candidate lBestCandidate = new Candidate();
            List<int> lPicked = new List<int>();
            Explore(aNodes, aMaxLength, 0, lPicked, 0f, 0f, lBestCandidate);

            for (int i = 0; i < lBestCandidate.Indexes.Count; i++)
            {
                lBest.Add(aNodes[lBestCandidate.Indexes[i]]);
            }

            // Insertion sort keeps list order between nodes of equal score and cost.
            for (int i = 1; i < lBest.Count; i++)
            {
                WeightedNode lNode = lBest[i];
                int j = i - 1;
                while (j >= 0 && IsBetterNode(lNode, lBest[j]))
                {
                    lBest[j + 1] = lBest[j];
                    j--;
                }
                lBest[j + 1] = lNode;
            }

            aResult = new SearchResult(lBestCandidate.Cost);
            return lBest;
        }

        private static void Explore(List<WeightedNode> aNodes, int aMaxLength, int aStart, List<int> aPicked, float aScore, float aCost, Candidate aBest)
        {
            for (int i = aStart; i < aNodes.Count; i++)
            {
                WeightedNode lNode = aNodes[i];
                if (lNode == null)
                {
                    continue;
                }

                aPicked.Add(i);
                float lScore = aScore + lNode.Score;
                float lCost = aCost + lNode.Cost;

                if (aBest.IsBeatenBy(lScore, lCost, aPicked.Count))
                {
                    aBest.Set(aPicked, lScore, lCost);
                }

                if (aPicked.Count < aMaxLength)
                {
                    Explore(aNodes, aMaxLength, i + 1, aPicked, lScore, lCost, aBest);
                }

                aPicked.RemoveAt(aPicked.Count - 1);
            }
        }

        private static bool IsBetterNode(WeightedNode aNode, WeightedNode aOther)
        {
            if (aNode.Score != aOther.Score)
            {
                return aNode.Score > aOther.Score;
            }
            return aNode.Cost < aOther.Cost;
        }

        /// <summary>
        /// Best set found so far, as indexes into the searched list.
        /// </summary>
        private class Candidate
        {
            public List<int> Indexes = new List<int>();
            public float Score;
            public float Cost;

            public bool IsBeatenBy(float aScore, float aCost, int aLength)
            {
                if (Indexes.Count == 0)
                {
                    return true;
                }
                if (aScore != Score)
                {
                    return aScore > Score;
                }
                if (aCost != Cost)
                {
                    return aCost < Cost;
                }
                return aLength < Indexes.Count;
            }

            public void Set(List<int> aIndexes, float aScore, float aCost)
            {
                Indexes.Clear();
                Indexes.AddRange(aIndexes);
                Score = aScore;
                Cost = aCost;
            }
        }
    }
}

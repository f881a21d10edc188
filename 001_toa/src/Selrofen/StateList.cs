/*
 * Tracks a set of state strings with a reference count for each, so a state added several times
 * stays present until it has been removed the same number of times. mStates keeps the states in
 * insertion order for ToList and ToString, while mReferences holds the counts; every add or remove
 * updates both so they stay in step.
 */
using UnityEngine;
using System.Collections.Generic;



namespace Selrofen
{
    public class StateList
    {
        private Dictionary<string, int> mReferences;
        private List<string> mStates;

        public StateList()
        {
            mStates = new List<string>();
            mReferences = new Dictionary<string, int>();
        }

        public StateList(List<string> aList)
        {
            mStates = new List<string>();
            mReferences = new Dictionary<string, int>();

            foreach (string s in aList)
            {
                AddState(s);
            }
        }

        public void AddState(string aState)
        {
            // A new state is entered with a count of 0 and then incremented below, so its first
            // add leaves it at 1.
            if (!mStates.Contains(aState))
            {
                mStates.Add(aState);
                mReferences.Add(aState, 0);
            }

            // Increase the reference count
            mReferences[aState]++;
        }

        public void RemoveState(string aState)
        {
            // Unknown states are ignored. If a state is added twice and removed once, its count
            // drops from 2 to 1 and it stays listed.
            if (mStates.Contains(aState))
            {
                // Reduce the reference count
                mReferences[aState]--;

                // If there are no more references to this state, remove it completely
                if (mReferences[aState] <= 0)
                {
                    mStates.Remove(aState);
                    mReferences.Remove(aState);
                }
            }
        }

        public List<string> ToList()
        {
            // Returns the internal list object itself, so a caller that changes it also changes
            // this StateList without updating the counts.
            return mStates;
        }

        public override string ToString()
        {
            string output = string.Empty;

            foreach (string s in mStates)
            {
                // Each state gets a trailing separator, so "a" and "b" give "a|b|", and an empty
                // list gives an empty string.
                output += s + "|";
            }

            return output;
        }
    }
}

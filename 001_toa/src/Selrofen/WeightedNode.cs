using UnityEngine;
using System.Collections.Generic;

namespace Selrofen
{
    /// <summary>
    /// Search node that carries state effects, per-state heuristic weights and an arbitrary Data
    /// payload.
    /// </summary>
    public class WeightedNode : ValueNode
    {
        private List<string> mEffectsToAdd;
        private List<string> mEffectsToRemove;
        private Dictionary<string, float> mWeights;

        public WeightedNode()
        {
            mWeights = new Dictionary<string, float>();

            mEffectsToAdd = new List<string>();
            mEffectsToRemove = new List<string>();
        }

        public WeightedNode(float aCost, float aScore)
        {
            mCost = aCost;
            mScore = aScore;

            mWeights = new Dictionary<string, float>();

            mEffectsToAdd = new List<string>();
            mEffectsToRemove = new List<string>();
        }

        public object Data { get; set; }

        /// <summary>
        /// Adds a world state effect which is used in applying the effects when doing exploration.
        /// </summary>
        /// <param name="aState">State.</param>
        public void AddEffect(string aState)
        {
            mEffectsToAdd.Add(aState);
        }

        /// <summary>
        /// Adds a weight to a particular world state condition. This is used for heuristics when doing
        /// best-first or A* searches through worlspace.
        /// </summary>
        /// <param name="aState">World state condition.</param>
        /// <param name="aWeight">Weight.</param>
        public void AddWeight(string aState, float aWeight)
        {
            // Dictionary.Add throws if the same state is weighted twice, so each state can carry
            // only one weight.
            mWeights.Add(aState, aWeight);
        }

        /// <summary>
        /// Applies all of the state changes. This is used to modify the world state during
        /// a search through the world space.
        /// </summary>
        /// <param name="aWorldState">World state</param>
        public void ApplyEffect(StateList aWorldState)
        {
            // Additions are applied before removals, so a state listed in both ends with its
            // reference count unchanged unless it was absent before.
            foreach (string s in mEffectsToAdd)
                aWorldState.AddState(s);

            // Each removal lowers a reference count by one, so a state present with count 2
            // survives a single removal.
            foreach (string s in mEffectsToRemove)
                aWorldState.RemoveState(s);
        }

        /// <summary>
        /// Calculates the weight of a particular world state. This is used by heurstics in searching
        /// through the world space.
        /// </summary>
        /// <returns>The weight.</returns>
        /// <param name="aState">World state.</param>
        public float CalculateWeight(StateList aState)
        {
            float weight = 0;

            // Sums the weights of every state currently in the world; states with no weight
            // contribute 0, so with weights {A: 2, B: 3} the set A, C scores 2.
            List<string> states = aState.ToList();

            foreach (string s in states)
            {
                float w = GetWeight(s);
                weight += w;
            }

            return weight;
        }

        public override Node Clone()
        {
            WeightedNode node = new WeightedNode();
            // Effect lists and weights are copied so changes to the clone do not alter this node,
            // but Data is shared by reference.
            node.mEffectsToAdd = new List<string>(mEffectsToAdd);
            node.mEffectsToRemove = new List<string>(mEffectsToRemove);
            node.mWeights = new Dictionary<string, float>(mWeights);
            node.Cost = mCost;
            node.Score = mScore;
            node.Data = Data;

            return node;
        }

        /// <summary>
        /// Removes a world state effect which is used in applying the effects when doing exploration.
        /// </summary>
        /// <param name="aState">State.</param>
        public void RemoveEffect(string aState)
        {
            // Queues the state for removal when effects are applied; it does not undo a previous
            // AddEffect.
            mEffectsToRemove.Add(aState);
        }

        public override string ToString()
        {
            string output = "Node: ";

            if (Data != null)
                output += Data.ToString();

            // Only Data and Score appear in the text; cost and effects are left out.
            output += " (" + Score + ")";

            return output;
        }

        /// <summary>
        /// Gets the weight associated with the specified world state. This is used when calculating the 
        /// heuristic weight of a world state.
        /// </summary>
        /// <returns>The weight.</returns>
        /// <param name="aState">World state.</param>
        private float GetWeight(string aState)
        {
            float weight = 0;

            // Keys are unique, so this loop yields at most one weight and returns 0 when the state
            // has none.
            foreach (KeyValuePair<string, float> pair in mWeights)
            {
                if (pair.Key.Equals(aState))
                {
                    weight += pair.Value;
                }
            }

            return weight;
        }
    }
}

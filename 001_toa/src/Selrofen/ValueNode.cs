/*
 * A Node subtype that carries a cost and a score. Clone builds a new ValueNode with the same two
 * values, and Equals compares both values.
 */
using UnityEngine;

namespace Selrofen
{
    public class ValueNode : Node
    {
        protected float mCost;
        protected float mScore;


        public ValueNode()
        {
            mCost = 0;
            mScore = 0;
        }

        public ValueNode(float aCost, float aScore)
        {
            mCost = aCost;
            mScore = aScore;
        }

        public float Cost
        {
            get { return mCost; }
            set { mCost = value; }
        }

        public float Score
        {
            get { return mScore; }
            set { mScore = value; }
        }

        /// <summary>
        /// Only the cost and the score are copied into the new node.
        /// </summary>
        public override Node Clone()
        {
            return new ValueNode(mCost, mScore);
        }


        /// <summary> 
        /// Determines whether the specified object is equal to the current object. 
        /// </summary> 
        public bool Equals(ValueNode aNode)
        {
            // A null argument returns false. Otherwise both floats must match exactly.
            if (aNode != null)
            {
                return aNode.mCost == mCost && aNode.mScore == mScore;
            }

            return false;
        }
    }
}

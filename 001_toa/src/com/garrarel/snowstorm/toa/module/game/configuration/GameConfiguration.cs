/*
 * Two serializable templates of game tuning values. GameConfiguration holds the card draw cost,
 * hand limits, starting hand and essence, and separation and snapping distances and speeds. It
 * also holds camera speeds, delays and thresholds, test reduction factors per unit kind and for
 * the trainer, spawn size and offset, an app rating switch and drop percentages. SpinConfiguration
 * holds a list of spin costs. Neither has logic beyond ToString.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.template;

namespace com.garrarel.snowstorm.toa.module.game.configuration
{
    [Serializable]
    public class GameConfiguration : Template
    {   
        public int cardDrawCost;

        public int cardHandMaxQty;

        public float separationDistanceZ;

        public float separationRange;

        public float snapDistance;

        public float snapSpeed;

        public float separationBorder;

        public int handStart;

        public int essenceStart;

        public float cameraActorOffset;

        public float cameraAutoSpeed;

        public float cameraAutoDelay;

        public float cameraManualSpeed;

        public float cameraThreshold;

        public float cameraEdgeSpeed;

        public float cameraEdgeOffset;

        /// <summary>
        /// The test reduction values are plain floats; no range or unit is enforced here.
        /// </summary>
        public float testDamageReductionTank;

        public float testDamageReductionInfantry;

        public float testDamageReductionRanged;

        public float testDamageReductionFlying;

        public float testHealthReductionTank;

        public float testHealthReductionInfantry;

        public float testHealthReductionRanged;

        public float testHealthReductionFlying;

        public float testCostReduction;

        public float testDamageReductionTrainer;

        public float testHealthReductionTrainer;

        public float spawnSize;

        public float spawnOffset;

        /// <summary>
        /// ToString prints this as True or False.
        /// </summary>
        public bool appRatingEnabled;

        /// <summary>
        /// The five drop percentages are separate ints taken as given; nothing here checks their
        /// range or their sum.
        /// </summary>
        public int commonDropPercentage;

        public int rareDropPercentage;

        public int epicDropPercentage;

        public int legendaryDropPercentage;

        public int coinDropPercentage;

        public override string ToString()
        {
            // Float fields are formatted with the current culture, so the decimal separator
            // printed can be a comma instead of a dot.
            return
                "[GameConfiguration cardDrawCost=\"" + cardDrawCost + "\", cardHandMaxQty=\"" + cardHandMaxQty
                + "\", separationDistanceZ=\"" + separationDistanceZ + "\", separationRange=\"" + separationRange
                + "\", snapDistance=\"" + snapDistance + "\", snapSpeed=\"" + snapSpeed + "\", separationBorder=\""
                + separationBorder + "\", handStart=\"" + handStart + "\", essenceStart=\"" + essenceStart
                + "\", cameraActorOffset=\"" + cameraActorOffset + "\", cameraAutoSpeed=\"" + cameraAutoSpeed
                + "\", cameraAutoDelay=\"" + cameraAutoDelay + "\", cameraManualSpeed=\"" + cameraManualSpeed
                + "\", cameraThreshold=\"" + cameraThreshold + "\", cameraEdgeSpeed=\"" + cameraEdgeSpeed
                + "\", cameraEdgeOffset=\"" + cameraEdgeOffset + "\", testDamageReductionTank=\""
                + testDamageReductionTank + "\", testDamageReductionInfantry=\"" + testDamageReductionInfantry
                + "\", testDamageReductionRanged=\"" + testDamageReductionRanged + "\", testDamageReductionFlying=\""
                + testDamageReductionFlying + "\", testHealthReductionTank=\"" + testHealthReductionTank
                + "\", testHealthReductionInfantry=\"" + testHealthReductionInfantry
                + "\", testHealthReductionRanged=\"" + testHealthReductionRanged
                + "\", testHealthReductionFlying=\"" + testHealthReductionFlying + "\", testCostReduction=\""
                + testCostReduction + "\", testDamageReductionTrainer=\"" + testDamageReductionTrainer
                + "\", testHealthReductionTrainer=\"" + testHealthReductionTrainer + "\", spawnSize=\"" + spawnSize
                + "\", spawnOffset=\"" + spawnOffset + "\", appRatingEnabled=\"" + appRatingEnabled
                + "\", commonDropPercentage=\"" + commonDropPercentage + "\", rareDropPercentage=\""
                + rareDropPercentage + "\", epicDropPercentage=\"" + epicDropPercentage
                + "\", legendaryDropPercentage=\"" + legendaryDropPercentage + "\", coinDropPercentage=\""
                + coinDropPercentage + "\"]";
        }
    }

    [Serializable]
    public class SpinConfiguration : Template
    {
        public List<int> spinCost;

        public override string ToString()
        {
            // Concatenating a List<int> prints its type name, such as
            // System.Collections.Generic.List`1[System.Int32], rather than the costs; a null list
            // prints as empty text.
            return "[SpinConfiguration spinCost=\"" + spinCost + "\"]";
        }
    }
}

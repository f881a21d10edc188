/*
 * Serializable template of tutorial settings: step count, essence caps, and per-faction combat
 * pools and draw orders for the first and second tutorial games.
 */
using com.garrarel.snowstorm.core.level.component;
using com.garrarel.snowstorm.core.module.data;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.template.attribute;
using System;
using System.Collections.Generic;

namespace com.garrarel.snowstorm.toa.module.tutorial.configuration {
  [Serializable]
  public class TutorialConfiguration : Template {
    public int totalNumberOfSteps;
    public int firstGameEssenceCap;
    public int secondGameEssenceCap;
    /// <summary>
    /// This is the only float among the caps.
    /// </summary>
    public float secondGameEssenceRegenCap;
    public string natureCombatPool;
    public string undeadCombatPool;
    /// <summary>
    /// The four draw order lists cover each pairing of nature or undead with the first or second
    /// game.
    /// </summary>
    public List<string> natureFirstGameDrawOrderList;
    public List<string> natureSecondGameDrawOrderList;
    public List<string> undeadFirstGameDrawOrderList;
    public List<string> undeadSecondGameDrawOrderList;

    public override string ToString() {
      // The four lists print as their type name rather than their entries, and every value is
      // quoted.
      return "[TutorialConfiguration totalNumberOfSteps=\"" + totalNumberOfSteps + 
      "\", firstGameEssenceCap=\"" + firstGameEssenceCap +
      "\", secondGameEssenceCap=\"" + secondGameEssenceCap +
      "\", secondGameEssenceRegenCap=\"" + secondGameEssenceRegenCap +
      "\", natureCombatPool=\"" + natureCombatPool +
      "\", undeadCombatPool=\"" + undeadCombatPool +
      "\", natureFirstGameDrawOrderList=\"" + natureFirstGameDrawOrderList +
      "\", natureSecondGameDrawOrderList=\"" + natureSecondGameDrawOrderList +
      "\", undeadFirstGameDrawOrderList=\"" + undeadFirstGameDrawOrderList +
      "\", undeadSecondGameDrawOrderList=\"" + undeadSecondGameDrawOrderList +
      "\"]";
    }
  }
}

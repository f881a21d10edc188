/*
 * Serializable data part holding the tutorial step, which CTutorial reads and writes.
 */
using System;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.attribute;

namespace com.garrarel.snowstorm.toa.module.tutorial.component.data {
  [Serializable]
  [DataComponentAttribute]
  public class DTutorial {
    /// <summary>
    /// Defaults to zero on construction.
    /// </summary>
    public int currentStep;

    public DTutorial() {
    }

    public override string ToString() {
      return "[DTutorial currentStep=\"" + currentStep + "\"]";
    }
  }
}

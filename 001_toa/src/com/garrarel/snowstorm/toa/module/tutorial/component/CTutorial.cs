/*
 * Unity component that gives access to the current tutorial step stored in its data part.
 */
using System;
using UnityEngine;
using com.garrarel.snowstorm.toa.module.tutorial.component.data;
using allalor.common.patterns;
using com.garrarel.snowstorm.template;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.attribute;
using com.garrarel.snowstorm.toa.module.tutorial.component.collection;

namespace com.garrarel.snowstorm.toa.module.tutorial.component {
  [System.Serializable]
  [AddComponentMenu("SnowStorm/CTutorial")]
  public class CTutorial : MonoBehaviour {
    [DataComponentPart]
    public DTutorial dTutorial;

    //Operation
    public int CurrentStep {
      get { return dTutorial.currentStep; }
      // Changes only local data; the step is sent to the server through
      // TutorialModule.UpdateTutorialProgression.
      set { dTutorial.currentStep = value; }
    }
  }
}

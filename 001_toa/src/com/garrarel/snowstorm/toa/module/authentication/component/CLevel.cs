/*
 * Unity component whose Level and Xp properties read and write the level and xp fields of its
 * DLevel data part, so the data object holds the values and this component holds none.
 */
using UnityEngine;
using com.garrarel.entitysystem.attribute;

namespace com.garrarel.snowstorm.toa.module.authentication.component
{
    [System.Serializable]
    [AddComponentMenu("SnowStorm/CLevel")]
    public class CLevel : MonoBehaviour
    {
        [DataComponentPartAttribute]
        public DLevel           dLevel;

        public int Level
        {
            get { return this.dLevel.level; }
            set { this.dLevel.level = value; }
        }

        public long Xp
        {
            get { return this.dLevel.xp; }
            set { this.dLevel.xp = value; }
        }
    }
}

/*
 * Serializable data class holding the level and experience values behind CLevel; ToString prints
 * both as quoted name-value pairs.
 */
using com.garrarel.entitysystem.attribute;

namespace com.garrarel.snowstorm.toa.module.authentication.component
{
    [System.Serializable]
    [DataComponentAttribute]
    public class DLevel
    {
        public int          level;
        public long         xp;

        public override string ToString()
        {
            return "[DLevel level=\"" + level
                + "\", xp=\"" + xp
                + "\"]";
        }
    }
}

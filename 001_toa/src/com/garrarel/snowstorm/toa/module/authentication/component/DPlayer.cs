/*
 * Serializable data class with the per-account fields that CPlayer exposes; it has no logic beyond
 * ToString.
 */
using System.Collections.Generic;
using com.garrarel.entitysystem.attribute;

namespace com.garrarel.snowstorm.toa.module.authentication.component
{
    [System.Serializable]
    [DataComponentAttribute]
    public class DPlayer
    {
        public string           userName;
        public List<string>     cardTemplateSeen;
        public List<string>     cardTemplateWon;
        public int              tutorialProgression;
        public int              initialFactionSelected;
        public string           playerName;
        public string           socialId;
        public bool             isOnline;
        public string           versionNumber;

        /// <summary>
        /// Prints every field as name="value" in declaration order. The two lists go through List's
        /// default ToString, which gives the type name rather than the contents, and null strings
        /// print as empty.
        /// </summary>
        public override string ToString()
        {
            return "[DPlayer userName=\"" + userName
                + "\", cardTemplateSeen=\"" + cardTemplateSeen
                + "\", cardTemplateWon=\"" + cardTemplateWon
                + "\", tutorialProgression=\"" + tutorialProgression
                + "\", initialFactionSelected=\"" + initialFactionSelected
                + "\", playerName=\"" + playerName
                + "\", socialId=\"" + socialId
                + "\", isOnline=\"" + isOnline
                + "\", versionNumber=\"" + versionNumber
                + "\"]";
        }
    }
}

/*
 * Unity component that exposes account values through properties, each mapped one-to-one onto a
 * field of its DPlayer data part; it keeps no state of its own. AuthenticationModule reads
 * UserName, PlayerName, SocialId and the level component's Level from rebuilt account entities.
 */
using System.Collections.Generic;
using UnityEngine;
using com.garrarel.entitysystem.attribute;

namespace com.garrarel.snowstorm.toa.module.authentication.component
{
    [System.Serializable]
    [AddComponentMenu("SnowStorm/CPlayer")]
    public class CPlayer : MonoBehaviour
    {
        /// <summary>
        /// Every property below reads or writes this object directly, so changes are visible to
        /// anything holding the same DPlayer.
        /// </summary>
        [DataComponentPartAttribute]
        public DPlayer          dPlayer;

        public string UserName
        {
            get { return this.dPlayer.userName; }
            set { this.dPlayer.userName = value; }
        }

        /// <summary>
        /// Cards of which the Player has seen the CardTemplateId.
        /// </summary>
        public List<string> CardTemplateSeen
        {
            // Returns the list itself rather than a copy, so adding to it changes the data part;
            // the setter replaces the reference.
            get { return this.dPlayer.cardTemplateSeen; }
            set { this.dPlayer.cardTemplateSeen = value; }
        }

        /// <summary>
        /// Cards of which the Player has at least 1 time get as prize.
        /// </summary>
        public List<string> CardTemplateWon
        {
            get { return this.dPlayer.cardTemplateWon; }
            set { this.dPlayer.cardTemplateWon = value; }
        }

        public int TutorialProgression
        {
            get { return this.dPlayer.tutorialProgression; }
            set { this.dPlayer.tutorialProgression = value; }
        }

        public int InitialFactionSelected
        {
            get { return this.dPlayer.initialFactionSelected; }
            set { this.dPlayer.initialFactionSelected = value; }
        }

        public string PlayerName
        {
            get { return this.dPlayer.playerName; }
            set { this.dPlayer.playerName = value; }
        }

        /// <summary>
        /// AuthenticationModule compares this value with the device's social id after login to
        /// decide whether to update the server.
        /// </summary>
        public string SocialId
        {
            get { return this.dPlayer.socialId; }
            set { this.dPlayer.socialId = value; }
        }

        public bool IsOnline
        {
            get { return this.dPlayer.isOnline; }
            set { this.dPlayer.isOnline = value; }
        }

        public string VersionNumber
        {
            get { return this.dPlayer.versionNumber; }
            set { this.dPlayer.versionNumber = value; }
        }
    }
}

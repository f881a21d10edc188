/*
 * Serializable template data class deriving from Template, made of public int, float and string
 * fields with no validation. Its only logic is ToString, which formats every field it declares.
 */
using UnityEngine;
using System;
using com.garrarel.snowstorm.template;

namespace com.garrarel.snowstorm.toa.module.card.component.data
{
    [Serializable]
    public class ActorTemplate : Template
    {
        /// <summary>
        /// Fields left unset keep the C# defaults: 0 for ints and floats, and null for strings.
        /// </summary>
        public int          family;
        public int          role;
        public int          size;

        public float        fov;
        public float        walkSpeed;
        public float        attackSpeed;

        public float        statA;
        public float        statB;
        public float        statC;
        public float        statMultiplier;
        public float        influenceMultiplier;

        public string       effect1;
        public string       effect2;
        public string       effect3;

        public float        attackRange;
        public float        projectileSpeed;
        public float        projectileLob;

        public float        spellReduction;
        public int          gabarit;
        public string       animationName;
        public string       projectileName;
        public string       vfxHitName;

        public float        areaRange;

        // Ai
        public string         aiInfo;
        public string         aiGoodWith;
        public string         aiBadAgainst;

        // Sfx
        public string       sfxAttack;
        public string       sfxProjectileHit;
        public string       sfxDeath;
        public string       sfxFootstep;
        public string       sfxSpawn;

        /// <summary>
        /// Builds a single string of every field declared in this class as name="value" inside
        /// [ActorTemplate ...], in declaration order. Floats are turned into text by their default
        /// ToString, so the decimal separator follows the current culture. Null strings appear
        /// empty between the quotes.
        /// </summary>
        public override string ToString()
        {
            return "[ActorTemplate family=\"" + family
                + "\", role=\"" + role
                + "\", size=\"" + size
                + "\", fov=\"" + fov
                + "\", walkSpeed=\"" + walkSpeed
                + "\", attackSpeed=\"" + attackSpeed
                + "\", statA=\"" + statA
                + "\", statB=\"" + statB
                + "\", statC=\"" + statC
                + "\", statMultiplier=\"" + statMultiplier
                + "\", influenceMultiplier=\"" + influenceMultiplier
                + "\", effect1=\"" + effect1
                + "\", effect2=\"" + effect2
                + "\", effect3=\"" + effect3
                + "\", attackRange=\"" + attackRange
                + "\", projectileSpeed=\"" + projectileSpeed
                + "\", projectileLob=\"" + projectileLob
                + "\", spellReduction=\"" + spellReduction
                + "\", gabarit=\"" + gabarit
                + "\", animationName=\"" + animationName
                + "\", projectileName=\"" + projectileName
                + "\", vfxHitName=\"" + vfxHitName
                + "\", areaRange=\"" + areaRange
                + "\", aiInfo=\"" + aiInfo
                + "\", aiGoodWith=\"" + aiGoodWith
                + "\", aiBadAgainst=\"" + aiBadAgainst
                + "\", sfxAttack=\"" + sfxAttack
                + "\", sfxProjectileHit=\"" + sfxProjectileHit
                + "\", sfxDeath=\"" + sfxDeath
                + "\", sfxFootstep=\"" + sfxFootstep
                + "\", sfxSpawn=\"" + sfxSpawn
                + "\"]";
        }
    }
}

/*
 * String constants for the tags put on actors and checked when filtering them, so every place that
 * adds or tests a tag uses one spelling. Side tags are not listed here; they are built at run time
 * from the EPlayer value.
 */
namespace toa
{
    /// <summary>
    /// Tag names put on actors (TagObject) and used to filter them. Each value is its own name.
    /// </summary>
    public static class Tags
    {
        /// <summary>
        /// The tag string is the stored value, not the field name, so renaming a field is harmless
        /// but changing a value means any stored tag spelled the old way stops matching.
        /// </summary>
        public const string Actor = "Actor";
        public const string Trainer = "Trainer";
        public const string Minion = "Minion";
        public const string Hideout = "Hideout";
        public const string Ground = "Ground";
        public const string Sky = "Sky";
        public const string Melee = "Melee";
        public const string Ranged = "Ranged";
        public const string Dying = "Dying";
        public const string InFOW = "InFOW";
        public const string NotInFOW = "NotInFOW";
        public const string Frozen = "Frozen";
        public const string Petrified = "Petrified";
        public const string Stunned = "Stunned";
        public const string Slowed = "Slowed";
        public const string Haste = "Haste";
        public const string Incapacitated = "Incapacitated";
        public const string Kamikaze = "Kamikaze";
        public const string IgnoreMelee = "IgnoreMelee";
        public const string IgnoreMinion = "IgnoreMinion";
        public const string HealOnDamage = "HealOnDamage";
        public const string InflictDoubleDamage = "InflictDoubleDamage";
        public const string InflictSlow = "InflictSlow";
        public const string InflictStun = "InflictStun";
        public const string TriggerAttackSpeedBoost = "TriggerAttackSpeedBoost";
        public const string TriggerDamageBoost = "TriggerDamageBoost";
        public const string TriggerDamageReductionBoost = "TriggerDamageReductionBoost";
        public const string FamilyAttackSpeedBuff = "FamilyAttackSpeedBuff";
        public const string FamilyDamageBuff = "FamilyDamageBuff";
        public const string FamilyDamageReductionBuff = "FamilyDamageReductionBuff";

        /// <summary>
        /// The tag that marks an actor as belonging to a side: the side's name, e.g. "Player_01".
        /// </summary>
        public static string PlayerSideTag(EPlayer aPlayerSide)
        {
            // Enum.ToString gives the member's name, so renaming an EPlayer member changes the
            // side tag; a value with no named member comes back as its number, e.g. "7".
            return aPlayerSide.ToString();
        }
    }
}

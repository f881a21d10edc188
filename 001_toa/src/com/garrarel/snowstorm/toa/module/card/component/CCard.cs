/*
 * Unity card component that combines two sources of data. Per-instance values (level, quantity and
 * deck list) live in its DCard data part. Fixed card data is read from a TCard template, looked up
 * in TemplateManager's cache by the TemplateId of the SnowstormView on the same GameObject. The
 * template-backed properties are read-only, repeat that lookup on every read, and only the
 * DCard-backed ones can be set.
 */
using System.Collections.Generic;
using UnityEngine;
using com.garrarel.entitysystem.attribute;
using com.garrarel.snowstorm.toa.module.card.component.data;
using allalor.common.patterns;
using com.garrarel.snowstorm.template;
using com.garrarel.entitysystem.entity;

namespace com.garrarel.snowstorm.toa.module.card.component
{
    [System.Serializable]
    [AddComponentMenu("SnowStorm/CCard")]
    public class CCard : MonoBehaviour
    {
        [DataComponentPartAttribute]
        public DCard dCard;

        public TCard TCard
        {
            get
            {
                // Nothing is cached: each access calls GetComponent and queries the template
                // cache, so reading several properties in a loop repeats both steps.
                SnowstormView _SnowstormView = GetComponent<SnowstormView>();

                return Singleton<TemplateManager>.Instance.TemplateCache.Get<TCard>(_SnowstormView.TemplateId);
            }
        }

        public int Level
        {
            get { return this.dCard.level; }
            set { this.dCard.level = value; }
        }

        public int Quantity
        {
            get { return this.dCard.quantity; }
            set { this.dCard.quantity = value; }
        }

        /// <summary>
        /// Returns and replaces the list reference held by DCard; no copy is made.
        /// </summary>
        public List<EntityId> DeckList
        {
            get { return this.dCard.deckList; }
            set { this.dCard.deckList = value; }
        }

        /// <summary>
        /// From here down, each property reads one field of TCard through a fresh lookup; for
        /// example, Cost returns TCard.cost.
        /// </summary>
        public int         Faction
        {
            get { return this.TCard.faction; }
        }

        public string      Rarity
        {
            get { return this.TCard.rarity; }
        }
        
        public int         Icon
        {
            get { return this.TCard.icon; }
        }
        
        public int         Cost
        {
            get { return this.TCard.cost; }
        }
        
        public int         Qty
        {
            get { return this.TCard.qty; }
        }
        
        public string      NameLocId
        {
            get { return this.TCard.nameLocId; }
        }

        public string      DescLocId
        {
            get { return this.TCard.descLocId; }
        }

        public string      LoreLocId
        {
            get { return this.TCard.loreLocId; }
        }

        public string      FamilyLocId
        {
            get { return this.TCard.familyLocId; }
        }

        public string      PictureResourceName
        {
            get { return this.TCard.pictureResourceName; }
        }

        public string      ThumbnailResourceName
        {
            get { return this.TCard.thumbnailResourceName; }
        }

        public string      IconResourceName
        {
            get { return this.TCard.iconResourceName; }
        }

        public int          CardType
        {
            get { return this.TCard.cardType; }
        }

        public string       TargetTemplateId
        {
            get { return this.TCard.targetTemplateId; }
        }
    }
}

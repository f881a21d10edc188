namespace com.garrarel.entitysystem.entity
{
	using System.Collections.Generic;
	using UnityEngine;

	public static class IEntityExtension
	{
	    /// <summary>
	    /// Retrieves entity's GameObject.
	    /// </summary>
	    /// <returns>Entity GameObject.</returns>
	    /// <param name="entity">Entity's hook Component.</param>
	    /// <remarks>This needs to actually be an extension method on IEntity because, when referenced through
	    /// the type IEntity, entity.gameObject doesn't work (Unity doesn't think it's feasible to cast an
	    /// interface abstraction to an actual Component). This way getting an entity's gameObject is as easy
	    /// as calling entity.gameObject().</remarks>
	    public static GameObject gameObject(this IEntity entity)
        {
            // An entity that is not a SnowstormView throws InvalidCastException. A null entity
            // casts to null and yields null.
            SnowstormView snowstormView = (SnowstormView) entity;
            // Unity's overloaded null check also treats a destroyed view as null, so a destroyed
            // entity returns null instead of throwing.
            return snowstormView == null ? null : snowstormView.gameObject;
        }
	    
        public static List<GameObject> ToGameObjectList(this List<IEntity> entities)
        {
            List<GameObject> result = new List<GameObject>(entities.Count );
            
            // Entries are cast without a null check, so each one must be a live SnowstormView.
            entities.ForEach( (e) => result.Add( ( (SnowstormView) e).gameObject) );

            return result;
        }
	}
}

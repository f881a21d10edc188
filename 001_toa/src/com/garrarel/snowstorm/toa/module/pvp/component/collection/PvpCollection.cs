/*
 * Empty sealed DatabaseCollection type; all its behaviour comes from AbstractCollection
 * parameterised with itself.
 */
namespace com.garrarel.snowstorm.toa.module.pvp.component.collection {
	using com.garrarel.entitysystem.attribute;
	using com.garrarel.entitysystem.entity.collection;

	[DatabaseCollection]
	public sealed class PvpCollection : AbstractCollection<PvpCollection> {
	}

}

/*
 * Empty sealed collection type marked for the database; all of its behaviour comes from its
 * generic base.
 */
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity.collection;

namespace com.garrarel.snowstorm.toa.module.energy.component.collection
{
	[DatabaseCollection]
	public sealed class EnergyCollection : AbstractCollection<EnergyCollection>
	{
	}
}

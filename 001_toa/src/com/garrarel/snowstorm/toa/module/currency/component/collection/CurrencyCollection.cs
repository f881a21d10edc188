/*
 * Empty sealed marker type whose behavior comes from DatabaseCollection and the self-typed
 * AbstractCollection base.
 */
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.entitysystem.entity;

namespace com.garrarel.snowstorm.toa.module.currency.component.collection
{
	[DatabaseCollection]
	public sealed class CurrencyCollection : AbstractCollection<CurrencyCollection>
	{
	}
}

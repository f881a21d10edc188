/*
 * Empty sealed collection type for trainers, marked as a database collection; its behaviour comes
 * from AbstractCollection.
 */
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity.collection;

namespace com.garrarel.snowstorm.toa.module.trainer.component.collection {
  #region Public classes
  [DatabaseCollectionAttribute]
  public sealed class TrainerCollection : AbstractCollection<TrainerCollection> {
  } 
  #endregion
}

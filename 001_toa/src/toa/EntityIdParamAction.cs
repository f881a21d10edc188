/*
 * Wraps a callback and its EntityId so the call can wait in the reconnection queue; ProcessAction
 * invokes it with the stored id.
 */
using System;
using com.garrarel.entitysystem.entity;

namespace toa
{
    class EntityIdParamAction : BaseToaAction
    {
        private Action<EntityId> mAction;
        private EntityId mEntityIdParam;

        public EntityIdParamAction(Action<EntityId> aAction, EntityId aEntityIdParam)
        {
            mAction = aAction;
            mEntityIdParam = aEntityIdParam;
        }

        public override void ProcessAction()
        {
            mAction.Invoke(mEntityIdParam);
        }
    }
}

using System.Collections.Generic;
using FrimaEngine;

namespace toa
{
	/// <summary>
	/// Pool of each particle effect (EFxParticle).
	/// Resources paths: every effect's prefab is "Prefabs/Fx/Particles/&lt;EFxParticle name&gt;" (for
	/// example "Prefabs/Fx/Particles/Spawn_Nature"). The spawn, death and trail effects, played for
	/// every creature or projectile, start with BUSY_POOL_SIZE instances, the others with POOL_SIZE.
	/// None has no prefab (null m_RData), so no pool is made for it.
	/// </summary>
	public static class FxParticleMap
	{
		private const string PATH = "Prefabs/Fx/Particles/";
		private const int POOL_SIZE = 5;
		private const int BUSY_POOL_SIZE = 10;

		private static readonly Dictionary<EFxParticle, PoolData> sValues = new Dictionary<EFxParticle, PoolData>();

		public static PoolData GetValue(EFxParticle aFxParticle)
		{
			PoolData lData;
			if (!sValues.TryGetValue(aFxParticle, out lData))
			{
				string lName = aFxParticle.ToString();
				lData = new PoolData();
				lData.m_RData = aFxParticle == EFxParticle.None ? null : new RData(PATH + lName);
				lData.m_PoolSize = lName.StartsWith("Spawn_") || lName.StartsWith("Death_") || lName.StartsWith("Trail_") ? BUSY_POOL_SIZE : POOL_SIZE;
				sValues.Add(aFxParticle, lData);
			}
			return lData;
		}
	}
}

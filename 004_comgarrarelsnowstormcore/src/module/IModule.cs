using System;
using allalor.common;

namespace com.garrarel.snowstorm.core.module
{
	/// <summary>
	/// A game module: updated by the ModuleManager and disposed with it.
	/// </summary>
	public interface IModule : IDisposable, IUpdatable
	{
	}
}

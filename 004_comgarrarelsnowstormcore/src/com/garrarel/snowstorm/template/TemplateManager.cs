/*
 * Holds one shared template cache and reads templates of a requested type from it by id.
 */
using allalor.common.patterns;

namespace com.garrarel.snowstorm.template
{
	public class TemplateManager : Singleton<TemplateManager>
	{
		public readonly TemplateCache TemplateCache = new TemplateCache();

		public T GetTemplate<T>(string id) where T : Template
		{
			return TemplateCache.Get<T>(id);
		}
	}
}

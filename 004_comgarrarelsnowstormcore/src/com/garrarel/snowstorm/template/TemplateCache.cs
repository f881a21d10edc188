using System.Collections.Generic;
using System.Linq;

namespace com.garrarel.snowstorm.template
{
	/// <summary>
	/// The loaded templates by id.
	/// </summary>
	public class TemplateCache
	{
		private readonly Dictionary<string, Template> templates = new Dictionary<string, Template>();

		/// <summary>Adds the template, or replaces the one of the same id.</summary>
		public void Put(Template template)
		{
			lock (templates)
				templates[template.Id] = template;
		}

		/// <summary>The template of that id if it is a T, else null.</summary>
		public T Get<T>(string id) where T : Template
		{
			Template template;
			lock (templates)
				return id != null && templates.TryGetValue(id, out template) ? template as T : null;
		}

		/// <summary>Every template that is a T.</summary>
		public List<T> GetByType<T>() where T : Template
		{
			lock (templates)
				return templates.Values.OfType<T>().ToList();
		}
	}
}

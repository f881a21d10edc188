using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using com.garrarel.snowstorm.versioning.census;
using com.garrarel.snowstorm.versioning.loaders;
using allalor.common.log;
using allalor.common.typeregistry;

namespace com.garrarel.snowstorm.template.loaders
{
	/// <summary>
	/// Loads the templates a census names: each item's JSON file is read onto the public fields of the class
	/// the item names (a registered type), and the template goes into the TemplateManager's cache.
	/// </summary>
	public class TemplateLoader
	{
		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
		{
			IncludeFields = true,
			Converters = { new JsonStringEnumConverter() }
		};

		private readonly ushort parallelism;
		private readonly bool loadArchived;

		public TemplateLoader(ushort parallelism, bool loadArchived)
		{
			this.parallelism = Math.Max((ushort)1, parallelism);
			this.loadArchived = loadArchived;
		}

		/// <summary>
		/// Loads the items, at most the set number at a time. <paramref name="perItem" /> gets each template,
		/// or null when it failed; <paramref name="done" /> gets whether all succeeded.
		/// </summary>
		public void Load(IEnumerable<CensusItem> items, JSONLoader loader, Action<bool> done, Action<CensusItem, Template> perItem)
		{
			var pending = new Queue<CensusItem>(items.Where(i => loadArchived || !i.Archived));
			int running = 0;
			bool allLoaded = true;
			Action next = null;
			next = () =>
			{
				if (pending.Count == 0)
				{
					if (running == 0)
						done(allLoaded);
					return;
				}
				var item = pending.Dequeue();
				running++;
				loader.Load(item.Path ?? "templates/" + item.Id + ".json", json =>
				{
					var template = Parse(item, json);
					if (template == null)
						allLoaded = false;
					else
						TemplateManager.Instance.TemplateCache.Put(template);
					running--;
					if (perItem != null)
						perItem(item, template);
					next();
				});
			};
			if (pending.Count == 0)
			{
				done(true);
				return;
			}
			for (int i = 0; i < parallelism && pending.Count > 0; i++)
				next();
		}

		private static Template Parse(CensusItem item, string json)
		{
			var type = TypeRegistry.GetTypeFromClassName(item.ClassName);
			if (json == null || !typeof(Template).IsAssignableFrom(type))
			{
				Log.Error("Cannot load template '{0}' of class '{1}'.", item.Id, item.ClassName);
				return null;
			}
			try
			{
				var template = (Template)JsonSerializer.Deserialize(json, type, Options);
				template.Id = template.Id ?? item.Id;
				return template;
			}
			catch (JsonException e)
			{
				Log.Error("Template '{0}' is not valid: {1}", item.Id, e.Message);
				return null;
			}
		}
	}
}

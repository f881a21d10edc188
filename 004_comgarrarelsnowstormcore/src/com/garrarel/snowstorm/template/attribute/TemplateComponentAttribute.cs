using System;

namespace com.garrarel.snowstorm.template.attribute
{
	/// <summary>
	/// Marks a template that entities refer to by their template id.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TemplateComponentAttribute : Attribute
	{
	}
}

using System;
using System.Reflection;
using Snowstorm.Serialization.Amf;

namespace com.garrarel.snowstorm.rpc.utils
{
	public static class DynamicInvocationUtils
	{
		/// <summary>
		/// Fits decoded AMF values to a method's parameters: each value converted to its parameter's type
		/// (numbers, lists, payload classes, enums), missing ones given their default.
		/// </summary>
		public static void PrepareReflectiveInvokeParameters(MethodInfo method, ref object[] parameters)
		{
			var parameterInfos = method.GetParameters();
			var prepared = new object[parameterInfos.Length];
			for (int i = 0; i < parameterInfos.Length; i++)
			{
				var type = parameterInfos[i].ParameterType;
				if (parameters != null && i < parameters.Length)
					prepared[i] = AmfUtils.ConvertTo(parameters[i], type);
				else if (parameterInfos[i].HasDefaultValue)
					prepared[i] = parameterInfos[i].DefaultValue;
				else
					prepared[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			parameters = prepared;
		}
	}
}

/*
 * Keeps a static table of converters keyed by the exact runtime type they accept, which Convert
 * uses to turn RPC parameters into another form; a value whose type has no entry passes through
 * unchanged. The static constructor registers the GameObject-to-TransportEntity converter, so that
 * mapping is present unless it is later unregistered or cleared.
 */
namespace com.garrarel.snowstorm.unity.component.rpc
{
	using System;
	using System.Collections.Generic;
	using converters;
	using com.garrarel.entitysystem.entity.messaging;
	using allalor.common.patterns;
	using UnityEngine;

	public static class RPCParameterConverter
	{
		
		/// <summary>
		/// Static field initializers run before this body, so the dictionary already exists when
		/// the converter is registered here.
		/// </summary>
		static RPCParameterConverter()
		{
            // Register all the converters.
            RegisterConverter(new UnityGameObjectToTransportEntityConverter());
		}

      private static Dictionary<Type, IConverter> converters = new Dictionary<Type, IConverter>();

      public static void RegisterConverter<TToConvert,TConverted>( IConverter<TToConvert, TConverted> converter)
      {
          if (converter == null)
              throw new ArgumentNullException("converter");

          Type typeOfObjectToConvert = typeof (TToConvert);
          
          // Each source type may hold one converter; registering a second one for the same type
          // throws instead of replacing it.
          if (HasConverterForType(typeOfObjectToConvert))
          {
              throw new ArgumentException(String.Format("Converter already registered for objects of type '{0}'.", typeOfObjectToConvert));
          }

            converters[typeOfObjectToConvert] = converter;
      }

      public static void UnregisterConverter<TToConvert>()
      {
          Type typeOfConverter = typeof(TToConvert);

          if (HasConverterForType(typeOfConverter))
          {
              converters.Remove(typeOfConverter);
          }
      }

      public static void UnregisterConverter(IConverter converter)
      {
          if (converter == null)
              throw new ArgumentNullException("converter");

          foreach (KeyValuePair<Type, IConverter> converterEntry in converters)
          {
              if (converterEntry.Value == converter)
              {
                  converters.Remove(converterEntry.Key);
                  // Leaving the loop right after Remove keeps the enumerator from being advanced
                  // over a changed dictionary, which would throw.
                  break;
              }
          }
      }
      
      public static void ClearConverters()
      {
          converters.Clear();
      }

      public static bool HasConverterForType<T>()
      {
          return HasConverterForType(typeof (T));
      }

      public static bool HasConverterForType(Type type)
      {
          return converters.ContainsKey(type);
      }

      internal static object Convert(object toConvert)
      {
          if (toConvert == null)
          {
              return null;
          }

          // Lookup uses the exact runtime type, so a subclass of a registered type finds no
          // converter and is returned as is.
          Type typeToConvert = toConvert.GetType();

          if( !HasConverterForType(typeToConvert) )
          {
              return toConvert;
          }

          IConverter converter = converters[typeToConvert];
          return converter.Convert(toConvert);
      }
	}
}

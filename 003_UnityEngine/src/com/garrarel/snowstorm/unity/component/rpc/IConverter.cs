using System;

namespace com.garrarel.snowstorm.unity.component.rpc {

	//////////////////////////////////////////////////
	
	/// <summary>
	/// Implemented by classes that can convert an instance of type object to other type.
	/// </summary>
	public interface IConverter
	{
		/// <summary>
		/// Takes and returns untyped values so converters can be held and called without knowing
		/// their types.
		/// </summary>
		object Convert(object toConvert);
	}

	//////////////////////////////////////////////////
	
	/// <summary>
	/// Implemented by classes that can convert an instance of one type to another.
	/// </summary>
	/// <typeparam name="TToConvert">The type of the object to be converted.</typeparam>
	/// <typeparam name="TConverted">The type to which the object gets converted.</typeparam>
	public interface IConverter<TToConvert, TConverted>:IConverter
	{
		/// <summary>
		/// Typed overload; the untyped Convert above is still required of every implementer.
		/// </summary>
		TConverted Convert(TToConvert toConvert);
	}
} //END NAMESPACE

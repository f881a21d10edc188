/*
 * Makes a Unity GameObject act as an entity with an id, an owner, a parent, children and
 * components. Awake resolves the database collection, builds a new EntityId from it and registers
 * the view in EntityCache; OnDestroy removes it again. Each lifecycle step copies the local
 * transform into dTransform while sync is enabled. Start records every public [Response] method of
 * the attached components, using a static per-type cache. RPC sends component calls through
 * SnowstormEngine, and OnInvokeComponentResponse later dispatches each result by procedure name.
 * The hierarchy members wrap GameObject helpers and keep only Snowstorm children.
 */
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.snowstorm.unity;
using com.garrarel.snowstorm.unity.component;
using com.garrarel.snowstorm.unity.component.rpc;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.request;
using com.garrarel.snowstorm.rpc.utils;
using allalor.common.log;
using allalor.common.typeregistry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityEngine {

////////////////////////////////////////////////////////////////////////////////

/*
	
	Class: SnowstormView
	
*/
		
[Serializable]
[AddComponentMenu("SnowStorm/SnowstormView")]
[ExecuteInEditMode]
public sealed partial class SnowstormView : MonoBehaviour, IEntity, IGameObject, IDisposable
{
	public const int SNOWSTORM_VIEW_VERSION = 2;
	


	/*
		
		Local Attributes 
		
	*/

//	SCOPE = PUBLIC
	public IDatabaseCollection databaseCollection;
	
	/// <summary>
	/// Canonical collection name; if it is empty at Awake it is set to the default collection's
	/// canonical name, and Awake resolves databaseCollection from it.
	/// </summary>
	[SerializeField]
	internal string collectionCName;
	
	/// <summary>
	/// Read only in Awake: if it holds a value while collectionCName is empty, Awake throws instead
	/// of falling back to the default collection.
	/// </summary>
	[SerializeField]
	[Obsolete( "You should use collectionCName instead." )]
	internal string collectionName;

/// <summary>
/// Receives the local position, rotation and scale in SyncDTransform while enableDTransformSync is
/// true.
/// </summary>
[DataComponentPart]
public DTransform dTransform;

/// <summary>
/// When false, the first SyncDTransform call sets dTransform to null for good, so later calls have
/// nothing to copy.
/// </summary>
[SerializeField]
internal bool enableDTransformSync;

	
//	SCOPE = PRIVATE
	private readonly Dictionary<string, RemoteProcedureInfo> _responseMethods = new Dictionary<string, RemoteProcedureInfo>();

/// <summary>
/// Awake replaces this with a new EntityId built from databaseCollection, so a value stored on the
/// prefab does not outlive Awake.
/// </summary>
[SerializeField]
private EntityId entityId = EntityId.EMPTY;

/// <summary>
/// Changed through OwnerId, which takes the view out of the entity cache and puts it back around
/// the change.
/// </summary>
[SerializeField]
private EntityId ownerId = EntityId.EMPTY;

[SerializeField]
internal string prefabName = string.Empty;

[SerializeField]
internal string resourcePath = string.Empty;

[SerializeField]
private string templateId;

[SerializeField]
private int version = 0;

		
	/*
		
		Local Methods 
		
	*/

	
	//
	// NONSTATIC METHODS
	//

/*
 *
 * Awake
 *
 */
private void Awake()
{
	// ExecuteInEditMode also runs Awake in the editor, so DontDestroyOnLoad is applied only while
	// playing.
	if ( Application.isPlaying == true ) DontDestroyOnLoad( this );
	
	SyncDTransform();

	/*
		Set current collection name when it isn't set yet (newly instantiated object)
	 */

	if( string.IsNullOrEmpty( collectionCName ) == true )
	{
		// A legacy name with no canonical name marks a prefab that has not been migrated, so Awake
		// stops here rather than guessing a collection.
		if( string.IsNullOrEmpty( collectionName ) == false )
		{
			throw new InvalidOperationException( "You should open the editor to run the patch that fixes the prefabs collection names." );
		}

		collectionCName = DefaultCollection.Instance.CollectionCanonicalName;
	}

	databaseCollection = DatabaseCollectionUtil.GetCollection( collectionCName );
	// Runs on every Awake, so the Id always comes from the resolved collection.
	Id = new EntityId( databaseCollection );

	// Registration lets lookups by id, such as the ParentId setter, find this view; OnDestroy
	// removes it.
	EntityCache.Instance.Put( this );
}

/*
 *
 * Start
 *
 */
private void Start()
{
	SyncDTransform();
	// The census runs in Start rather than Awake, so it covers the components attached at that
	// point; components added later are not scanned.
	RPCMethodCensus();
}

/*
 *
 * OnDestroy
 *
 */
private void OnDestroy()
{
	SyncDTransform();
	EntityCache.Instance.Remove( this );
}

/*
 *
 * Update
 *
 */
private void Update()
{
	SyncDTransform();
}

/*
 *
 * SyncDTransform
 *
 */
private void SyncDTransform()
{
	// With sync disabled, the first call drops dTransform. With it enabled, every Awake, Start,
	// Update, OnDestroy and OnSerialization call copies the current local transform.
	if( dTransform != null )
	{
		if( enableDTransformSync == true )
		{
			dTransform.localPosition	= transform.localPosition;
			dTransform.localRotation	= transform.localRotation;
			dTransform.localScale		= transform.localScale;
		}
		else
		{
			dTransform					= null;
		}
	}
}

/*
 *
 * RPCMethodCensus
 *
 */
private void RPCMethodCensus()
{
	// Includes every component on the GameObject, such as the Transform and this view, not just
	// MonoBehaviours.
	var components					= gameObject.GetComponents<Component>();

	// Populate _responseMethods
	foreach( var component in components )
	{
		GetRPCMethods( component );
	}

	// Log
	foreach( KeyValuePair<string, RemoteProcedureInfo> entry in _responseMethods )
	{
		// Debug listing of each procedure name and its bound method after the census.
		Log.Debug( "   responseMethods[{0}]={1}", entry.Key, entry.Value.MethodInfo );
	}
}

/*
 * Cache structure for responding to the MethodFindability question
 *
 * Whenever there is a question of whether an instance's methods will be known to its
 * SnowstormView, this caching structure will answer.
 */
private struct CachedRPCMethodSensusInfo
{
	public readonly Dictionary<string, RemoteProcedureInfo> RequestInfos;
	public readonly Dictionary<string, RemoteProcedureInfo> ResponseInfos;

	public CachedRPCMethodSensusInfo(
		Dictionary<string, RemoteProcedureInfo> requestInfos,
		Dictionary<string, RemoteProcedureInfo> responseInfos)
	{
		RequestInfos	= requestInfos;
		ResponseInfos	= responseInfos;
	}
}

// Candidate information from the adornments found on an instance def
private class RemoteProcedureInfo
{
	/// <summary>
	/// The component instance the method is invoked on, so each view's response info points at its
	/// own components.
	/// </summary>
	private MethodInfo methodInfo;
	private object methodScope;

	public RemoteProcedureInfo( object methodScope, MethodInfo methodInfo )
	{
		this.methodScope			= methodScope;
		this.methodInfo				= methodInfo;
	}

	public object MethodScope
	{
		get { return methodScope; }
	}

	public MethodInfo MethodInfo
	{
		get { return methodInfo; }
	}
}

/*
 * Turns on reflection and caching for callable requests and responses-to-requests
 */
private static readonly Dictionary<Type, CachedRPCMethodSensusInfo> CachedRequestInfosByType =
	new Dictionary<Type, CachedRPCMethodSensusInfo>();

/// <summary>
/// Collects the [Response] methods of one component into _responseMethods, keyed by procedure name.
/// The first component of a given type is reflected over and its result stored in the static cache.
/// Any later component of that type reuses the cached MethodInfos and binds them to itself. For
/// example, two views that each carry a Health component reflect over Health once, and each
/// dispatches to its own Health.
/// </summary>
private void GetRPCMethods( Component component )
{
	// Cache hit?
	Type classType					= component.GetType();
	CachedRPCMethodSensusInfo cachedSensus;
	// Cache is static and keyed by type, so a hit rebinds the cached methods to this component.
	if( CachedRequestInfosByType.TryGetValue( classType, out cachedSensus ) == true )
	{
		// Add the ResponseInfos
		_responseMethods.Add( cachedSensus.ResponseInfos.ToDictionary( entry => entry.Key,
			entry => new RemoteProcedureInfo( component, entry.Value.MethodInfo ) ) );
	}
	else
	{
		/*
			Locate cache candidate
		 */

		MethodInfo[]										methods							= classType.GetMethods( BindingFlags.Instance |
			BindingFlags.Public |
			BindingFlags.DeclaredOnly );

		// Build new cache entry
		var requestInfosPerType								= new Dictionary<string, RemoteProcedureInfo>();
		var responseInfosPerType							= new Dictionary<string, RemoteProcedureInfo>();

		MethodInfo											method;
		object[]											resolvable;

		// for each one marked with the RPC response
		for( var i = 0; i < methods.Length; i++ )
		{
			// Because the lookup used DeclaredOnly, only public instance methods declared on the
			// component's own type appear here; [Response] methods inherited from a base class are
			// not seen.
			method											= methods[ i ];
			resolvable										= method.GetCustomAttributes( typeof( ResponseAttribute ),
				false );
			if( resolvable.Length > 0 )
			{
				// Only the first ResponseAttribute on a method is used, and its procedureName
				// becomes the dictionary key.
				var attribute								= resolvable[ 0 ] as ResponseAttribute;

				// add it to a new instance of response info
				var responseInfo							= new RemoteProcedureInfo( component, method );
				// Dictionary.Add throws ArgumentException if two methods of the same type declare
				// the same procedure name.
				responseInfosPerType.Add( attribute.procedureName, responseInfo );
			}
		}

		// cache it
		_responseMethods.Add( responseInfosPerType );
		// The static cache is shared by every SnowstormView; a later component of this type takes
		// the TryGetValue branch above.
		CachedRequestInfosByType.Add( classType, new CachedRPCMethodSensusInfo(
			requestInfosPerType, responseInfosPerType ) );
	}
}

/// <summary>
/// Builds an InvokeComponentRequest addressed by the component's registered class name, this
/// entity's Id and the procedure name. Each server parameter is converted in order, and the request
/// is handed to SnowstormEngine. The reply is routed by methodName to OnInvokeComponentResponse.
/// </summary>
public void RPC( ComponentRequestInfo requestInfo )
{
	var invokeRequest												= new InvokeComponentRequest();
	invokeRequest.componentCanonicalName							= TypeRegistry.GetRegisteredClassName(requestInfo.Component.GetType());
	invokeRequest.entityId											= Id;
	invokeRequest.methodName										= requestInfo.ProcedureName;

	// If there are no parameters, don't attempt conversion logic
	if (requestInfo.ServerParameters == null)
    {
		// An empty list rather than null, so the request carries a parameters list in both
		// branches.
		invokeRequest.parameters									= new List<object>();
		SnowstormEngine.SendInvokeComponentRequest(invokeRequest);
		return;
    }

	// Count() sizes the list up front; converted values keep the order of ServerParameters.
	var parameters													= new List<object>(requestInfo.ServerParameters.Count());
	
	foreach (var param in requestInfo.ServerParameters)
	{
		var convertedParam											= RPCParameterConverter.Convert(param);
		parameters.Add(convertedParam);
	}

	invokeRequest.parameters										= parameters;
	SnowstormEngine.SendInvokeComponentRequest(invokeRequest);
}

/*
 * Invokes the appropriate cached MethodInfo from the response to an RPC
 *
 * InvokeComponentResponse contains the procedure name and the invocation result.
 */
internal void OnInvokeComponentResponse(InvokeComponentResponse response)
{
	// If the procedureName does not map to a cached MethodInfo, problems.
	if( _responseMethods.ContainsKey( response.methodName ) == false )
	{
		// This happens when the response arrives before Start has run the census, or when no
		// component declares a [Response] method with this name.
		throw new KeyNotFoundException( string.Format( "MethodInfo not found for procedure name=\"{0}\".",
			response.methodName ) );
	}

	// Invoke this MethodInfo
	var responseMethod												= _responseMethods[ response.methodName ];
	var methodScope													= responseMethod.MethodScope;
	var methodInfo													= responseMethod.MethodInfo;
	var responseResult												= response.invokeResult;

	// A non-null result must be a List<object>, and its items become the method's positional
	// arguments; a null result calls the method with no arguments.
	var parameters													= responseResult.result != null
		? ( ( List<object> ) responseResult.result ).ToArray()
		: new object[ 0 ];

	// The array is passed by ref, so the one given to Invoke may not be the array built above.
	DynamicInvocationUtils.PrepareReflectiveInvokeParameters( methodInfo, ref parameters );
	// Exceptions thrown by the response method reach the caller wrapped in
	// TargetInvocationException.
	methodInfo.Invoke( methodScope, parameters );
}
        
	//
	// IGameObject
	//

//////////////////////////////////////////////////
		
/*
 *
 * GetComponent 
 *
 */
public T GetComponent< T >() where T : class
{
	// Returns null when the type is rejected, when no component matches, or when the match is not
	// a T.
	Component component												= GetComponent( typeof( T ) );

	return component as T;
}
		
/*
 *
 * GetComponent 
 *
 */
public Component GetComponent( Type type )
{
	Component component												= null;

	if( ValidateComponentType( type ) == true )
	{
		// base. reaches Unity's Component.GetComponent(Type) instead of this overload, so it does
		// not call itself.
		component													= base.GetComponent( type );
	}

	return component;
}
		
/*
 *
 * GetComponents 
 *
 */
public T[] GetComponents< T >() where T : class
{
	// GetComponents returns null for types that are neither Components nor interfaces, so this
	// throws in that case.
	Component[] components											= GetComponents( typeof( T ) );
	var tComponents													= new List< T >( components.Length );

	foreach( var component in components )
	{
		// With T an interface, Unity returns only the components implementing it, so the as-cast
		// keeps every element.
		tComponents.Add( component as T );
	}

	return tComponents.ToArray();
}
		
/*
 *
 * GetComponents 
 *
 */
public Component[] GetComponents( Type type )
{
	// Stays null for rejected types, unlike GetComponentsByType, which returns an empty list in
	// that case.
	Component[] components											= null;

	if( ValidateComponentType( type ) == true )
	{
		components													= base.GetComponents( type );
	}

	return components;
}

/*
 *
 * ValidateComponentType
 *
 */
private bool ValidateComponentType( Type type )
{
	bool isTypeValid												= false;

	// Component subtypes and interfaces reach Unity's lookup; any other type yields null or a
	// null array.
	if( typeof( Component ).IsAssignableFrom( type ) == true || type.IsInterface == true )
	{
		isTypeValid													= true;
	}

	return isTypeValid;
}
		
	//
	// GAMEOBJECT
	//

/*
 *
 * Root
 *
 */
public IGameObject Root
{
	get { return null; }
}
		
/*
 *
 * Parent
 *
 */
public IGameObject Parent
{
	get
	{
		GameObject parent											= gameObject.GetParent();

		IGameObject go												= parent.snowstormView();

		return go;
	}

	set
	{
		// Only SnowstormView parents are accepted; the cast throws for any other IGameObject
		// implementation.
		var snowstormView											= ( SnowstormView )value;
		GameObject go												= snowstormView.gameObject;
		go.AddChild( gameObject );
		EntityUtility.AjustHierarchy( this, snowstormView );
	}
}

/*
 *
 * Children
 *
 */
public List< IGameObject > Children
{
	get
	{
		// Only direct children that are Snowstorm game objects are kept; other child GameObjects
		// are skipped.
		var children												= gameObject.GetChildren();
		List< IGameObject > snowstormChildren						= new List< IGameObject >();
		foreach( GameObject child in children )
		{
			if( child.IsSnowstormGameObject() )
			{
				snowstormChildren.Add( child.snowstormView() );
			}
		}
		return snowstormChildren;
	}
}

/*
 *
 * numChildren
 *
 */
public int numChildren
{
	get
	{
		// Builds the whole filtered Children list on each read, so the count leaves out
		// non-Snowstorm children.
		return Children.Count;
	}
}

/*
 *
 * AddChild
 *
 */
[Obsolete( "Child index are irrelevant in Unity. Please use the AddChild(IGameObject child) implementation.", false )]
public IGameObject AddChild( IGameObject child, int index )
{
	// The index is ignored; the child is added in the same way as the one-argument overload.
	return AddChild( child );
}

/*
 *
 * AddChild
 *
 */
public IGameObject AddChild( IGameObject child )
{
	var snowstormView												= ( SnowstormView ) child;
	gameObject.AddChild( snowstormView.gameObject );
	return child;
}

/*
 *
 * Contains
 *
 */
public bool Contains( IGameObject child )
{
	var snowstormView												= ( SnowstormView ) child;
	return gameObject.Contains( snowstormView.gameObject );
}

/*
 *
 * GetChild
 *
 */
public IGameObject GetChild( EntityId entityId, bool recursive )
{
	// Returns the first Snowstorm child whose Id matches, in the order the GameObject helper lists
	// them, or null if none does.
	var children												= recursive ?
	                                                                  gameObject.GetChildrenRecursive() : gameObject.GetChildren();
	foreach( var child in children )
	{
		if( child.IsSnowstormGameObject() )
		{
			if( child.snowstormView().Id == entityId )
			{
				return child.snowstormView();
			}
		}
	}
	return null;
}

/*
 *
 * GetChild
 *
 */
public IGameObject GetChild( EntityId entityId )
{
	return GetChild( entityId, false );
}
		
/*
 *
 * GetChild ( name )
 *
 */
public IGameObject GetChild( string name, bool recursive )
{
	// Unlike the EntityId overload, the name lookup does not check IsSnowstormGameObject before
	// converting the match.
	GameObject child												= gameObject.GetChild( name, recursive );
	return child.snowstormView();
}

/*
 *
 * GetChild ( name )
 *
 */
public IGameObject GetChild( string name )
{
	GameObject child												= gameObject.GetChild( name );
	return child.snowstormView();
}

/*
 *
 * GetChild ( index )
 *
 */
public IGameObject GetChild( int index )
{
	GameObject child												= gameObject.GetChild( index );
	return child.snowstormView();
}
		
/*
 *
 * GetChildIndex
 *
 */
public int GetChildIndex( IGameObject child )
{
	// The result is a position in the unfiltered list of child GameObjects, so non-Snowstorm
	// children count too; -1 means the child is not a direct child.
	List< GameObject > children										= gameObject.GetChildren();
	var go															= ( child as SnowstormView ).gameObject;
	for( int i = 0; i < children.Count; i++ )
	{
		if( children[ i ] == go ) return i;
	}
	return -1;
}

/*
 *
 * GetChildren
 *
 */
public List< IGameObject > GetChildren( bool recursive )
{
	var children													= recursive ? gameObject.GetChildrenRecursive() : gameObject.GetChildren();
	List< IGameObject >snowstormChildren							= new List< IGameObject >();
	foreach( GameObject child in children )
	{
		if( child.IsSnowstormGameObject() )
		{
			snowstormChildren.Add( child.snowstormView() );
		}
	}
	return snowstormChildren;
}

/*
 *
 * GetChildren
 *
 */
public List< IGameObject > GetChildren()
{
	return GetChildren( false );
}

/*
 *
 * RemoveChild ( child )
 *
 */
public IGameObject RemoveChild( IGameObject child )
{
	var snowstormView												= ( SnowstormView ) child;
	gameObject.RemoveChild( snowstormView.gameObject );
	return child;
}

/*
 *
 * RemoveChildren
 *
 */
public void RemoveChildren()
{
	gameObject.RemoveChildren();
}


	//
	// ENTITY
	//

/*
 *
 * Id
 *
 */
public EntityId Id
{
	get { return entityId; }
	set { entityId = value;}
}

/*
 *
 * TemplateId
 *
 */
public string TemplateId
{
	get { return templateId; }
	set { templateId = value;}
}

/*
 *
 * OnSerialization
 *
 */
public void OnSerialization()
{
	SyncDTransform();
}

/*
 *
 * OwnerId
 *
 */
public EntityId OwnerId
{
	get { return ownerId; }
	// The view is removed from the cache before the owner changes and put back afterward, so the
	// cache receives it with the new owner value.
	set
	{ 
		EntityCache.Instance.Cache.Remove( this );

		ownerId													= value;

		EntityCache.Instance.Cache.Put( this );
	}
}

/*
 *
 * ParentId
 *
 */
public EntityId ParentId
{
	get
	{
		var parent												= Parent;

		// A view with no Snowstorm parent reports a null ParentId.
		EntityId parentId										= parent != null ? ( ( IEntity )parent ).Id : null;

		return parentId;
	}

	set
	{
		if( value != null )
		{
			// For example, setting ParentId to p.Id fetches p from EntityCache and calls
			// p.AddChild(this), which reparents the GameObject under p.
			IGameObject gameObject									= ( IGameObject )EntityCache.Instance.Get( value );

			gameObject.AddChild( this );
		}
		else
		{
			// Setting null detaches the view from its current parent; it does nothing if there is
			// none.
			if( Parent != null )
			{
				Parent.RemoveChild( this );
			}
		}
	}
}

/*
 *
 * Name
 *
 */
public string Name
{
	get { return gameObject.name; }
	set { gameObject.name = value; }
}

/*
 *
 * PrefabName
 *
 */
public string PrefabName
{
	get { return prefabName; }
	set { prefabName = value; }
}

/*
 *
 * Components
 *
 */
public List< object > Components
{
	get
	{
		// Asking for MonoBehaviour leaves out built-in components such as the Transform; FindAll
		// then drops null entries from the result.
		Component[] components											= GetComponents( typeof( MonoBehaviour ) );
		List< object > componentsList									= new List< object >( components );
		componentsList													= componentsList.FindAll( c => c != null );

		return componentsList;
	}
}

/*
 *
 * GetComponentByType
 *
 */
public object GetComponentByType( Type type, bool strictType )
{
	// strictType only decides whether a warning is logged; the lookup itself does not change.
	if( strictType == true ) StrictTypeWarning();

	var component													= GetComponent( type );
	return component;
}

/*
 *
 * GetComponentByType
 *
 */
public object GetComponentByType( Type type )
{
	return GetComponentByType( type, false );
}

/*
 *
 * GetComponentByType< T >
 *
 */
public T GetComponentByType< T >( bool strictType ) where T : class
{
	if( strictType == true ) StrictTypeWarning();

	var component													= this.GetComponent< T >();

	return component;
}

/*
 *
 * GetComponentByType< T >
 *
 */
public T GetComponentByType< T >() where T : class
{
	return GetComponentByType< T >( false );
}

/*
 *
 * GetComponentsByType
 *
 */
public List< object > GetComponentsByType( Type type, bool strictType )
{
	if( strictType == true ) StrictTypeWarning();

	var components													= GetComponents( type );

	List< object > componentsList									= null;

	// Turns the null array returned for rejected types into an empty list, so callers always get a
	// list.
	if( components != null )
	{
		componentsList												= new List< object >( components );
	}
	else
	{
		componentsList												= new List< object >( 0 );
	}

	return componentsList;
}

/*
 *
 * GetComponentsByType
 *
 */
public List< object > GetComponentsByType( Type type )
{
	return GetComponentsByType( type, false );
}

/*
 *
 * GetComponentsByType< T >
 *
 */
public List< T > GetComponentsByType< T >( bool strictType ) where T : class
{
	if( strictType == true ) StrictTypeWarning();

	var components													= GetComponents( typeof( T ) );

	List< T > componentsList										= null;

	if( components != null )
	{
		componentsList												= new List< T >( components.Cast< T >() );
	}
	else
	{
		componentsList												= new List< T >( 0 );
	}

	return componentsList;
}

//////////////////////////////////////////////////
		
/*
 *
 * GetComponentsByType< T >
 *
 */
public List< T > GetComponentsByType< T >() where T : class
{
	return GetComponentsByType< T >( false );
}

/*
 *
 * HasComponent
 *
 */
public bool HasComponent( Type type, bool strictType )
{
	if( strictType == true ) StrictTypeWarning();

	return GetComponent( type ) != null;
}

/*
 *
 * HasComponent
 *
 */
public bool HasComponent( Type type )
{
	return GetComponent( type ) != null;
}

	
	//
	// IEntity + IGameObject
	//

/*
 *
 * Dispose
 *
 */
public void Dispose()
{
	// Unity's Destroy is deferred to the end of the frame; OnDestroy then takes the view out of
	// the entity cache.
	Destroy( gameObject );
}
		
/*
 *
 * StrictTypeWarning
 *
 */
private void StrictTypeWarning()
{
	// Frame 0 is this method and frame 1 the strictType overload that called it, so frame 3 is the
	// method two calls above that overload.
	var stackFrame													= new System.Diagnostics.StackFrame( 3 );

	// No WARNING if access is coming from the EntityUtility
	if( stackFrame.GetMethod().DeclaringType == typeof( EntityUtility ) ) return;

	Log.Warning( "strictType search cannot be implemented with Unity." );
}
	
} // END SnowstormView



/*
	
	Class: Extensions 
	
*/

/*
 *
 * SnowstormViewListExtension
 *
 */
public static class SnowstormViewListExtension
{
	/*
	 * Convert the List of SnowstormView to a list of GameObject
	 */
	public static List<GameObject> ToGameObjectList( this List<SnowstormView> snowstormViews )
    {
		List<GameObject> result = new List<GameObject>(snowstormViews.Count);
		snowstormViews.ForEach(sv => result.Add(sv.gameObject));
		return result;
    }
	/*
	 * Convert the List of SnowstormView to a list of IEntity
	 */
	public static List<IEntity> ToIEntityList( this List<SnowstormView> snowstormViews )
    {
		return snowstormViews.ConvertAll(sv => (IEntity)sv);
    }

} // END SnowstormViewListExtension

/*
 *
 * TransformExtensions
 *
 */
public static class TransformExtensions
{
	

	/*
	 * Find in a transform
	 */
	public static Transform Find( this Transform transform, string name, bool recursive )
	{
		// Without recursion this is Unity's Transform.Find, which also treats names with '/' as
		// paths.
		if ( !recursive ) return transform.Find( name );
		List< Transform > transforms = new List< Transform >();
		transforms.Add( transform );
		// Breadth-first search: each transform's direct children are checked by name before the
		// next level is queued, so the shallowest match wins. The starting transform's own name is
		// never compared.
		while ( transforms.Count > 0 )
		{
			Transform current = transforms[ 0 ];
			transforms.RemoveAt( 0 );
			Transform target = current.Find( name );
			if( target != null )
			{
				return target;
			}
			// The one-argument call binds to the direct-children overload below.
			transforms.AddRange( GetChildren( current ) );
		}
		return null;
	}
	
	/*
	 *  Get children from a transform
	 */
	public static List<Transform> GetChildren( this Transform transform)
	{
		var children = new List<Transform>( transform.childCount );
		foreach( Transform child in transform )
		{
			children.Add( child );
		}
		return children;
	}
	
	/*
	 * Get children from a transform recursively
	 */
	public static List<Transform> GetChildren( this Transform transform, bool recursive )
	{
		// The recursive result starts with the transform itself and then lists descendants
		// breadth-first; root with children A and B, where A has C, gives [root, A, B, C].
		if( !recursive ) return transform.GetChildren();
		List< Transform > transforms = new List< Transform > ();
		transforms.Add(transform);
		// The loop bound is reread on each pass, so transforms appended here are expanded in turn
		// until no new children appear.
		for ( int i = 0; i < transforms.Count; i++ )
		{
			transforms.AddRange( GetChildren( transforms[ i ] ) );
		}
		return transforms;
	}

} // END TransformExtensions

} //END MODULE

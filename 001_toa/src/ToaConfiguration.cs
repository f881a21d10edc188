using UnityEngine;

/// <summary>
/// Toa Configuration.
/// </summary>
public class ToaConfiguration : FrimaEngine.MonoSingleton<ToaConfiguration>
{
	/// <summary>
	/// True if we can use SSL for http communications.
	/// </summary>
	[SerializeField()]
	private bool m_CanUseSSL = false;

	/// <summary>
	/// Select the build mode to use.
	/// </summary>
	[SerializeField()]
	[Header ("Snowstorm Configuration")]
	private EBuildMode m_BuildMode = EBuildMode.Dev;

	/// <summary>
	/// Server address in Debug mode.
	/// </summary>
	[SerializeField()]
	private string m_DebugServerAddress = "1-debug-gs-toa.example";

	/// <summary>
	/// Server address in Dev mode.
	/// </summary>
	[SerializeField()]
	private string m_DevServerAddress = "1-dev-gs-toa.example";

	/// <summary>
	/// Server address in Live mode.
	/// </summary>
	[SerializeField()]
	private string m_LiveServerAddress = "1-live-gs-toa.example";

	/// <summary>
	/// Server address in QA mode.
	/// </summary>
	[SerializeField()]
	private string m_QaServerAddress = "1-qa-gs-toa.example";

	/// <summary>
	/// Server address in Staging mode.
	/// </summary>
	[SerializeField()]
	private string m_StagingServerAddress = "1-staging-gs-toa.example";

	/// <summary>
	/// Server application name.
	/// </summary>
	[SerializeField()]
	private string m_ServerAppName = "toa";

	/// <summary>
	/// Server application version.
	/// </summary>
	[SerializeField()]
	private string m_ServerAppVersion = "0.1";

	/// <summary>
	/// Server port to open the connection.
	/// </summary>
	[SerializeField()]
	private string m_ServerPort = "8080";

	/// <summary>
	/// Server address in Stable mode.
	/// </summary>
	[SerializeField()]
	private string m_StableServerAddress = "1-stable-gs-toa.example";

    /// <summary>
    /// Routing Service Address
    /// </summary>
    [SerializeField()]
    private string m_RoutingServiceAddress = "https://routing.game.example/";

    #region Properties
    public string ServerAppName
	{
		get
		{
			return m_ServerAppName;
		}
	}

	public string ServerAppVersion
	{
		get
		{
			return m_ServerAppVersion;
		}
	}
	#endregion

	#region Public

	/// <summary>
	/// Determines whether this instance can use SSL.
	/// </summary>
	/// <returns><c>true</c> if this instance can use SSL; otherwise, <c>false</c>.</returns>
	public bool CanUseSSL()
	{
		return m_CanUseSSL;
	}

	/// <summary>
	/// Gets the game server DNS.
	/// </summary>
	/// <returns>The game server DNS.</returns>
	public string GetGameServerDNS()
	{
		if ((mServerUrl != null) && (string.Compare(mServerUrl, string.Empty) != 0))
		{
			return mServerUrl;
		}
		else
		{
			switch (m_BuildMode)
			{
				case EBuildMode.QA:
					return m_QaServerAddress;

				case EBuildMode.Debug:
					return m_DebugServerAddress;

				case EBuildMode.Dev:
					return m_DevServerAddress;

				case EBuildMode.Stable:
					return m_StableServerAddress;

				case EBuildMode.Staging:
					return m_StagingServerAddress;

				case EBuildMode.Live:
					return m_LiveServerAddress;

				default:
					return string.Empty;
			}
		}
	}

	/// <summary>
	/// Gets the server port.
	/// </summary>
	/// <returns>The server port.</returns>
	public string GetPort()
	{
		return m_ServerPort;
	}

	/// <summary>
	/// Sets the build mode.
	/// </summary>
	/// <param name="aBuildMode">A build mode.</param>
	public void SetBuildMode(EBuildMode aBuildMode)
	{
		m_BuildMode = aBuildMode;
	}

	public string CurrentBuildMode()
	{
		return m_BuildMode.ToString();
	}

	/// <summary>
	/// Sets the server config.
	/// </summary>
	/// <param name="aUrl">A URL.</param>
	/// <param name="aPort">A port.</param>
	public void SetServerConfig(string aUrl, string aPort)
	{
		mServerUrl = aUrl;
		m_ServerPort = aPort;
	}
	#endregion

	#region Protected

	/// <summary>
	/// Initialize this instance.
	/// </summary>
	protected override void Init()
	{
        mVersion = GetComponent<VersionNumber>();
    }
    #endregion

    #region private

    /// <summary>
    /// SnowStorm version
    /// </summary>
    private VersionNumber mVersion;

    /// <summary>
    /// Server URL  used for IP testing.
    /// </summary>
    private string mServerUrl;
    #endregion

    #region user properties and methods

    public string AppVersion{ get { return mVersion.Version; } }
    public string RoutingServiceAddress
    {
        get
        {
            string m_platform = "android";
#if UNITY_ANDROID || UNITY_EDITOR
            m_platform = "android";
#elif UNITY_IOS
            m_platform = "ios";
#endif
            return m_RoutingServiceAddress + m_platform + "/" + AppVersion;
        }
    }
    #endregion



    /// <summary>
    /// Gets and sets the local user name, just for testing, don't use it for production.
    /// </summary>
    /// <value>The name of the local user.</value>
    public static string LocalUserName
	{
		get;
		set;
	}

	/// <summary>
	/// Gets and sets the remote user name, just for testing, don't use it for production..
	/// </summary>
	/// <value>The name of the remote user.</value>
	public static string RemoteUserName
	{
		get;
		set;
	}
}

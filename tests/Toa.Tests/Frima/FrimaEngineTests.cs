/*
 * Exercises ScreenManager, PoolGroup and RDataLauncher against prefab JSON files written once into
 * a fresh temporary folder. The static constructor writes the prefabs. Each test's constructor
 * points Resources.RootPath at that folder and resets HostLoop, and Dispose resets the loop again
 * and restores the previous root so other test classes read their own assets. Showing a screen,
 * loading a pool and launching managers all complete over frames, so each test advances
 * HostLoop.Step or RunUntil before asserting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FrimaEngine;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Toa.Tests.Frima
{
    /// <summary>
    /// An empty UIScreen subclass, so the screen and popup prefabs carry a component that
    /// ScreenManager can return as a UIScreen.
    /// </summary>
    public class FrimaScreen : UIScreen
    {
    }

    /// <summary>
    /// No prefab carries this component, yet the launcher test expects exactly one instance to
    /// exist when OnTargetsLaunched fires.
    /// </summary>
    [FrimaManagerLauncher]
    public class LaunchedManager : UnityBehaviour
    {
    }

    /// <summary>
    /// The Connection prefab carries this component, which lets the launcher test check that it
    /// ends up with a single instance.
    /// </summary>
    [AllalorManager]
    public class LaunchedAllalorManager : MonoSingleton<LaunchedAllalorManager>
    {
    }

    /// <summary>FrimaEngine driven as the game drives it, on the Unity stand-in's host loop.</summary>
    [Collection("MainDriver")]
    public class FrimaEngineTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps separate test runs from sharing files.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "toa-frima-tests-" + Guid.NewGuid().ToString("N"));

        private readonly string mPreviousRootPath;

        static FrimaEngineTests()
        {
            WritePrefab("Screens/ScreenMain", "{\"name\":\"ScreenMain\",\"components\":[{\"type\":\"" + typeof(FrimaScreen).FullName + "\"}]}");
            WritePrefab("Popups/PopupConfirm", "{\"name\":\"PopupConfirm\",\"components\":[{\"type\":\"" + typeof(FrimaScreen).FullName + "\"}]}");
            WritePrefab("Fx/Spark", "{\"name\":\"Spark\"}");
            WritePrefab("Managers/Connection", "{\"name\":\"Connection\",\"components\":[{\"type\":\"" + typeof(LaunchedAllalorManager).FullName + "\"}]}");
            // Boot's RDataLauncher lists the Connection prefab as its one target through the
            // serialized m_Targets field.
            WritePrefab("Boot", "{\"name\":\"Boot\",\"components\":[{\"type\":\"FrimaEngine.RDataLauncher\",\"fields\":{\"m_Targets\":[{\"m_Path\":\"Managers/Connection\"}]}}]}");
        }

        public FrimaEngineTests()
        {
            // Saved so Dispose can put back whatever root was in use before this test.
            mPreviousRootPath = Resources.RootPath;
            Resources.RootPath = Root;
            HostLoop.Reset();
        }

        public void Dispose()
        {
            HostLoop.Reset();
            Resources.RootPath = mPreviousRootPath;
        }

        private static void WritePrefab(string aPath, string aJson)
        {
            string file = Path.Combine(Root, aPath + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, aJson);
        }

        [Fact]
        public void ScreenManagerShowsAPopupAboveTheScreenAndHidesIt()
        {
            var screenData = new RData("Screens/ScreenMain");
            var popupData = new RData("Popups/PopupConfirm");

            // ShowAndGetScreen returns a result that fills in over frames, so IsDone and Value are
            // only read after the steps.
            CoroutineResult<UIScreen> screen = ScreenManager.Instance.ShowAndGetScreen(screenData, ScreenManager.Layer.Screen);
            HostLoop.Step(0.1f);
            CoroutineResult<UIScreen> popup = ScreenManager.Instance.ShowAndGetScreen(popupData, ScreenManager.Layer.Popup);
            HostLoop.Step(0.1f);

            Assert.True(screen.IsDone && popup.IsDone);
            Assert.Equal("PopupConfirm", popup.Value.name);
            // Screens runs bottom to top: the popup, shown second, ends last and is the top
            // screen.
            Assert.Equal(new List<UIScreen> { screen.Value, popup.Value }, ScreenManager.Instance.Screens);
            Assert.True(ScreenManager.Instance.IsTopScreen(popup.Value));
            Assert.Same(popup.Value, ScreenManager.Instance.GetScreen(popupData));

            ScreenManager.Instance.HideScreen(popupData, ScreenManager.Layer.Popup);
            HostLoop.Step(0.1f);

            // Compared with == because a destroyed UnityEngine.Object equals null under its
            // overloaded operator, while the C# reference itself still exists and would pass
            // Assert.NotNull.
            Assert.True(popup.Value == null);
            Assert.False(ScreenManager.Instance.ContainsScreen(popupData));
            Assert.Equal(new List<UIScreen> { screen.Value }, ScreenManager.Instance.Screens);
            Assert.True(ScreenManager.Instance.IsTopScreen(screen.Value));
        }

        [Fact]
        public void PoolGroupHandsBackAReleasedInstance()
        {
            var spark = new RData("Fx/Spark");
            var parked = new Vector3(-50000, -50000, -50000);
            PoolGroup group = new GameObject("FxAnim").AddComponent<PoolGroup>();
            // The last option argument is the position a released instance is moved to, as the
            // assert after ReleaseInstance checks.
            group.AddPool(spark, 2, new BasicPoolOption(typeof(BasicPool), true, 5, parked));
            bool loaded = false;
            group.Load(g => loaded = true);
            // Load reports through its callback, so the loop is stepped until the flag is set.
            HostLoop.RunUntil(() => loaded, 10, 0.1f);
            Assert.True(group.IsLoaded && group.HasPool(spark));

            GameObject first = group.GetInstance(spark);
            GameObject second = group.GetInstance(spark);
            Assert.NotSame(first, second);
            Assert.True(first.activeSelf);

            group.ReleaseInstance(first);
            Assert.False(first.activeSelf);
            Assert.Equal(parked, first.transform.position);

            // The released instance is handed out again and reactivated, rather than a third
            // object being made.
            Assert.Same(first, group.GetInstance(spark));
            Assert.True(first.activeSelf);
        }

        [Fact]
        public void RDataLauncherStartsTheMarkedManagersBeforeOnTargetsLaunched()
        {
            var launcher = Object.Instantiate(Resources.Load<GameObject>("Boot")).GetComponent<RDataLauncher>();
            int raised = 0;
            int managers = -1;
            int allalorManagers = -1;
            // Counts are sampled inside the handler, so they show what existed at the moment the
            // event fired.
            launcher.OnTargetsLaunched += sender =>
            {
                raised++;
                managers = Object.FindObjectsOfType<LaunchedManager>().Length;
                allalorManagers = Object.FindObjectsOfType<LaunchedAllalorManager>().Length;
            };

            // One frame is not enough: the event must not have fired yet, and it is expected only
            // after the second step.
            HostLoop.Step(0.1f);
            Assert.Equal(0, raised);
            HostLoop.Step(0.1f);

            Assert.Equal(1, raised);
            Assert.Equal(1, managers);
            // The manager the target prefab carries is not started a second time.
            Assert.Equal(1, allalorManagers);
            // The singleton is the object instantiated from the Connection prefab, which carries
            // that prefab's name.
            Assert.Equal("Connection", LaunchedAllalorManager.Instance.name);
        }
    }
}

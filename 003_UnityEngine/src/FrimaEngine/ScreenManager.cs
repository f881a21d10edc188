using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
    /// <summary>
    /// Headless screen state machine: keeps the shown screens per layer in show order. A screen
    /// is the first UIScreen of the prefab its RData names (Resources.Load + Instantiate); hiding
    /// destroys it. Levels are scenes loaded by the RData's last path segment, on the next frame.
    /// </summary>
    public class ScreenManager : MonoSingleton<ScreenManager>
    {
        /// <summary>Display layers, lowest first.</summary>
        public enum Layer
        {
            Background,
            Screen,
            Popup,
            Transition,
            Top
        }

        private class Entry
        {
            public RData Data;
            public UIScreen Screen;
            public Layer Layer;
        }

        private readonly List<Entry> mEntries = new List<Entry>();

        /// <summary>Shown screens, lowest layer first, then in show order.</summary>
        public List<UIScreen> Screens
        {
            get
            {
                Prune();
                var result = new List<UIScreen>();
                foreach (Entry entry in Ordered())
                {
                    result.Add(entry.Screen);
                }
                return result;
            }
        }

        protected override void Init()
        {
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>Shows the screen (or brings the shown one to the top of the layer).</summary>
        public CoroutineResult<UIScreen> ShowAndGetScreen(RData aScreen, Layer aLayer)
        {
            return Show(aScreen, false, null, aLayer);
        }

        /// <summary>Same, then passes aInitInfo to the screen's InitInfos before its Start.</summary>
        public CoroutineResult<UIScreen> ShowAndGetScreen(RData aScreen, object aInitInfo, Layer aLayer)
        {
            return Show(aScreen, true, aInitInfo, aLayer);
        }

        /// <summary>The shown screen of that RData, or null.</summary>
        public UIScreen GetScreen(RData aScreen)
        {
            Entry entry = Find(aScreen);
            return entry != null ? entry.Screen : null;
        }

        public bool ContainsScreen(RData aScreen)
        {
            return Find(aScreen) != null;
        }

        /// <summary>Removes the screen from its layer and destroys it (end of frame).</summary>
        public void HideScreen(UIScreen aScreen)
        {
            if (aScreen == null)
            {
                return;
            }
            mEntries.RemoveAll(e => ReferenceEquals(e.Screen, aScreen));
            Destroy(aScreen.gameObject);
        }

        public void HideScreen(RData aScreen, Layer aLayer)
        {
            Prune();
            Entry entry = mEntries.FindLast(e => e.Layer == aLayer && Equals(e.Data, aScreen)) ?? Find(aScreen);
            if (entry != null)
            {
                HideScreen(entry.Screen);
            }
        }

        /// <summary>Replaces the screens of the Screen layer by this one.</summary>
        public void ChangeScreen(RData aScreen)
        {
            Prune();
            foreach (Entry entry in mEntries.FindAll(e => e.Layer == Layer.Screen))
            {
                HideScreen(entry.Screen);
            }
            ShowAndGetScreen(aScreen, Layer.Screen);
        }

        /// <summary>Loads the level's scene (Scenes/&lt;last path segment&gt;.json) on the next frame.</summary>
        public void ChangeLevel(RData aLevel)
        {
            if (aLevel == null || string.IsNullOrEmpty(aLevel.Name))
            {
                Debug.LogError("ScreenManager.ChangeLevel: no level given.");
                return;
            }
            string sceneName = aLevel.Name;
            HostLoop.RunNextFrame(() => HostLoop.LoadScene(sceneName));
        }

        public void ChangeLevelWithoutTransition(RData aLevel)
        {
            ChangeLevel(aLevel);
        }

        /// <summary>Shows the transition screen on the Transition layer, then changes level.</summary>
        public void ChangeLevelWithTransition(RData aLevel, RData aTransition)
        {
            StartCoroutine(ChangeLevelAfter(aLevel, aTransition));
        }

        /// <summary>
        /// True when the screen is the active one shown last on the highest layer, or, while no
        /// shown screen is active, an active screen its scene holds.
        /// </summary>
        public bool IsTopScreen(UIScreen aScreen)
        {
            Prune();
            Entry top = null;
            foreach (Entry entry in Ordered())
            {
                if (entry.Screen.isActiveAndEnabled)
                {
                    top = entry;
                }
            }
            return top != null ? ReferenceEquals(top.Screen, aScreen) : aScreen != null && aScreen.isActiveAndEnabled;
        }

        /// <summary>Drops a destroyed screen (called by UIScreen.OnDestroy).</summary>
        internal void Forget(UIScreen aScreen)
        {
            mEntries.RemoveAll(e => ReferenceEquals(e.Screen, aScreen));
        }

        private IEnumerator ChangeLevelAfter(RData aLevel, RData aTransition)
        {
            if (aTransition != null && !string.IsNullOrEmpty(aTransition.Path))
            {
                yield return ShowAndGetScreen(aTransition, Layer.Transition);
            }
            ChangeLevel(aLevel);
        }

        private CoroutineResult<UIScreen> Show(RData aScreen, bool aHasInfo, object aInitInfo, Layer aLayer)
        {
            var result = new CoroutineResult<UIScreen>();
            result.coroutine = StartCoroutine(ShowRoutine(aScreen, aHasInfo, aInitInfo, aLayer, result));
            return result;
        }

        private IEnumerator ShowRoutine(RData aScreen, bool aHasInfo, object aInitInfo, Layer aLayer, CoroutineResult<UIScreen> aResult)
        {
            Entry entry = Find(aScreen);
            bool shown = entry != null;
            if (shown)
            {
                mEntries.Remove(entry);
                entry.Layer = aLayer;
                mEntries.Add(entry);
                if (!entry.Screen.gameObject.activeSelf)
                {
                    entry.Screen.gameObject.SetActive(true);
                }
            }
            else
            {
                GameObject prefab = aScreen != null ? aScreen.Load<GameObject>() : null;
                if (prefab == null)
                {
                    Debug.LogError("ScreenManager: no screen prefab at " + aScreen);
                    aResult.Complete(null);
                    yield break;
                }
                GameObject instance = Instantiate(prefab);
                instance.name = prefab.name;
                UIScreen screen = instance.GetComponent<UIScreen>() ?? instance.GetComponentInChildren<UIScreen>(true);
                if (screen == null)
                {
                    Debug.LogError("ScreenManager: the prefab at " + aScreen + " has no UIScreen.");
                    Destroy(instance);
                    aResult.Complete(null);
                    yield break;
                }
                entry = new Entry { Data = aScreen, Screen = screen, Layer = aLayer };
                mEntries.Add(entry);
            }
            if (aHasInfo)
            {
                entry.Screen.InitInfos(aInitInfo);
            }
            aResult.Value = entry.Screen;
            // One frame so the new screen has run Start before the caller goes on.
            yield return null;
            // A shown screen handed here and hidden in the same frame (a prompt whose button asks for
            // the prompt again, then hides itself) is shown anew.
            if (shown && !mEntries.Contains(entry))
            {
                yield return ShowRoutine(aScreen, aHasInfo, aInitInfo, aLayer, aResult);
                yield break;
            }
            aResult.Complete(entry.Screen);
        }

        private Entry Find(RData aScreen)
        {
            if (aScreen == null)
            {
                return null;
            }
            Prune();
            return mEntries.FindLast(e => Equals(e.Data, aScreen));
        }

        private IEnumerable<Entry> Ordered()
        {
            for (Layer layer = Layer.Background; layer <= Layer.Top; layer++)
            {
                foreach (Entry entry in mEntries)
                {
                    if (entry.Layer == layer)
                    {
                        yield return entry;
                    }
                }
            }
        }

        private void Prune()
        {
            mEntries.RemoveAll(e => e.Screen == null);
        }
    }

    /// <summary>
    /// A running coroutine with its result: yield on it (or on its coroutine) to wait, then read Value.
    /// </summary>
    public class CoroutineResult<T> : CustomYieldInstruction
    {
        /// <summary>The coroutine producing the value.</summary>
        public Coroutine coroutine;

        /// <summary>The result (may be set before the coroutine ends).</summary>
        public T Value;

        public bool IsDone { get; private set; }

        public override bool keepWaiting
        {
            get { return !IsDone; }
        }

        internal void Complete(T aValue)
        {
            Value = aValue;
            IsDone = true;
        }
    }
}

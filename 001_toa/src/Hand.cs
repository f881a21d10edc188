/*
 * Lays out a card hand along a quadratic Bezier arc and animates cards into it with coroutines.
 * The opening hand is appended by ShowStartingHand, eased into a straight row for the mulligan,
 * and optionally swapped by ReplaceCards. MoveCardsToHand then moves every card onto the arc, and
 * OnStartingHandDone and the OnCardInHand event are raised once a shared counter shows all cards
 * have arrived. Later draws go through MoveCardToHand or a buffer filled by DrawTutorialHand. Each
 * draw inserts a card at index 0, recomputes the position and rotation of every slot, and waits on
 * mDrawTransit before taking the next buffered card. InitHand must run before any layout so the
 * curve and game-over listener exist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FrimaEngine;
using toa;

public class Hand : MonoBehaviour
{
    /// <summary>
    /// Parameterless signature used by OnStartingHandDone.
    /// </summary>
    public delegate void HandEventDelegate();

    /// <summary>
    /// Raised by InterpolationStartingHandExit after every card has finished its move onto the arc,
    /// just before OnCardInHand is dispatched.
    /// </summary>
    public event HandEventDelegate OnStartingHandDone;

    [SerializeField]
    [UnityEngine.Header("Interpolation information when drawing cards")]
    private DrawInfo m_DrawInfo;

    [UnityEngine.Header("Hand Settings")]
    [SerializeField]
    private HandInfo m_HandInfo;

    /// <summary>
    /// InterpolationStartingHandExit resets this to zero, and each WaitForFirstHand coroutine
    /// increments it when done; the exit waits until it equals the hand count.
    /// </summary>
    private int m_StartingHandExitDone;

    [UnityEngine.Header("Interpolation information for the starting hand")]
    [SerializeField]
    private StartingHandInfo m_StartingHandInfo;

    //Runtime properties
    private List<Card> mCardBuffer;

    /// <summary>
    /// Cards placed in the hand, in slot order: index i receives the i-th position and rotation
    /// from GetHandPositions and GetHandRotations. New draws are inserted at index 0.
    /// </summary>
    private List<Card> mCardInHand;

    /// <summary>
    /// The curve's control point, two endpoints and hand anchor below are world-space values
    /// refreshed by CreateCurve.
    /// </summary>
    private Vector3 mControlPoint;

    private Vector3 mCurvePointP1;

    private Vector3 mCurvePointP2;

    /// <summary>
    /// One shared flag: every InterpolateHand sets it true when started and sets it false when its
    /// card completes both phases. WaitDrawCard polls it so buffered draws happen one after
    /// another.
    /// </summary>
    private bool mDrawTransit;

    private Vector3 mHandPosition;

    /// <summary>
    /// Taken from ParameterManager in Awake; IsFull compares against it and it scales mTopInterval.
    /// </summary>
    private int mMaxNumberOfCard;

    /// <summary>
    /// The lists are created here, so Cards, Contains and the count queries work before Awake or
    /// InitHand run.
    /// </summary>
    public Hand()
    {
        this.mCardInHand = new List<Card>();
        this.mCardBuffer = new List<Card>();
    }

    /// <summary>
    /// Returns the live list itself, so changes made by callers change the hand.
    /// </summary>
    public List<Card> Cards
    {
        get { return mCardInHand; }
    }

    /// <summary>
    /// Derives curve spacing from the hand limit. Example: m_Interval 0.1 and a limit of 10 give
    /// mTopInterval 1.0 and mMaxInterval 0.25. GetHandPositions then uses min(1.0 / n, 0.25): 3
    /// cards get 0.25 and 5 cards get 0.2, so small hands do not spread over the whole arc.
    /// </summary>
    public void Awake()
    {
        mMaxNumberOfCard = MonoSingleton<ParameterManager>.Instance.GetCardHandMaxQty();

        m_HandInfo.mTopInterval = m_HandInfo.m_Interval * mMaxNumberOfCard;
        m_HandInfo.mMaxInterval = m_HandInfo.mTopInterval / 4f;
    }

    public bool Contains(Card aCard)
    {
        return mCardInHand.Contains(aCard);
    }

    public int GetNumberCards()
    {
        return this.mCardInHand.Count;
    }

    /// <summary>
    /// Caches the hand object's world position, subscribes to game over and builds the curve;
    /// GameController.mHandObject must already be set.
    /// </summary>
    public void InitHand()
    {
        mHandPosition = GameController.mHandObject.position;
        MonoSingleton<EventManager>.Instance.AddListener<bool>(EGlobalEvent.OnGameOver, OnGameOver);
        CreateCurve();
    }

    /// <summary>
    /// The listener removes itself, so it runs once. StopAllCoroutines halts every animation and
    /// pending buffered draw of this component before the cards switch to their end-game state.
    /// </summary>
    private void OnGameOver(bool aWin)
    {
        MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnGameOver, OnGameOver);

        StopAllCoroutines();

        if (Cards != null)
        {
            for (int i = 0; i < Cards.Count; i++)
            {
                Cards[i].ActivateEndGame();
            }
        }
    }

    /// <summary>
    /// Buffered cards still waiting to be drawn count as part of the hand here.
    /// </summary>
    public bool IsEmpty()
    {
        int tSize = mCardBuffer.Count;

        return (this.mCardInHand.Count + tSize) == 0;
    }

    /// <summary>
    /// Pending buffered draws count against the limit, so the hand can report full before those
    /// cards are placed.
    /// </summary>
    public bool IsFull()
    {
        int tSize = mCardBuffer.Count;

        return this.mCardInHand.Count + tSize >= this.mMaxNumberOfCard;
    }

    public void MoveCardsToHand()
    {
        StartCoroutine(InterpolationStartingHandExit());
    }

    /// <summary>
    /// Cards already in hand go idle while the new card animates; each one returns to the hand
    /// state when its InterpolateHand finishes.
    /// </summary>
    public void MoveCardToHand(Card aCard)
    {
        EnableHand(false);
        aCard.ActivateTransit();
        aCard.transform.localPosition = m_DrawInfo.m_DrawStartingPosition;
        StartHandInterpolation(aCard);
    }

    /// <summary>
    /// If the card is absent, returns false and changes nothing. Otherwise the remaining cards are
    /// relaid along the arc over m_RemoveDuration, followed by InterpolateHand's scale phase.
    /// </summary>
    public bool RemoveCard(Card aCard)
    {
        if (mCardInHand.Contains(aCard))
        {
            mCardInHand.Remove(aCard);
            Vector3[] tNewPositions = GetHandPositions();
            Quaternion[] tNewRotations = GetHandRotations();
            for (int i = 0; i < mCardInHand.Count; i++)
            {
                mCardInHand[i].ActivateTransit();
                StartCoroutine(InterpolateHand(mCardInHand[i], tNewPositions[i], m_HandInfo.m_RemoveDuration, tNewRotations[i]));
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// The two lists are paired by index: each replacement takes the replaced card's slot in
    /// mCardInHand and its current local position as a destination. Every replaced card must be in
    /// the hand, and aReplacements must be at least as long as aReplacedCards.
    /// </summary>
    public void ReplaceCards(List<Card> aReplacedCards, List<Card> aReplacements, System.Action aReplacedCallback)
    {
        EnableMulligan(false);

        if (aReplacedCards.Count > 0)
        {
            Vector3[] tReplacementPosition = new Vector3[aReplacedCards.Count];
            for (int i = 0; i < aReplacedCards.Count; i++)
            {
                tReplacementPosition[i] = aReplacedCards[i].transform.localPosition;
                int tIndex = mCardInHand.FindIndex((Card x) => x.Equals(aReplacedCards[i]));
                mCardInHand[tIndex] = aReplacements[i];
                mCardInHand[tIndex].ActivateIdle();
            }

            StartCoroutine(InterpolationReplacement(aReplacements, tReplacementPosition, aReplacedCallback));
        }
        else
        {
            if (aReplacedCallback != null)
            {
                aReplacedCallback.Invoke();
            }
            else
            {
                MoveCardsToHand();
            }
        }
    }

    /// <summary>
    /// Cards are appended before the coroutine starts because GetMulliganPositions sizes its row
    /// from mCardInHand.Count.
    /// </summary>
    public void ShowStartingHand(Card[] aCardList)
    {
        mCardInHand.AddRange(aCardList);
        StartCoroutine(InterpolationStartingHandEnter(aCardList));
    }

    /// <summary>
    /// Every card is queued in the buffer at the draw start position; after a one-second delay
    /// WaitDrawCard places them one at a time. An empty array does nothing, and no OnCardInHand is
    /// sent.
    /// </summary>
    public void DrawTutorialHand(Card[] aCardList)
    {
        if (aCardList.Length > 0)
        {
            for (int i = 0; i < aCardList.Length; i++)
            {
                aCardList[i].ActivateTransit();
                aCardList[i].transform.localPosition = m_DrawInfo.m_DrawStartingPosition;
                this.mCardBuffer.Add(aCardList[i]);
            }
            EnableHand(false);
            StartCoroutine(WaitDrawCard(1f));
        }
    }

    /// <summary>
    /// Debug view only: the curve is sampled in steps of 0.0016 (about 626 segments), and a green
    /// line joins each card to the rotation anchor, which sits m_AngleOffset above the hand
    /// position.
    /// </summary>
    public void Update()
    {
        if (m_HandInfo.m_Debug)
        {
            float tTime = 0f;
            float tIncrement = 0.0016f;

            Vector3 tLast = mCurvePointP1;
            while (tTime <= 1f)
            {
                Vector3 tPoint3 = CalculateBezier(tTime / 1f, mCurvePointP1, mCurvePointP2, mControlPoint);
                Debug.DrawLine(tLast, tPoint3, Color.red);
                tLast = tPoint3;
                tTime += tIncrement;
            }

            Vector3 tHeroPosition = new Vector3(mHandPosition.x, mHandPosition.y + m_HandInfo.m_AngleOffset, mHandPosition.z);
            foreach (Card tCard in mCardInHand)
            {
                Debug.DrawLine(tCard.transform.position, tHeroPosition, Color.green);
            }
        }
    }

    /// <summary>
    /// Quadratic Bezier (1-t)²·P1 + 2(1-t)t·C + t²·P2. At t = 0.5 it gives 0.25·P1 + 0.5·C +
    /// 0.25·P2; with the endpoints symmetric about the hand, the arc's middle sits half of
    /// m_HandHeight above the hand position.
    /// </summary>
    private Vector3 CalculateBezier(float aTime, Vector3 aPoint01, Vector3 aPoint02, Vector3 aControlPoint)
    {
        float tTime = 1 - aTime;
        float tTimeSquare = tTime * tTime;

        Vector3 tTextPoint = tTimeSquare * aPoint01;
        tTextPoint += 2 * tTime * aTime * aControlPoint;
        tTextPoint += aTime * aTime * aPoint02;
        return tTextPoint;
    }

    /// <summary>
    /// Endpoints lie half of m_HandWidth to either side along world x, and the control point
    /// m_HandHeight above along world y. Layout methods call this each time, so the arc follows the
    /// hand object if it has moved.
    /// </summary>
    private void CreateCurve()
    {
        //A little manipulation from the hand global position
        mHandPosition = GameController.mHandObject.position;

        Vector3 tNextPoint = new Vector3(m_HandInfo.m_HandWidth * 0.5f, 0, 0);
        mCurvePointP1 = mHandPosition - tNextPoint;
        mCurvePointP2 = mHandPosition + tNextPoint;
        mControlPoint = mHandPosition + new Vector3(0, m_HandInfo.m_HandHeight, 0);
    }

    /// <summary>
    /// True puts every card in the hand state, false makes every card idle.
    /// </summary>
    private void EnableHand(bool aEnabled)
    {
        if (aEnabled)
        {
            for (int i = 0; i < mCardInHand.Count; i++)
            {
                mCardInHand[i].ActivateHand();
            }
        }
        else
        {
            for (int i = 0; i < mCardInHand.Count; i++)
            {
                mCardInHand[i].ActivateIdle();
            }
        }
    }

    /// <summary>
    /// True puts every card in the mulligan state, false makes every card idle.
    /// </summary>
    private void EnableMulligan(bool aEnabled)
    {
        if (aEnabled)
        {
            for (int i = 0; i < mCardInHand.Count; i++)
            {
                mCardInHand[i].ActivateMulligan();
            }
        }
        else
        {
            for (int i = 0; i < mCardInHand.Count; i++)
            {
                mCardInHand[i].ActivateIdle();
            }
        }
    }

    /// <summary>
    /// Centres n cards on t = 0.5, spaced tInterval apart along the curve parameter. tStart is the
    /// distance from centre to the first card: (n/2)·interval for odd n, and interval/2 + (n/2 −
    /// 1)·interval for even n. Example: n = 4 and interval 0.25 give tStart 0.375 and t values
    /// 0.125, 0.375, 0.625, 0.875; n = 3 gives 0.25, 0.5, 0.75.
    /// </summary>
    private Vector3[] GetHandPositions()
    {
        Vector3[] tPositions = new Vector3[mCardInHand.Count];

        CreateCurve();

        int tNumberCards = GetNumberCards();
        float tInterval = 0f;

        if (tNumberCards > 0)
        {
			tInterval = Mathf.Min (m_HandInfo.mTopInterval / tNumberCards, m_HandInfo.mMaxInterval);
        }

        float tStart = 0f;
        int tIndex = 0;
        if (tNumberCards % 2 == 0)
        {
            tStart = tInterval * 0.5f;
            tIndex++;
        }
        for (int tHalf = tNumberCards / 2; tIndex < tHalf; tIndex++)
        {
            tStart += tInterval;
        }


        // Curve parameter of the first (leftmost) slot.
        float tTime = 0.5f - tStart;
        for (int i = 0; i < tNumberCards; i++)
        {
            Vector3 tPoint3 = CalculateBezier(tTime, mCurvePointP1, mCurvePointP2, mControlPoint);
            // Converted into the hand object's local space because cards are placed with
            // localPosition. Z is then replaced by the index, so each later card sits one unit
            // further along z.
            tPositions[i] = GameController.mHandObject.InverseTransformPoint(tPoint3);
            tPositions[i].z = i;
            tTime += tInterval;
        }

        return tPositions;
    }

    /// <summary>
    /// Uses the same spacing as GetHandPositions, so slot i matches. The angle is measured between
    /// the hand object's up and the direction from the raised anchor to the card's curve point.
    /// Vector3.Angle is unsigned, so slots past the centre (t &gt; 0.5) are negated, making the two
    /// sides of the fan tilt opposite ways.
    /// </summary>
    private Quaternion[] GetHandRotations()
    {
        CreateCurve();
        Vector3 tHeroPosition = new Vector3(mHandPosition.x, mHandPosition.y + m_HandInfo.m_AngleOffset, mHandPosition.z);

        int tNumberCards = GetNumberCards();
        float tInterval = 0f;

        if (tNumberCards > 0)
        {
			tInterval = Mathf.Min (m_HandInfo.mTopInterval / tNumberCards, m_HandInfo.mMaxInterval);
        }

        float tStart = 0f;
        int tIndex = 0;
        if (tNumberCards % 2 == 0)
        {
            tStart = tInterval * 0.5f;
            tIndex++;
        }
        for (int tHalf = tNumberCards / 2; tIndex < tHalf; tIndex++)
        {
            tStart += tInterval;
        }

        Quaternion[] tRotations = new Quaternion[mCardInHand.Count];
        float tTime = 0.5f - tStart;
        for (int i = 0; i < tNumberCards; i++)
        {
            Vector3 tPoint3 = CalculateBezier(tTime, mCurvePointP1, mCurvePointP2, mControlPoint);
            Vector3 tDirection = Vector3.Normalize(tPoint3 - tHeroPosition);
            float tAngle = Vector3.Angle(tDirection, GameController.mHandObject.up);
            if (tTime > 0.5f)
            {
                tAngle = -tAngle;
            }
            tRotations[i] = Quaternion.Euler(0f, 0f, tAngle);
            tTime += tInterval;
        }

        return tRotations;
    }

    /// <summary>
    /// Produces a straight row centred on the local origin, spaced by m_MulliganOffset. Example: 4
    /// cards with offset 2 give a total of 8 and a start of -4 + 1 = -3, so x = -3, -1, 1, 3.
    /// Returns null for an empty hand.
    /// </summary>
    private Vector3[] GetMulliganPositions()
    {
        if (mCardInHand.Count > 0)
        {
            Vector3[] tPositions = new Vector3[mCardInHand.Count];

            Vector3 tCenter = Vector3.zero;

            float tInterval = m_HandInfo.m_MulliganOffset * GetNumberCards();
            float tStart = -(tInterval / 2) + (m_HandInfo.m_MulliganOffset / 2) + tCenter.x;

            for (int i = 0; i < mCardInHand.Count; i++)
            {
                tPositions[i] = new Vector3(tStart, tCenter.y, tCenter.z);
                tStart += m_HandInfo.m_MulliganOffset;
            }

            return tPositions;
        }

        return null;
    }

    /// <summary>
    /// Runs in two phases: move and rotate over aDuration, then snap and scale toward
    /// m_DrawEndingScale over m_DrawOutDuration. The end times use Time.time, so a pause does not
    /// extend them. Frames during a pause are skipped and Lerp jumps ahead on resume; Lerp clamps t
    /// at 1.
    /// </summary>
    private IEnumerator InterpolateHand(Card aCard, Vector3 aDestination, float aDuration, Quaternion aRotation)
    {
        mDrawTransit = true;

        aCard.ActivateTransit();

        Vector3 tStart = aCard.transform.localPosition;
        float tStartTime = Time.time;
        float tEndTime = tStartTime + aDuration;
        Vector3 tStartScale = aCard.transform.localScale;
        Quaternion tStartRotation = aCard.transform.rotation;


        // Only a card whose state reads "InTransit" after ActivateTransit is animated.
        if (aCard.CurrentState == "InTransit")
        {
            while (Time.time <= tEndTime)
            {
                if (!GameController.mGamePaused || MonoSingleton<TutorialManager>.Instance.IsInTutorial)
                {
                    float tTime = (Time.time - tStartTime) / aDuration;

                    aCard.transform.localPosition = Vector3.Lerp(tStart, aDestination, tTime);
                    aCard.transform.rotation = Quaternion.Lerp(tStartRotation, aRotation, tTime);
                }

                yield return null;
            }

            // Elevation is added only to the final snapped position, not to the path.
            if (aCard.IsElevated())
            {
                aDestination = new Vector3(aDestination.x, aDestination.y + aCard.GetGlowingCardYElevation(), aDestination.z);
            }
            aCard.transform.localPosition = aDestination;
            aCard.transform.rotation = aRotation;

            tStartTime = Time.time;
            tEndTime = tStartTime + m_DrawInfo.m_DrawOutDuration;

            while (Time.time <= tEndTime)
            {
                if (!GameController.mGamePaused || MonoSingleton<TutorialManager>.Instance.IsInTutorial)
                {
                    float tTime = (Time.time - tStartTime) / m_DrawInfo.m_DrawOutDuration;
                    aCard.transform.localScale = Vector3.Lerp(tStartScale, m_DrawInfo.m_DrawEndingScale, tTime);
                }

                yield return null;
            }

            aCard.ActivateHand();
            mDrawTransit = false;
        }
    }

    /// <summary>
    /// Every replacement starts from the starting-hand entry position, with starts staggered by
    /// m_StartingHandInterval, and flies to the slot its predecessor held. It waits for the shared
    /// Done counter, pauses m_ReplacementPause, then runs the callback or moves the hand onto the
    /// arc.
    /// </summary>
    private IEnumerator InterpolationReplacement(List<Card> aCardList, Vector3[] aDestinationList, System.Action aReplacedCallback)
    {
        float tInterval = 0f;
        // Done is shared with InterpolationStartingHandEnter, so these two coroutines must not
        // overlap; it is reset before any card is launched.
        m_StartingHandInfo.m_StartingHandEnter.Done = 0;

        //Start the interpolation for each card
        for (int i = 0; i < aCardList.Count; i++)
        {
            Card tCard = aCardList[i];
            tCard.transform.localPosition = m_StartingHandInfo.m_StartingHandEnter.m_StartingPosition;
            StartCoroutine(WaitForStartingHand(tCard, aDestinationList[i], tInterval));
            tInterval += m_StartingHandInfo.m_StartingHandInterval;
        }

        while (m_StartingHandInfo.m_StartingHandEnter.Done < aCardList.Count)
        {
            yield return null;
        }

        yield return new WaitForSeconds(m_StartingHandInfo.m_ReplacementPause);

        if (aReplacedCallback != null)
        {
            aReplacedCallback.Invoke();
        }
        else
        {
            //Move to the player's hand's position
            MoveCardsToHand();
        }
    }

    /// <summary>
    /// After every staggered entry has finished, enables the mulligan state and asks the
    /// starting-hand popup, if that screen exists, to show its confirm button.
    /// </summary>
    private IEnumerator InterpolationStartingHandEnter(Card[] aCardList)
    {
        //Get the final destination's position
        Vector3[] tDestinations = GetMulliganPositions();

        float tInterval = 0f;
        m_StartingHandInfo.m_StartingHandEnter.Done = 0;

        //Start the interpolation for each card
        for (int i = 0; i < aCardList.Length; i++)
        {
            Card tCard = aCardList[i];
            tCard.transform.localPosition = m_StartingHandInfo.m_StartingHandEnter.m_StartingPosition;
            StartCoroutine(WaitForStartingHand(tCard, tDestinations[i], tInterval));
            tInterval += m_StartingHandInfo.m_StartingHandInterval;
        }

        while (m_StartingHandInfo.m_StartingHandEnter.Done < aCardList.Length)
        {
            yield return null;
        }

        EnableMulligan(true);
        RData tRData = ScreenMap.GetValue(EScreen.POPUP_StartingHand).m_Screen;
        UIScreen tStartingScreen = ScreenManager.Instance.GetScreen(tRData);
        if (tStartingScreen != null)
        {
            PopupStartingHand tScreen = tStartingScreen.GetComponent<PopupStartingHand>();
            tScreen.ShowConfirmButton();
        }
    }

    /// <summary>
    /// Moves each card from the mulligan row to its arc slot, then waits on m_StartingHandExitDone
    /// before raising the completion signals.
    /// </summary>
    private IEnumerator InterpolationStartingHandExit()
    {
        //Get the final destination's position
        Vector3[] tDestinations = GetHandPositions();
        Quaternion[] tRotations = GetHandRotations();


        m_StartingHandExitDone = 0;
        
        //Start the interpolation for each card
        for (int i = 0; i < mCardInHand.Count; i++)
        {
            Card tCard = mCardInHand[i];
            // Earlier slots get higher draw orders: with 5 cards the orders are 50, 40, 30, 20,
            // 10.
            tCard.DrawOrder = (mCardInHand.Count - i) * 10;
            tCard.ActivateTransit();
            StartCoroutine(WaitForFirstHand(tCard, tDestinations[i], tRotations[i]));
        }

        while (m_StartingHandExitDone < mCardInHand.Count)
        {
            yield return null;
        }

        if (OnStartingHandDone != null)
        {
            OnStartingHandDone();
        }

        MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCardInHand);
    }

    /// <summary>
    /// The new card takes slot 0, at the smallest curve parameter. Every card, not only the new
    /// one, is re-animated to its recomputed slot with m_DrawInDuration, while the new card is
    /// reset to the draw start position and scale.
    /// </summary>
    private void StartHandInterpolation(Card aCard)
    {
        //Insert the card into the list
        mCardInHand.Insert(0, aCard);

        //Get the final destination's position
        Vector3[] tDestinations = GetHandPositions();
        Quaternion[] tRotations = GetHandRotations();

        for (int i = 0; i < mCardInHand.Count; i++)
        {
            aCard.transform.localPosition = m_DrawInfo.m_DrawStartingPosition;
            aCard.transform.localScale = m_DrawInfo.m_DrawStartingScale;
            StartCoroutine(InterpolateHand(mCardInHand[i], tDestinations[i], m_DrawInfo.m_DrawInDuration, tRotations[i]));
        }

        StartCoroutine(WaitDrawCard(0f));
    }

    /// <summary>
    /// StartCoroutine runs InterpolateHand up to its first yield, so mDrawTransit is already true
    /// when this is started with no delay. Once it clears, the next buffered card is drawn; if the
    /// buffer is empty, OnCardInHand is dispatched.
    /// </summary>
    private IEnumerator WaitDrawCard(float aDelay = 0f )
    {
        if (aDelay > 0f)
        {
            yield return new WaitForSeconds(aDelay);
        }

        while (mDrawTransit)
            yield return null;

        if (mCardBuffer.Count > 0)
        {
            Card tCard = mCardBuffer[0];
            mCardBuffer.RemoveAt(0);
            StartHandInterpolation(tCard);
        }
        else
        {
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCardInHand);
        }
    }

    /// <summary>
    /// Eases from the card's current position, in the hand object's local space, to aEnd with a
    /// tween per axis taking (elapsed, start, change, duration); z stays at aEnd.z. tTime advances
    /// only when not paused, while the rotation follows wall-clock time. It ends by snapping,
    /// switching the card to the hand state and counting itself done.
    /// </summary>
    private IEnumerator WaitForFirstHand(Card aCard, Vector3 aEnd, Quaternion aRotation)
    {
        Vector3 tTemp = new Vector3();
        Vector3 tStart = GameController.mHandObject.InverseTransformPoint(aCard.transform.position);
        Vector3 tChange = aEnd - tStart;

        float startTime = Time.time;
        aCard.GotoHand();

        float tTime = 0f;
        InterpolationInfo.InterpolationDelegate tXEasing = InterpolationInfo.SelectTween(m_StartingHandInfo.m_FirstHandXEasing);
        InterpolationInfo.InterpolationDelegate tYEasing = InterpolationInfo.SelectTween(m_StartingHandInfo.m_FirstHandYEasing);

        aCard.transform.localScale = m_StartingHandInfo.m_StartingScale;
        while (tTime < m_StartingHandInfo.m_ExitDuration)
        {
            if (!GameController.mGamePaused || MonoSingleton<TutorialManager>.Instance.IsInTutorial)
            {
                tTemp.x = tXEasing(tTime, tStart.x, tChange.x, m_StartingHandInfo.m_ExitDuration);
                tTemp.y = tYEasing(tTime, tStart.y, tChange.y, m_StartingHandInfo.m_ExitDuration);
                tTemp.z = aEnd.z;

                aCard.transform.localPosition = tTemp;
                aCard.transform.localScale = Vector3.Lerp(m_StartingHandInfo.m_StartingScale, m_StartingHandInfo.m_EndingScale, tTime);

                float t = (Time.time - startTime) / m_StartingHandInfo.m_ExitDuration;
                aCard.transform.rotation = Quaternion.Lerp(Quaternion.identity, aRotation, t);

                tTime += Time.deltaTime;
            }

            yield return null;
        }
        aCard.transform.localPosition = aEnd;
        aCard.transform.rotation = aRotation;
        aCard.transform.localScale = m_StartingHandInfo.m_EndingScale;

        aCard.ActivateHand();

        m_StartingHandExitDone++;
    }

    /// <summary>
    /// Waits for its stagger delay, plays the draw sound, eases from the entry start position to
    /// aEnd, snaps, then increments the shared Done counter.
    /// </summary>
    private IEnumerator WaitForStartingHand(Card aCard, Vector3 aEnd, float aInterval)
    {
        yield return new WaitForSeconds(aInterval);

        Vector3 tTemp = new Vector3();
        Vector3 tChange = aEnd - m_StartingHandInfo.m_StartingHandEnter.m_StartingPosition;

        float tTime = 0f;
        InterpolationInfo.InterpolationDelegate tXEasing = InterpolationInfo.SelectTween(m_StartingHandInfo.m_StartingHandEnter.m_XEasing);
        InterpolationInfo.InterpolationDelegate tYEasing = InterpolationInfo.SelectTween(m_StartingHandInfo.m_StartingHandEnter.m_YEasing);

        aCard.transform.localScale = m_StartingHandInfo.m_StartingHandEnter.m_StartingScale;

		MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_DrawSound.ToString(), 1.0f);

        while (tTime < m_StartingHandInfo.m_StartingHandEnter.m_Duration)
        {
            if (!GameController.mGamePaused || MonoSingleton<TutorialManager>.Instance.IsInTutorial)
            {
                tTemp.x = tXEasing(tTime, m_StartingHandInfo.m_StartingHandEnter.m_StartingPosition.x, tChange.x, m_StartingHandInfo.m_StartingHandEnter.m_Duration);
                tTemp.y = tYEasing(tTime, m_StartingHandInfo.m_StartingHandEnter.m_StartingPosition.y, tChange.y, m_StartingHandInfo.m_StartingHandEnter.m_Duration);
                tTemp.z = aEnd.z;

                aCard.transform.localPosition = tTemp;
                aCard.transform.localScale = Vector3.Lerp(m_StartingHandInfo.m_StartingHandEnter.m_StartingScale, m_StartingHandInfo.m_StartingHandEnter.m_EndingScale, tTime);

                tTime += Time.deltaTime;
            }

            yield return null;
        }

        aCard.transform.localPosition = aEnd;
        aCard.transform.localScale = m_StartingHandInfo.m_StartingHandEnter.m_EndingScale;

        m_StartingHandInfo.m_StartingHandEnter.Done += 1;
    }

    /// <summary>
    /// Settings for single draws: where and at what scale a drawn card starts, the move duration
    /// (In), the scale duration (Out) and the final scale.
    /// </summary>
    [System.Serializable]
    public struct DrawInfo

    {
        public Vector3 m_DrawEndingScale;

        public float m_DrawInDuration;

        public float m_DrawOutDuration;

        public Vector3 m_DrawStartingPosition;

        public Vector3 m_DrawStartingScale;
    }

    /// <summary>
    /// Settings for the arc layout, the mulligan row and card removal.
    /// </summary>
    [System.Serializable]
    public struct HandInfo
    {
        [UnityEngine.Header("Card angle's anchor point")]
        public float m_AngleOffset;

        [UnityEngine.Header("Enable the debug drawing")]
        public bool m_Debug;

        [UnityEngine.Header("Duration to replace the hand")]
        [Range(0f, 10f)]
        public float m_HandDuration;

        [UnityEngine.Header("Position to create the curve's control point")]
        public float m_HandHeight;

        [UnityEngine.Header("Hand's width to create the curve")]
        public float m_HandWidth;

        [UnityEngine.Header("Placement interval on the curve when hand is full")]
        [Range(0f, 1f)]
        public float m_Interval;

        [UnityEngine.Header("Starting hand spacing")]
        [Range(0f, 100f)]
        public float m_MulliganOffset;

        [UnityEngine.Header("Duration to remove a card from hand")]
        [Range(0f, 10f)]
        public float m_RemoveDuration;

        /// <summary>
        /// Overwritten in Awake from m_Interval and the hand limit, so values set in the inspector
        /// are replaced.
        /// </summary>
        public float mTopInterval;
        public float mMaxInterval;
    }

    /// <summary>
    /// Settings for the starting hand's entry, the replacement pause and the move onto the arc.
    /// </summary>
    [System.Serializable]
    public struct StartingHandInfo
    {
        public Vector3 m_EndingScale;

        [UnityEngine.Header("Interpolation from Starting hand to player's hand")]
        [Range(0f, 10f)]
        public float m_ExitDuration;

        public EInterpolation m_FirstHandXEasing;

        public EInterpolation m_FirstHandYEasing;

        [UnityEngine.Header("Pause time before we move the cards to the player's hand")]
        [Range(0f, 10f)]
        public float m_ReplacementPause;

        /// <summary>
        /// Also carries the Done counter that entry and replacement coroutines use to detect
        /// completion.
        /// </summary>
        [UnityEngine.Header("Interpolation when the starting hand enters")]
        public InterpolationInfo m_StartingHandEnter;

        [UnityEngine.Header("Interval between the card entrance")]
        [Range(0f, 10f)]
        public float m_StartingHandInterval;

        public Vector3 m_StartingScale;
    }
}

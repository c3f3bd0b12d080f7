/*
 * Turns touch input into taps, timed holds, swipes and a swipe direction, and lets any number of
 * callers block gameplay input. The lock list, the swipe state and the swipe start position are
 * shared by every query, so results depend on call order within a frame. IsSwipeFinishedThisFrame
 * only sees a swipe while the state is still IS_SWIPING, so it must run before GetSwipeDirection
 * ends that swipe in the same frame. IsTapped also reads the state GetSwipeDirection leaves
 * behind. GetSwipeDirection picks a direction by comparing the swipe with the screen projection of
 * NavigationCube face directions.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MonoSingleton Managing gameplay input, input lock, and touch input computation
/// </summary>
public class InputManager : MonoSingleton<InputManager>
{
    private SwipeState            m_SwipeState;                                 // Current swipe state
    /// <summary>
    /// A non-empty list means gameplay input is disabled, and each caller appears at most once.
    /// </summary>
    private List<object>          m_GampeplayInputLockers = new List<object>(); // Entities that have locked gameplay input
    private Vector3               m_SwipeStartPosition    = Vector3.zero;       // Swipe start position

    /// <summary>
    /// Used as the z of every stored screen point, so z cancels when two points are subtracted and
    /// offsets are purely on-screen; also the depth at which the screen centre is unprojected.
    /// </summary>
    private const float DISTANCE_TO_CAMERA_FOR_SWIPE_COMPUTATION  = 100.0f; // Distance to camera to compute swipe depth
    /// <summary>
    /// Compared against touch positions, which are in pixels. For example, a start at (100,200) and
    /// an end at (110,205) are about 11.2 apart, so the gesture counts as a tap, not a swipe.
    /// </summary>
    private const float SWIPE_OFFSET_MAG_THRESHOLD                = 20.0f;  // Minimum offset mag to consider a swipe

    private float m_InputDownDuration              = 0.0f;  // Accumulated down duration
    private bool  m_IsWaitingForDownMinimumDuration = false; // Waiting for down minimum duration

    /// <summary>
    /// Swipes states
    /// </summary>
    private enum SwipeState
    {
        /// <summary>
        /// SWIPE_FINISHED only exists inside one GetSwipeDirection call, which always turns it back
        /// into NOT_SWIPING before returning.
        /// </summary>
        NOT_SWIPING    = 0,
        IS_SWIPING     = 1,
        SWIPE_FINISHED = 2,
    }

    /// <summary>
    /// Query if gameplay input is enabled
    /// </summary>
    public bool IsGameplayInputEnabled { get { return m_GampeplayInputLockers.Count == 0; } }

    /// <summary>
    /// Is gameplay input locked by a given caller
    /// </summary>
    public bool IsGameplayInputLockByCaller(object caller)
    {
        return m_GampeplayInputLockers.Contains(caller);
    }

    /// <summary>
    /// Set the lock status of gameplay input by a given caller
    /// </summary>
    public void SetGameplayInputLockByCaller(object caller, bool isInputLockedAsDisabled)
    {
        // The Contains checks make repeated lock or unlock calls from the same caller no-ops.
        if (isInputLockedAsDisabled && !m_GampeplayInputLockers.Contains(caller))
        {
            m_GampeplayInputLockers.Add(caller);

            // Locking drops any swipe in progress, so a touch begun before the lock cannot finish
            // as a swipe after unlock; unlocking resets nothing.
            m_SwipeStartPosition = Vector3.zero;
            m_SwipeState         = SwipeState.NOT_SWIPING;
        }
        else if (!isInputLockedAsDisabled && m_GampeplayInputLockers.Contains(caller))
        {
            m_GampeplayInputLockers.Remove(caller);
        }
    }

    /// <summary>
    /// Swipe start position getter
    /// </summary>
    public Vector3 SwipeStartPosition { get { return m_SwipeStartPosition; } }

    /// <summary>
    /// Reinit manager states
    /// </summary>
    public void Reinit()
    {
        // Clears every lock at once, whoever set it.
        m_GampeplayInputLockers.Clear();
        m_SwipeStartPosition                   = Vector3.zero;
        m_SwipeState                           = SwipeState.NOT_SWIPING;
        m_InputDownDuration                    = 0.0f;
        m_IsWaitingForDownMinimumDuration      = false;
    }

    /// <summary>
    /// Is swipe finished this frame
    /// </summary>
    public bool IsSwipeFinishedThisFrame(bool isGameplayTap = true)
    {
        // Swipe ends this frame ?
        if (isGameplayTap && !IsGameplayInputEnabled)
        {
            return false;
        }

        if (Input.touches.Length > 0)
        {
            // Needs IS_SWIPING, which GetSwipeDirection sets on the Began phase, so a touch that
            // began while GetSwipeDirection was not being called is never reported.
            if (Input.GetTouch(0).phase == TouchPhase.Ended && m_SwipeState == SwipeState.IS_SWIPING)
            {
                // The z of 100 matches the stored start position, so the magnitude is the pixel
                // distance.
                Vector3 swipeEndPosition = GetTapPosition(0, DISTANCE_TO_CAMERA_FOR_SWIPE_COMPUTATION);
                return (m_SwipeStartPosition - swipeEndPosition).magnitude > SWIPE_OFFSET_MAG_THRESHOLD;
            }
        }

        return false;
    }

    /// <summary>
    /// Get swipe direction
    /// </summary>
    public bool GetSwipeDirection(out Vector3 swipeStartPosition, out NavigationCube.Direction horizontalSwipeDirection, out NavigationCube.Direction allSwipeDirection, bool checkUpDirection, bool checkDownDirection, bool isGameplayTap = true)
    {
        // If gameplay input is disable return false
        if (isGameplayTap && !IsGameplayInputEnabled)
        {
            // Resets the state so a swipe interrupted by the lock is not finished later.
            m_SwipeState        = SwipeState.NOT_SWIPING;
            swipeStartPosition  = Vector3.zero;
            horizontalSwipeDirection = NavigationCube.Direction.NONE;
            allSwipeDirection        = NavigationCube.Direction.NONE;
            return false;
        }

        // Check swipe end gesture
        Vector3 tapEndPosition = Vector3.zero;
        if (Input.touches.Length > 0)
        {
            Touch touch = Input.GetTouch(0);

            // Swipe start
            if (touch.phase == TouchPhase.Began)
            {
                // The start is recorded even if the touch later turns out to be a tap; the
                // too-small check below decides.
                m_SwipeStartPosition = new Vector3(touch.position.x, touch.position.y, DISTANCE_TO_CAMERA_FOR_SWIPE_COMPUTATION);
                m_SwipeState         = SwipeState.IS_SWIPING;
            }

            // Swipe end
            else if (touch.phase == TouchPhase.Ended && m_SwipeState == SwipeState.IS_SWIPING)
            {
                tapEndPosition = new Vector3(touch.position.x, touch.position.y, DISTANCE_TO_CAMERA_FOR_SWIPE_COMPUTATION);
                m_SwipeState   = SwipeState.SWIPE_FINISHED;
            }
        }

        // Reset tap start position if swipe magnitude is too small
        if (m_SwipeState == SwipeState.SWIPE_FINISHED)
        {
            // tapEndPosition is valid here because SWIPE_FINISHED is only set on the frame the
            // touch ended.
            Vector3 swipeOffset = (m_SwipeStartPosition - tapEndPosition);
            if (swipeOffset.magnitude < SWIPE_OFFSET_MAG_THRESHOLD)
            {
                m_SwipeState         = SwipeState.NOT_SWIPING;
                // A rejected swipe moves the start to the end point, and the method returns false
                // below.
                m_SwipeStartPosition = tapEndPosition;
            }
        }

        // Swipe end : detect swipe direction    
        if (m_SwipeState == SwipeState.SWIPE_FINISHED)
        {
            m_SwipeState = SwipeState.NOT_SWIPING;

            Vector3 swipeVector = tapEndPosition - m_SwipeStartPosition;
            // Always computed without UP and DOWN, so it holds one of the four face directions.
            horizontalSwipeDirection = GetDirectionFromSwipeVector(swipeVector, false, false);

            if (checkUpDirection || checkDownDirection)
            {
                allSwipeDirection = GetDirectionFromSwipeVector(swipeVector, checkUpDirection, checkDownDirection);
            }
            else
            {
                allSwipeDirection = horizontalSwipeDirection;
            }

            swipeStartPosition   = m_SwipeStartPosition;
            // Moving the start to the end point means a later IsTapped call this frame measures
            // zero offset.
            m_SwipeStartPosition = tapEndPosition;
          
            return true;
        }

        swipeStartPosition   = Vector3.zero;
        horizontalSwipeDirection  = NavigationCube.Direction.NONE;
        allSwipeDirection         = NavigationCube.Direction.NONE;
        return false;
    }

    /// <summary>
    /// Return the direction from a given screen swipe vector.
    /// The computation is based on the NavigationCube representation for the current camera.
    /// </summary>
    public NavigationCube.Direction GetDirectionFromSwipeVector(Vector3 swipeVector, bool includeUpDirection, bool includeDownDirection)
    {
        // Without a main camera no projection is possible, so any swipe yields NONE.
        Camera gameCam = Camera.main;
        if (gameCam == null)
        {
            return NavigationCube.Direction.NONE;
        }

        // Normalizing keeps every dot product in the range -1 to 1, so the choice depends only on
        // angle, not on swipe length.
        swipeVector.Normalize();

        // The screen centre at depth 100 is unprojected; each face direction is added to that
        // world point and projected back, giving the on-screen direction that face takes for the
        // current camera.
        Vector3 screenCenter        = new Vector3(gameCam.pixelWidth / 2.0f, gameCam.pixelHeight / 2.0f, DISTANCE_TO_CAMERA_FOR_SWIPE_COMPUTATION);
        Vector3 worldScreenCenter   = gameCam.ScreenToWorldPoint(screenCenter);
        Vector3 horizontalDirection = gameCam.WorldToScreenPoint(NavigationCube.FACE_DIRECTIONS[NavigationCube.Direction.WEST]  + worldScreenCenter) - screenCenter;
        Vector3 verticalDirection   = gameCam.WorldToScreenPoint(NavigationCube.FACE_DIRECTIONS[NavigationCube.Direction.EAST]  + worldScreenCenter) - screenCenter;
        Vector3 diagHorizontalDown  = gameCam.WorldToScreenPoint(NavigationCube.FACE_DIRECTIONS[NavigationCube.Direction.SOUTH] + worldScreenCenter) - screenCenter;
        Vector3 diagHorizontalUp    = gameCam.WorldToScreenPoint(NavigationCube.FACE_DIRECTIONS[NavigationCube.Direction.NORTH] + worldScreenCenter) - screenCenter;
        // Dropping z and normalizing leaves a unit 2D screen direction comparable with the swipe.
        horizontalDirection.z = 0.0f;
        verticalDirection.z   = 0.0f;
        diagHorizontalDown.z  = 0.0f;
        diagHorizontalUp.z    = 0.0f;
        horizontalDirection.Normalize();
        verticalDirection.Normalize();
        diagHorizontalDown.Normalize();
        diagHorizontalUp.Normalize();

        // UP and DOWN are compared against fixed screen up and down, not projected directions.
        float upDot              = Vector3.Dot(Vector3.up, swipeVector);
        float downDot            = Vector3.Dot(Vector3.down, swipeVector);
        float leftDot            = Vector3.Dot(horizontalDirection, swipeVector);
        float rightDot           = Vector3.Dot(verticalDirection, swipeVector);
        float diagHorizontalDown_dot = Vector3.Dot(diagHorizontalDown, swipeVector);
        float diagHorizontalUp_dot   = Vector3.Dot(diagHorizontalUp, swipeVector);

        Dictionary<NavigationCube.Direction, float> swipeDotValues = new Dictionary<NavigationCube.Direction, float>();

        if (includeUpDirection)
        {
            swipeDotValues.Add(NavigationCube.Direction.UP, upDot);
        }

        if (includeDownDirection)
        {
            swipeDotValues.Add(NavigationCube.Direction.DOWN, downDot);
        }

        swipeDotValues.Add(NavigationCube.Direction.WEST,               leftDot);
        swipeDotValues.Add(NavigationCube.Direction.EAST,               rightDot);
        swipeDotValues.Add(NavigationCube.Direction.SOUTH, diagHorizontalDown_dot);
        swipeDotValues.Add(NavigationCube.Direction.NORTH, diagHorizontalUp_dot);

        // Kept only if no entry exceeds float.MinValue.
        NavigationCube.Direction swipeDirection = NavigationCube.Direction.DOWN;
        float                   maxDirValue     = float.MinValue;
        foreach (KeyValuePair<NavigationCube.Direction, float> pair in swipeDotValues)
        {
            // The strict comparison keeps the entry enumerated first when two values tie. For
            // example, a straight upward swipe gives upDot of 1, which wins when UP is included
            // unless a projected face direction points exactly up.
            if (pair.Value > maxDirValue)
            {
                maxDirValue  = pair.Value;
                swipeDirection = pair.Key;
            }
        }

        return swipeDirection;
    }

    public bool IsTapped(int fingerIndex = 0, bool isGameplayTap = true)
    {
        // If gameplay input is disable return false
        if (isGameplayTap && !IsGameplayInputEnabled)
        {
            return false;
        }

        // Check if should mark down timing
        Vector3 tapEndPosition = Vector3.zero;
        bool    inputEnded     = false;
        // With fewer touches than fingerIndex + 1, inputEnded stays false and no tap is reported.
        if (Input.touchCount > fingerIndex)
        {
            Touch touch = Input.GetTouch(fingerIndex);
            tapEndPosition = new Vector3(touch.position.x, touch.position.y, DISTANCE_TO_CAMERA_FOR_SWIPE_COMPUTATION);
            inputEnded     = touch.phase == TouchPhase.Ended;
        }

        if (inputEnded)
        {
            float offsetMagnitude = (m_SwipeStartPosition - tapEndPosition).magnitude;
            // A tap is a touch that ends with no swipe in progress or with a movement under the
            // threshold. If GetSwipeDirection already ran this frame, the state is NOT_SWIPING, so
            // a completed swipe also counts as a tap here.
            if (m_SwipeState == SwipeState.NOT_SWIPING || offsetMagnitude < SWIPE_OFFSET_MAG_THRESHOLD)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true on a single frame per press, the first frame the held time exceeds
    /// minimumDownDuration.
    /// </summary>
    public bool IsDown(float minimumDownDuration, int fingerIndex = 0, bool isGameplayTap = true)
    {
        // If gameplay input is disable return false
        if (isGameplayTap && !IsGameplayInputEnabled)
        {
            return false;
        }

        // Check if should mark down timing
        bool inputStarted = false;
        bool inputIsHeld  = false;
        if (Input.touchCount > fingerIndex)
        {
            TouchPhase phase = Input.GetTouch(fingerIndex).phase;
            inputStarted = phase == TouchPhase.Began;
            inputIsHeld  = phase == TouchPhase.Began || phase == TouchPhase.Stationary || phase == TouchPhase.Moved;
        }

        bool isDown = false;
        if (inputIsHeld)
        {
            if (inputStarted)
            {
                // A new press restarts the timer and re-arms the one-shot result.
                m_InputDownDuration = 0.0f;
                m_IsWaitingForDownMinimumDuration = true;
            }

            // The Began frame also adds its deltaTime. With a minimum of 0.5 and 0.2 per frame,
            // the totals are 0.2, 0.4 and 0.6, so true is returned on the third frame and false
            // afterwards.
            m_InputDownDuration += Time.deltaTime;
            if (m_InputDownDuration > minimumDownDuration)
            {
                isDown = m_IsWaitingForDownMinimumDuration;
                // Clearing the flag keeps later held frames from reporting true again until a new
                // Began.
                m_IsWaitingForDownMinimumDuration = false;
            }
        }

        return isDown;
    }

    /// <summary>
    /// True while the first finger is held on gameplay input; gives the swipe start and the finger's
    /// current screen position.
    /// </summary>
    public bool IsSwiping(out Vector2 swipeStartPosition, out Vector2 swipeCurrentPosition)
    {
        // Set before the checks, so it holds the stored start even when false is returned; the
        // conversion to Vector2 drops the z of 100.
        swipeStartPosition   = m_SwipeStartPosition;
        swipeCurrentPosition = Vector2.zero;
        // Unlike the other queries, the lock always applies here, with no isGameplayTap flag.
        if (!IsGameplayInputEnabled || Input.touchCount == 0)
        {
            return false;
        }
        Touch touch = Input.GetTouch(0);
        swipeCurrentPosition = touch.position;
        return touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved;
    }

    /// <summary>
    /// Returns Vector3.zero when that finger is not touching, which cannot be told apart from a
    /// real touch at the screen origin with zCoord 0.
    /// </summary>
    public Vector3 GetTapPosition(int fingerIndex = 0, float zCoord = 0.0f)
    {
        if (Input.touchCount > fingerIndex)
        {
            Touch touch = Input.GetTouch(fingerIndex);
            return new Vector3(touch.position.x, touch.position.y, zCoord);
        }
        return Vector3.zero;
    }
   
}

/*
 * Runs one level of a queue game in which the player clicks an enemy in line, both walk to an
 * action spot, the player picks a burp, fart, bore or rage action, and the pair walks back. Awake
 * loads saved totals, and Start uses them to set the level, difficulty and enemy stats. Each
 * frame, Update sends a click to mainLoop, which sets the movement flags or starts the
 * doMenuAction coroutine. prepareActionScene and restoreLine then step the walks with SmoothDamp,
 * and checkDeath and checkEnd handle a defeated enemy and the end of the level. The bool flags,
 * the shared velocity fields and the static isDead, stillDying and playerOriginalPos carry state
 * between these steps.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Boo.Lang.Runtime;

/// <summary>
/// All level state lives in fields. mainLoop sets the flags on a click, prepareActionScene and
/// restoreLine consume them frame by frame, and doMenuAction links the two phases by setting
/// backInLine.
/// </summary>
[Serializable]
public class selectEnemy : MonoBehaviour
{
    public GameObject player;
    public GameObject sceneExit;
    private Animation rageBarAnim;
    public GameObject[] enemyElements;
    public GameObject[] actionButtons;
    public GameObject[] actionEffects;
    /// <summary>
    /// Level-wide stubbornness in 0..100, built by setCurrentDifficulty. It fills stubbornBar,
    /// scales the failure chance in getActionResult and scales rage gain in updateRageEnergy.
    /// </summary>
    public float currentDifficulty;
    public GameObject actionPosition;
    public Transform fartSmoke;
    public Transform fartPosition;
    public Transform burpBubbles;
    public Transform burpPosition;
    public Transform waterFountain;
    public Transform waterPosition;
    public GameObject levelStartBanner;
    public GameObject levelStartInfo;
    public GameObject endMenu;
    public GameObject totalScoreTime;
    public GameObject totalScoreActions;
    public GameObject totalScoreToilets;
    public GameObject currentScoreTime;
    public GameObject currentScoreActions;
    public GameObject currentScoreToilets;
    public GameObject stubbornBar;
    /// <summary>
    /// Used as the SmoothDamp smooth time, so a larger value gives a slower walk rather than a
    /// faster one.
    /// </summary>
    public float moveSpeed;
    public float exitSpeed;
    public bool rageActive;
    [NonSerialized]
    public static int howManyEnemies;
    public int currentEnemies;
    [NonSerialized]
    public static float godModeOffset;
    public float fullRage;
    public float currentRage;
    [NonSerialized]
    public static bool stillDying;
    /// <summary>
    /// Equals the saved toilet count, so each finished level raises it by one on the next load.
    /// </summary>
    private int curLevel;
    public float score_totalTime;
    public int score_totalActions;
    public int score_totalToilets;
    /// <summary>
    /// mainLoop sets all four move flags on an enemy click. prepareActionScene clears the forward
    /// pair on arrival, and restoreLine clears the back pair.
    /// </summary>
    public bool canMovePlayer;
    public bool canMovePlayerBack;
    public bool canMoveEnemy;
    public bool canMoveEnemyBack;
    public bool canRotateEnemy;
    public bool canRotatePlayer;
    /// <summary>
    /// Blocks selecting another enemy until restoreLine completes and clears it.
    /// </summary>
    public bool enemyWasHit;
    public bool readyForAction;
    /// <summary>
    /// Set when doMenuAction ends; while it is true, Update calls restoreLine every frame.
    /// </summary>
    public bool backInLine;
    public bool levelStarted;
    private bool gameOver;
    /// <summary>
    /// Indices into actionButtons and actionEffects. The action number passed to doMenuAction is
    /// one higher (1 = burp), which is why energySystemUpdate subtracts 1.
    /// </summary>
    private int burpAction = 0;
    private int fartAction = 1;
    private int boreAction = 2;
    private int rageAction = 3;
    private int failAction = 4;
    private Transform elementSelected;
    protected Animator animator;
    private float lineYPos;
    /// <summary>
    /// Computed in Start as 1.5 units left (enemy) and right (player) of actionPosition.
    /// </summary>
    private Vector2 enemyActionPosition;
    private Vector2 playerActionPosition;
    [NonSerialized]
    public static Vector2 playerOriginalPos;
    private Vector2 enemyOriginalPos;
    private GameObject enemySelectedGameObject;
    private bool rageActiveDelayed;
    private GameObject ActionsTaken;
    private GameObject GameTime;
    private GameObject CurrentLevel;
    /// <summary>
    /// Seconds elapsed in this level, advanced in updateGameInfo and added to the saved total by
    /// saveScoreInfo.
    /// </summary>
    private float countTime;
    /// <summary>
    /// Actions performed this level; a rage click while rage is inactive does not count.
    /// </summary>
    private int actionPoints;
    /// <summary>
    /// Passed by ref to SmoothDamp. The forward, back and exit walks share these, so a walk starts
    /// with whatever velocity the previous one left.
    /// </summary>
    private Vector2 velocityPlayer;
    private Vector2 velocityEnemy;
    /// <summary>
    /// Set by energySystemUpdate when the selected enemy's energy reaches 0, and cleared here only
    /// by Start.
    /// </summary>
    [NonSerialized]
    public static bool isDead;
    public bool doneRotating;

    /// <summary>
    /// Runs before Start, so the GameManager values it copies from the save file are the ones Start
    /// reads. With no save, the GameManager values stay as they are.
    /// </summary>
    public virtual void Awake()
    {
        this.levelStarted = false;
        SaveGameInfo saveInfo = (SaveGameInfo) SaveManager.LoadGame("linerage.dat");
        if (RuntimeServices.EqualityOperator(saveInfo, null))
        {
            return;
        }
        GameManager.GM.savedTime = saveInfo.savedTime;
        GameManager.GM.savedActions = saveInfo.savedActions;
        GameManager.GM.savedToilets = saveInfo.savedToilets;
        Debug.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Loaded Saved Game Info - SUCCESS! Time: ", GameManager.GM.savedTime), " Actions: "), GameManager.GM.savedActions));
        return;
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine. State is reset first, then the banner shows
    /// for 3 seconds before levelStarted lets the level timer run.
    /// </summary>
    public IEnumerator Start()
    {
        score_totalTime = GameManager.GM.savedTime;
        score_totalActions = GameManager.GM.savedActions;
        score_totalToilets = GameManager.GM.savedToilets;
        // The level equals the number of toilets reached so far, for example 5 saved toilets gives
        // level 5.
        curLevel = score_totalToilets;
        actionPoints = 0;
        gameOver = false;
        rageActive = false;
        rageActiveDelayed = false;
        // Rage values are copied from rageSystem here and written back by updateRageEnergy after
        // each action.
        fullRage = ((rageSystem) player.GetComponent(typeof(rageSystem))).fullPlayerRage;
        currentRage = ((rageSystem) player.GetComponent(typeof(rageSystem))).currentPlayerRage;
        stillDying = false;
        doneRotating = false;
        isDead = false;
        enemyWasHit = false;
        backInLine = false;
        readyForAction = false;
        canMovePlayer = false;
        canMoveEnemy = false;
        canMovePlayerBack = false;
        canMoveEnemyBack = false;
        canRotateEnemy = false;
        canRotatePlayer = false;
        velocityPlayer = Vector2.zero;
        velocityEnemy = Vector2.zero;
        // For example, an actionPosition at (0, -1) puts the enemy spot at (-1.5, -1) and the
        // player spot at (1.5, -1).
        enemyActionPosition = (Vector2) (actionPosition.transform.position + (Vector3) new Vector2(-1.5f, 0f));
        playerActionPosition = (Vector2) (actionPosition.transform.position + (Vector3) new Vector2(1.5f, 0f));
        // Burp and fart effects stay enabled because doMenuAction only plays their audio and shows
        // their visuals through spawned clones.
        actionEffects[boreAction].renderer.enabled = false;
        actionEffects[rageAction].renderer.enabled = false;
        actionEffects[failAction].renderer.enabled = false;
        GameTime = GameObject.Find("Game Time");
        ActionsTaken = GameObject.Find("Actions Taken");
        CurrentLevel = GameObject.Find("Current Level");
        animator = (Animator) player.GetComponent(typeof(Animator));
        int enemyCount = 0;
        int index = 0;
        // The loop header calls setupEnemyStats after each body, so every slot gets stats and
        // enemyCount ends equal to the array length.
        for (int count = enemyElements.Length; index < count; setupEnemyStats(enemyElements[index]), index++)
        {
            enemyCount++;
        }
        selectEnemy.howManyEnemies = enemyCount;
        // A smooth time seven times longer makes a defeated enemy glide off slowly, for example
        // 0.3 becomes 2.1 seconds.
        exitSpeed = moveSpeed * 7;
        ((Image) player.GetComponentInChildren(typeof(Image))).fillAmount = 0;
        int i = 0;
        Component[] renderers = player.GetComponentsInChildren(typeof(SpriteRenderer));
        for (int count = renderers.Length; i < count; i++)
        {
            SpriteRenderer renderer = (SpriteRenderer) renderers[i];
            renderer.sortingLayerName = "Player Layer";
        }
        setCurrentDifficulty();
        levelStartBanner.SetActive(true);
        yield return new WaitForSeconds(3f);
        levelStartBanner.SetActive(false);
        levelStarted = true;
    }

    /// <summary>
    /// Rage is available once currentRage plus godModeOffset reaches fullRage. For example, with
    /// full 100, current 90 and offset 10, 100 &lt; 100 is false, so rage becomes active.
    /// </summary>
    public virtual void prepareRageAction()
    {
        if (!(currentRage + selectEnemy.godModeOffset < fullRage))
        {
            rageActive = true;
        }
        else
        {
            rageActive = false;
        }
    }

    /// <summary>
    /// The 3 second delay shows the fail image about when the 3 second effect waits in doMenuAction
    /// end, then hides it after 2 more seconds.
    /// </summary>
    public virtual IEnumerator showFail()
    {
        yield return new WaitForSeconds(3f);
        actionEffects[failAction].renderer.enabled = true;
        yield return new WaitForSeconds(2f);
        actionEffects[failAction].renderer.enabled = false;
    }

    /// <summary>
    /// Adds to the existing value rather than replacing it. Integer Random.Range excludes its
    /// maximum, so the shift is -20..19. For example, 40 + level 3 - 5 = 38, which is clamped to
    /// 0..100 and shown as a 0.38 fill.
    /// </summary>
    public virtual void setCurrentDifficulty()
    {
        currentDifficulty += curLevel + UnityEngine.Random.Range(-20, 20);
        currentDifficulty = Mathf.Clamp(currentDifficulty, 0f, 100f);
        ((Text) levelStartInfo.GetComponent(typeof(Text))).text = RuntimeServices.op_Addition("Level ", score_totalToilets);
        ((Image) stubbornBar.GetComponent(typeof(Image))).fillAmount = currentDifficulty / 100;
    }

    /// <summary>
    /// Combines level and enemy difficulty by geometric mean and fails when a 0..100 roll is at
    /// most half of it. For example, 64 and 36 give sqrt(2304) = 48, so rolls up to 24 fail, about
    /// a 24% chance, and start showFail.
    /// </summary>
    public virtual bool getActionResult()
    {
        bool tryAction = true;
        float enemyDifficulty = Mathf.Sqrt(currentDifficulty * ((energySystem) enemySelectedGameObject.GetComponent(typeof(energySystem))).difficulty);
        enemyDifficulty = Mathf.Round(Mathf.Clamp(enemyDifficulty, 0f, 100f));
        float randomChance = UnityEngine.Random.Range(0f, 100f);
        Debug.Log(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Enemy Diff: ", enemyDifficulty), " - Try Action: "), randomChance));
        if (randomChance <= enemyDifficulty / 2)
        {
            tryAction = false;
            StartCoroutine(showFail());
        }
        return tryAction;
    }

    /// <summary>
    /// Trades the player's home spot with the queue spot 2.3 to 2.7 units behind it, which matches
    /// the 2.5 unit spacing in moveLineForward. The selected enemy's home is tried first, and
    /// otherwise other enemies are searched by their current x.
    /// </summary>
    public virtual void loseSpotInLine()
    {
        Debug.Log("LOST SPOT IN LINE");
        // For example, an enemy home at x 5 and a player home at x 2.5 differ by 2.5, so the two
        // targets swap and restoreLine walks each into the other's place.
        if (enemyOriginalPos.x - playerOriginalPos.x > 2.3f && enemyOriginalPos.x - playerOriginalPos.x < 2.7f)
        {
            Vector2 tempPos = enemyOriginalPos;
            enemyOriginalPos = playerOriginalPos;
            playerOriginalPos = tempPos;
        }
        else
        {
            // Any enemy found here is teleported at once to the player's home instead of walking,
            // and null slots are skipped.
            for (int i = 0; i < enemyElements.Length; i++)
            {
                if (enemyElements[i] != null)
                {
                    if (enemyElements[i].transform.position.x - playerOriginalPos.x > 2.3f)
                    {
                        if (enemyElements[i].transform.position.x - playerOriginalPos.x < 2.7f)
                        {
                            Vector2 tempPos = (Vector2) enemyElements[i].transform.position;
                            enemyElements[i].transform.position = playerOriginalPos;
                            playerOriginalPos = tempPos;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// subtractDiff is 30 - curLevel clamped to 0..30. At level 0 an enemy's difficulty falls in
    /// 5..60 and its damage in 40..60; from level 30 on, difficulty falls in 5..90 and damage in
    /// 10..30.
    /// </summary>
    public virtual void setupEnemyStats(GameObject enemy)
    {
        float subtractDiff = Mathf.Clamp(30 - curLevel, 0, 30);
        ((energySystem) enemy.GetComponent(typeof(energySystem))).difficulty = Mathf.Round(UnityEngine.Random.Range(5f, 90f - subtractDiff));
        // Writes indices 0 to Length - 2, so the last damage entry keeps whatever value it already
        // holds.
        int sizeOfArray = ((energySystem) enemy.GetComponent(typeof(energySystem))).damageFromActions.Length - 1;
        for (int i = 0; i < sizeOfArray; i++)
        {
            ((energySystem) enemy.GetComponent(typeof(energySystem))).damageFromActions[i] = Mathf.Round(UnityEngine.Random.Range(10f, 30f) + subtractDiff);
        }
    }

    /// <summary>
    /// Rage gain is clamp(30 - difficulty / 2) plus a random 1..14. For example, difficulty 40 and
    /// a roll of 5 give 15, which adds 15 on success or removes 45 on failure, before clamping to
    /// 0..fullRage.
    /// </summary>
    public virtual void updateRageEnergy(bool isRage, bool actionResult)
    {
        float addRageEnergy = Mathf.Clamp(30 - currentDifficulty / 2, 0f, 100f);
        addRageEnergy += UnityEngine.Random.Range(1, 15);
        if (actionResult)
        {
            currentRage += addRageEnergy;
        }
        else
        {
            currentRage -= addRageEnergy * 3;
        }
        currentRage = Mathf.Clamp(currentRage, 0f, fullRage);
        // Using rage always empties the bar, whether or not it succeeded.
        if (isRage)
        {
            currentRage = 0;
        }
        // Only a failure that leaves rage at 0 costs the spot, so a successful rage that was reset
        // to 0 does not.
        if (currentRage == 0 && !actionResult)
        {
            loseSpotInLine();
        }
        ((rageSystem) player.GetComponent(typeof(rageSystem))).currentPlayerRage = currentRage;
        ((Image) player.GetComponentInChildren(typeof(Image))).fillAmount = currentRage / fullRage;
    }

    /// <summary>
    /// Reads energy from the selected enemy's energySystem, subtracts that action's damage on
    /// success and writes the result back. A failed action returns before anything changes.
    /// </summary>
    public virtual void energySystemUpdate(int actionID, bool actionResult)
    {
        float totalEnergy = ((energySystem) enemySelectedGameObject.GetComponent(typeof(energySystem))).totalEnemyEnergy;
        float currentEnergy = ((energySystem) enemySelectedGameObject.GetComponent(typeof(energySystem))).currentEnemyEnergy;
        // Maps the 1-based action number to the damage array, for example fart (2) uses index 1.
        float damageFromAction = ((energySystem) enemySelectedGameObject.GetComponent(typeof(energySystem))).damageFromActions[actionID - 1];
        if (actionResult)
        {
            currentEnergy -= damageFromAction;
        }
        else
        {
            Debug.Log("TODO: Action failed - show message/image");
            return;
        }
        if (currentEnergy < 0)
        {
            currentEnergy = 0;
        }
        ((Image) enemySelectedGameObject.GetComponentInChildren(typeof(Image))).fillAmount = currentEnergy / totalEnergy;
        ((energySystem) enemySelectedGameObject.GetComponent(typeof(energySystem))).currentEnemyEnergy = currentEnergy;
        // Marks the death; checkDeath acts on it in the following frames.
        if (currentEnergy <= 0)
        {
            isDead = true;
        }
    }

    /// <summary>
    /// Runs every frame. After a death it steps the enemy toward sceneExit with the slower
    /// exitSpeed and walks the player home, one SmoothDamp step per frame.
    /// </summary>
    public virtual void checkDeath()
    {
        if (enemySelectedGameObject == null || !isDead)
        {
            return;
        }
        if (((energySystem) enemySelectedGameObject.GetComponent(typeof(energySystem))).currentEnemyEnergy <= 0)
        {
            // Blocks new clicks while the enemy is leaving.
            stillDying = true;
            canRotatePlayer = true;
            int i = 0;
            Component[] renderers = enemySelectedGameObject.GetComponentsInChildren(typeof(SpriteRenderer));
            for (int count = renderers.Length; i < count; i++)
            {
                SpriteRenderer renderer = (SpriteRenderer) renderers[i];
                // Moves the leaving enemy's sprites onto the exit layer so they sort apart from
                // the line.
                renderer.sortingLayerName = "Exit Scene";
            }
            Vector2 enemyPos = (Vector2) enemySelectedGameObject.transform.position;
            enemySelectedGameObject.transform.position = Vector2.SmoothDamp(enemyPos, (Vector2) sceneExit.transform.position, ref velocityEnemy, exitSpeed);
            ((AnimateEnemy) enemySelectedGameObject.GetComponent(typeof(AnimateEnemy))).animateEnemy(true);
            Vector2 playerPos = (Vector2) player.transform.position;
            animator.SetBool("isWalking", true);
            player.transform.position = Vector2.SmoothDamp(playerPos, playerOriginalPos, ref velocityPlayer, moveSpeed);
            // Measured from the position before this frame's step. Under 0.15 units the player
            // stops walking and faces forward.
            float distancePlayerMove = Vector2.Distance(playerPos, playerOriginalPos);
            if (distancePlayerMove < 0.15f)
            {
                animator.SetBool("isWalking", false);
                player.transform.rotation = Quaternion.identity;
                doneRotating = false;
            }
            else if (!doneRotating)
            {
                doneRotating = true;
            }
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Shifts every enemy and the player standing to the right of the selected enemy's recorded
    /// home x by 2.5 units left, closing the gap in the line.
    /// </summary>
    public virtual void moveLineForward()
    {
        for (int i = 0; i < enemyElements.Length; i++)
        {
            if (enemyElements[i] != null)
            {
                if (enemyElements[i].transform.position.x > ((energySystem) enemySelectedGameObject.GetComponent(typeof(energySystem))).originalPositionX)
                {
                    enemyElements[i].transform.Translate(-2.5f, 0f, 0f);
                }
            }
        }
        if (player.transform.position.x > ((energySystem) enemySelectedGameObject.GetComponent(typeof(energySystem))).originalPositionX)
        {
            player.transform.Translate(-2.5f, 0f, 0f);
        }
    }

    /// <summary>
    /// Runs every frame from Update. It walks the player and the selected enemy toward the action
    /// spots, and when the enemy arrives it snaps both into place, faces the enemy toward the
    /// player and shows the action buttons.
    /// </summary>
    public virtual void prepareActionScene()
    {
        // Colliders are turned off again each frame while an enemy is engaged, so no other enemy
        // can be clicked.
        if (enemyWasHit)
        {
            enableEnemyColliders(false);
        }
        // Stays 0 unless the enemy moved this frame, so the arrival check depends on the enemy
        // alone.
        float distance = 0f;
        if (canMovePlayer)
        {
            Vector2 playerPos = (Vector2) player.transform.position;
            player.transform.position = Vector2.SmoothDamp(playerPos, playerActionPosition, ref velocityPlayer, moveSpeed);
            animator.SetBool("isWalking", true);
        }
        if (canMoveEnemy)
        {
            Vector2 enemyPos = (Vector2) elementSelected.position;
            elementSelected.position = Vector2.SmoothDamp(enemyPos, enemyActionPosition, ref velocityEnemy, moveSpeed);
            ((AnimateEnemy) elementSelected.GetComponent(typeof(AnimateEnemy))).animateEnemy(true);
            if (canRotateEnemy)
            {
                // The enemy turns once it has passed the player's x by 0.5 units, and clearing the
                // flag keeps it from turning again.
                if (elementSelected.position.x < player.transform.position.x - 0.5f)
                {
                    elementSelected.Rotate(Vector3.up, 180f);
                    canRotateEnemy = false;
                }
            }
            distance = Vector2.Distance(enemyPos, enemyActionPosition);
        }
        if (canMoveEnemy || canMovePlayer)
        {
            if (distance < 0.05f)
            {
                canMovePlayer = false;
                canMoveEnemy = false;
                animator.SetBool("isWalking", false);
                ((AnimateEnemy) elementSelected.GetComponent(typeof(AnimateEnemy))).animateEnemy(false);
                readyForAction = true;
                canRotateEnemy = true;
                elementSelected.position = enemyActionPosition;
                player.transform.position = playerActionPosition;
                // If the mid-walk turn never fired, the enemy is still unrotated on arrival, so it
                // is turned here.
                if (elementSelected.rotation == Quaternion.identity)
                {
                    elementSelected.Rotate(Vector3.up, 180f);
                }
            }
        }
        // Rage availability is checked again every frame, so the rage button animation follows
        // currentRage.
        if (readyForAction)
        {
            prepareRageAction();
            actionButtons[burpAction].SetActive(true);
            actionButtons[fartAction].SetActive(true);
            actionButtons[boreAction].SetActive(true);
            actionButtons[rageAction].SetActive(true);
            if (rageActive)
            {
                ((Animator) actionButtons[rageAction].GetComponent(typeof(Animator))).SetBool("punchActive", true);
            }
            else
            {
                ((Animator) actionButtons[rageAction].GetComponent(typeof(Animator))).SetBool("punchActive", false);
            }
        }
        else
        {
            actionButtons[burpAction].SetActive(false);
            actionButtons[fartAction].SetActive(false);
            actionButtons[boreAction].SetActive(false);
            actionButtons[rageAction].SetActive(false);
        }
    }

    /// <summary>
    /// The parameter is an object that is unboxed to bool, and callers pass plain bools. Null slots
    /// are skipped.
    /// </summary>
    public virtual void enableEnemyColliders(object isEnabled)
    {
        int i = 0;
        for (int count = enemyElements.Length; i < count; i++)
        {
            if (enemyElements[i] != null)
            {
                enemyElements[i].collider2D.enabled = RuntimeServices.UnboxBoolean(isEnabled);
            }
        }
    }

    /// <summary>
    /// Every actionButtons entry must be non-null, because no null check is made here.
    /// </summary>
    public virtual void enableActionColliders(object isEnabled)
    {
        int i = 0;
        for (int count = actionButtons.Length; i < count; i++)
        {
            actionButtons[i].collider2D.enabled = RuntimeServices.UnboxBoolean(isEnabled);
        }
    }

    /// <summary>
    /// Disables the action buttons so only one action runs at a time, rolls the result before any
    /// effect plays, then applies damage and rage after the effect waits. Every branch ends with
    /// backInLine set.
    /// </summary>
    public virtual IEnumerator doMenuAction(int action)
    {
        enableActionColliders(false);
        // Rolled up front, so a failure's fail image is already scheduled while the effect plays.
        bool currentActionResult = getActionResult();
        if (action == 1)
        {
            Debug.Log("BURP!");
            actionPoints = actionPoints + 1;
            StartCoroutine(((AnimatePlayer) player.GetComponent(typeof(AnimatePlayer))).animatePlayer("burp", true));
            Transform burpBubblesClone = (Transform) UnityEngine.Object.Instantiate(burpBubbles, burpPosition.position, burpBubbles.rotation);
            burpBubblesClone.renderer.sortingLayerName = "Smoke";
            actionEffects[burpAction].audio.Play();
            yield return new WaitForSeconds(3f);
            energySystemUpdate(action, currentActionResult);
            updateRageEnergy(false, currentActionResult);
        }
        else if (action == 2)
        {
            Debug.Log("FART!");
            actionPoints = actionPoints + 1;
            StartCoroutine(((AnimatePlayer) player.GetComponent(typeof(AnimatePlayer))).animatePlayer("fart", true));
            Transform fartClone = (Transform) UnityEngine.Object.Instantiate(fartSmoke, fartPosition.position, fartSmoke.rotation);
            fartClone.renderer.sortingLayerName = "Smoke";
            actionEffects[fartAction].audio.Play();
            // Partway through the fart, the player's rotation is reset before the final 3 second
            // wait.
            yield return new WaitForSeconds(1.5f);
            player.transform.rotation = Quaternion.identity;
            yield return new WaitForSeconds(3f);
            energySystemUpdate(action, currentActionResult);
            updateRageEnergy(false, currentActionResult);
        }
        else if (action == 3)
        {
            Debug.Log("BORE!");
            actionPoints = actionPoints + 1;
            actionEffects[boreAction].renderer.enabled = true;
            actionEffects[boreAction].audio.Play();
            yield return new WaitForSeconds(3f);
            actionEffects[boreAction].renderer.enabled = false;
            energySystemUpdate(action, currentActionResult);
            updateRageEnergy(false, currentActionResult);
        }
        else if (action == 4)
        {
            Debug.Log("RAGE!");
            // rageActive was last set by prepareRageAction during the previous frame's
            // prepareActionScene.
            if (rageActive)
            {
                actionPoints = actionPoints + 1;
                actionEffects[rageAction].renderer.enabled = true;
                actionEffects[rageAction].audio.Play();
                yield return new WaitForSeconds(0.8f);
                actionEffects[rageAction].audio.Play();
                yield return new WaitForSeconds(3f);
                actionEffects[rageAction].renderer.enabled = false;
                energySystemUpdate(action, currentActionResult);
                updateRageEnergy(true, currentActionResult);
            }
            else
            {
                ((Animator) actionButtons[rageAction].GetComponent(typeof(Animator))).SetBool("clickedInactive", true);
                yield return new WaitForSeconds(1f);
                ((Animator) actionButtons[rageAction].GetComponent(typeof(Animator))).SetBool("clickedInactive", false);
            }
        }
        // Triggers restoreLine even after an inactive rage click, which is the only place the
        // action colliders are turned back on.
        backInLine = true;
    }

    /// <summary>
    /// Runs every frame while backInLine is set. It walks the player home and, if the enemy is
    /// alive, the enemy home. Completion is judged by the enemy's distance only, then the flags
    /// reset, both are snapped home and colliders return.
    /// </summary>
    public virtual void restoreLine()
    {
        float enemyMoveDistance = 0f;
        if (canMovePlayerBack)
        {
            Vector2 playerPos = (Vector2) player.transform.position;
            player.transform.position = Vector2.SmoothDamp(playerPos, playerOriginalPos, ref velocityPlayer, moveSpeed);
            animator.SetBool("isWalking", true);
            if (canRotatePlayer)
            {
                // This only clears the flag; the player itself is not rotated here.
                if (player.transform.position.x < playerOriginalPos.x - 0.1f)
                {
                    canRotatePlayer = false;
                }
            }
        }
        if (canMoveEnemyBack)
        {
            if (!isDead)
            {
                Vector2 enemyPos = (Vector2) enemySelectedGameObject.transform.position;
                enemySelectedGameObject.transform.position = Vector2.SmoothDamp(enemyPos, enemyOriginalPos, ref velocityEnemy, moveSpeed);
                ((AnimateEnemy) enemySelectedGameObject.GetComponent(typeof(AnimateEnemy))).animateEnemy(true);
                if (canRotateEnemy)
                {
                    // The enemy turns back to its original facing once it is within 0.1 units of
                    // its home x.
                    if (enemySelectedGameObject.transform.position.x >= enemyOriginalPos.x - 0.1f)
                    {
                        enemySelectedGameObject.transform.Rotate(Vector3.up, 180f);
                        canRotateEnemy = false;
                    }
                }
                enemyMoveDistance = Vector2.Distance(enemyPos, enemyOriginalPos);
            }
        }
        if (canMoveEnemyBack || canMovePlayerBack)
        {
            // Distance stays 0 when the enemy is dead or not moving back, so completion then
            // happens on the first frame.
            if (enemyMoveDistance < 0.05f)
            {
                canMovePlayerBack = false;
                canMoveEnemyBack = false;
                int i = 0;
                Component[] renderers = enemySelectedGameObject.GetComponentsInChildren(typeof(SpriteRenderer));
                for (int count = renderers.Length; i < count; i++)
                {
                    SpriteRenderer renderer = (SpriteRenderer) renderers[i];
                    // Returns the enemy's sprites from ActionLayer to the line's layer.
                    renderer.sortingLayerName = "Foreground 1";
                }
                animator.SetBool("isWalking", false);
                ((AnimateEnemy) enemySelectedGameObject.GetComponent(typeof(AnimateEnemy))).animateEnemy(false);
                readyForAction = false;
                canRotateEnemy = true;
                canRotatePlayer = true;
                backInLine = false;
                // Each axis is set through a copy because transform.position returns a copy that
                // must be assigned back.
                if (!isDead)
                {
                    Vector3 playerPosition = player.transform.position;
                    playerPosition.y = playerOriginalPos.y;
                    player.transform.position = playerPosition;
                    playerPosition = player.transform.position;
                    playerPosition.x = playerOriginalPos.x;
                    player.transform.position = playerPosition;
                    Vector3 enemyPosition = enemySelectedGameObject.transform.position;
                    enemyPosition.y = enemyOriginalPos.y;
                    enemySelectedGameObject.transform.position = enemyPosition;
                    enemyPosition = enemySelectedGameObject.transform.position;
                    enemyPosition.x = enemyOriginalPos.x;
                    enemySelectedGameObject.transform.position = enemyPosition;
                    enemySelectedGameObject.transform.rotation = Quaternion.identity;
                }
                player.transform.rotation = Quaternion.identity;
                enableActionColliders(true);
                enableEnemyColliders(true);
                enemyWasHit = false;
            }
        }
    }

    /// <summary>
    /// Handles one click. A zero-direction 2D raycast from the mouse's world point hits whichever
    /// collider contains that point, and its tag selects an enemy, runs an action or toggles god
    /// mode.
    /// </summary>
    public virtual void mainLoop()
    {
        RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
        if (!(bool) hit || hit.collider == null)
        {
            return;
        }
        elementSelected = hit.transform;
        string tag = hit.collider.tag;
        if (tag == "enemy")
        {
            // A click on an enemy is ignored while another engagement is in progress.
            if (enemyWasHit)
            {
                return;
            }
            canMovePlayer = true;
            canMovePlayerBack = true;
            canMoveEnemy = true;
            canMoveEnemyBack = true;
            canRotateEnemy = true;
            canRotatePlayer = true;
            // Lifts the selected enemy's sprites onto ActionLayer so they sort above the rest of
            // the line.
            int i = 0;
            Component[] renderers = elementSelected.gameObject.GetComponentsInChildren(typeof(SpriteRenderer));
            for (int count = renderers.Length; i < count; i++)
            {
                SpriteRenderer renderer = (SpriteRenderer) renderers[i];
                renderer.sortingLayerName = "ActionLayer";
            }
            enemySelectedGameObject = elementSelected.gameObject;
            // These positions are the targets restoreLine returns to. loseSpotInLine may swap them
            // first. The enemy's x is also kept on its energySystem for moveLineForward.
            enemyOriginalPos = (Vector2) elementSelected.position;
            ((energySystem) enemySelectedGameObject.GetComponent(typeof(energySystem))).originalPositionX = enemyOriginalPos.x;
            playerOriginalPos = (Vector2) player.transform.position;
            // Disabling all enemy colliders right after selection keeps the next click from
            // hitting another enemy.
            enableEnemyColliders(false);
            enemyWasHit = true;
        }
        else if (tag == "burp")
        {
            StartCoroutine(doMenuAction(1));
        }
        else if (tag == "fart")
        {
            StartCoroutine(doMenuAction(2));
        }
        else if (tag == "bore")
        {
            StartCoroutine(doMenuAction(3));
        }
        else if (tag == "rage")
        {
            StartCoroutine(doMenuAction(4));
        }
        else if (tag == "godmode")
        {
            // The menu background color shows the mode, black while god mode is on and white while
            // it is off.
            SpriteRenderer bg = (SpriteRenderer) GameObject.Find("Action Menu BG").GetComponent(typeof(SpriteRenderer));
            if (!((GodMode) player.GetComponent(typeof(GodMode))).godMode)
            {
                ((GodMode) player.GetComponent(typeof(GodMode))).godMode = true;
                bg.color = Color.black;
            }
            else
            {
                ((GodMode) player.GetComponent(typeof(GodMode))).godMode = false;
                bg.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Spawns a fountain clone at waterPosition on the Smoke layer.
    /// </summary>
    public virtual void showEndEffect()
    {
        Transform waterFountainClone = (Transform) UnityEngine.Object.Instantiate(waterFountain, waterPosition.position, waterFountain.rotation);
        waterFountainClone.renderer.sortingLayerName = "Smoke";
    }

    /// <summary>
    /// Formats the level time as mm:ss, for example 125.7 seconds gives 2 and 5, shown as "02:05".
    /// It adds time and actions to the totals, adds one toilet, and stores the totals both in
    /// GameManager and in the save file.
    /// </summary>
    public virtual void saveScoreInfo()
    {
        float currentGameTime = countTime;
        int Seconds = (int)(currentGameTime % 60);
        int Minutes = (int)(currentGameTime / 60);
        string currentGameTimeString = string.Format("{0:00}:{1:00}", Minutes, Seconds);
        int thisActionPoints = actionPoints;
        score_totalTime += currentGameTime;
        score_totalActions += thisActionPoints;
        // This increment is what raises curLevel by one the next time Start reads the saved
        // toilets.
        score_totalToilets++;
        GameManager.GM.savedTime = score_totalTime;
        GameManager.GM.savedActions = score_totalActions;
        GameManager.GM.savedToilets = score_totalToilets;
        Seconds = (int)(score_totalTime % 60);
        Minutes = (int)(score_totalTime / 60);
        ((Text) currentScoreTime.GetComponent(typeof(Text))).text = RuntimeServices.op_Addition("+", currentGameTimeString);
        ((Text) currentScoreActions.GetComponent(typeof(Text))).text = RuntimeServices.op_Addition("+", thisActionPoints);
        ((Text) currentScoreToilets.GetComponent(typeof(Text))).text = "+1";
        ((Text) totalScoreTime.GetComponent(typeof(Text))).text = string.Format("{0:00}:{1:00}", Minutes, Seconds);
        ((Text) totalScoreActions.GetComponent(typeof(Text))).text = score_totalActions.ToString();
        ((Text) totalScoreToilets.GetComponent(typeof(Text))).text = score_totalToilets.ToString();
        SaveGameInfo saveScoreInfo = new SaveGameInfo();
        saveScoreInfo.savedTime = score_totalTime;
        saveScoreInfo.savedActions = score_totalActions;
        saveScoreInfo.savedToilets = score_totalToilets;
        SaveManager.SaveGame("linerage.dat", saveScoreInfo);
    }

    /// <summary>
    /// The level ends when no enemies are counted or the player reaches x -5 or less. gameOver
    /// keeps the save and end menu from running more than once and stops Update.
    /// </summary>
    public virtual void checkEnd()
    {
        currentEnemies = selectEnemy.howManyEnemies;
        if (currentEnemies > 0)
        {
            if (!(player.transform.position.x <= -5))
            {
                return;
            }
        }
        if (!gameOver)
        {
            showEndEffect();
            saveScoreInfo();
            endMenu.SetActive(true);
            // Hides the player's rage bar, its background and the selection marker behind the end
            // menu.
            player.transform.Find("rageBar").gameObject.SetActive(false);
            player.transform.Find("rageBar_bg").gameObject.SetActive(false);
            player.transform.Find("selection").gameObject.SetActive(false);
            gameOver = true;
        }
    }

    /// <summary>
    /// Called from FixedUpdate, where Time.deltaTime returns the fixed timestep, so the timer
    /// advances once per physics step. It stops when the level ends.
    /// </summary>
    public virtual void updateGameInfo()
    {
        if (!gameOver && levelStarted)
        {
            countTime += Time.deltaTime;
        }
        int Seconds = (int)(countTime % 60);
        int Minutes = (int)(countTime / 60);
        ((Text) GameTime.GetComponent(typeof(Text))).text = RuntimeServices.op_Addition(RuntimeServices.op_Addition("<color=maroon>Time</color>  <color=green>", string.Format("{0:00}:{1:00}", Minutes, Seconds)), "</color>");
        ((Text) ActionsTaken.GetComponent(typeof(Text))).text = RuntimeServices.op_Addition(RuntimeServices.op_Addition("<color=maroon>Actions</color> <color=green>", actionPoints), "</color>");
        ((Text) CurrentLevel.GetComponent(typeof(Text))).text = RuntimeServices.op_Addition("Level  ", curLevel);
    }

    /// <summary>
    /// The order matters: a click may set flags that prepareActionScene uses in the same frame, and
    /// restoreLine, death and end checks follow. New clicks are ignored while an enemy is leaving.
    /// </summary>
    public virtual void Update()
    {
        if (gameOver)
        {
            return;
        }
        if (Input.GetMouseButtonUp(0))
        {
            if (!stillDying)
            {
                mainLoop();
            }
        }
        prepareActionScene();
        if (backInLine)
        {
            restoreLine();
        }
        checkDeath();
        checkEnd();
    }

    public virtual void FixedUpdate()
    {
        updateGameInfo();
    }
}

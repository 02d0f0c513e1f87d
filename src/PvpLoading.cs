/*
 * Plays the PvP versus intro and then removes itself. Init builds the background and both teams
 * from the selected opponent and the player's data, with every actor hidden and nearly
 * transparent. Once the texture callbacks have run as many times as there are actors, each team's
 * actors pop in, the player's team first, and then the VS object is activated. Closing goes either
 * directly through Close or through ScheduleToClose, which DidVSAppear acts on.
 * DidFinishDisappearAnimation or OnDestroy then runs the stored callback exactly once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PvpLoading : GameUIController
{
    public PvpLoading()
    {
    }

    // Use this for initialization
    void Start()
    {
        // Both VS objects start inactive. The appear object is switched on only after the monster
        // animation ends, and the disappear object only by Close.
        vsAppearAnimation.SetActive(false);
        vsDisappearAnimation.SetActive(false);
    }

    void OnDestroy()
    {
        // The appear sequence is stopped here, so it does not keep running on a destroyed object.
        if (monsterAppearAnimation != null)
        {
            monsterAppearAnimation.Stop();
        }

        // A callback that is still waiting is run here, so the caller is told even if the
        // disappear animation never finished. It is cleared so it cannot run twice.
        if (didFinishDisappearAnimationDelegate != null)
        {
            didFinishDisappearAnimationDelegate();
            didFinishDisappearAnimationDelegate = null;
        }
    }

    // Call from PvP icon
    public void Init()
    {
        // With no opponent selected, nothing is built, so the teams and background stay unset.
        PvpOpponentJSON opponent = LobbyUIController.GetInstance().mLabyrinthTabGroup.selectedPvpOpponent;
        if (null == opponent)
        {
            return;
        }

        InitializeLayout();

        // Init and setup team and monster
        backgroundTexture = Instantiate(LobbyUIController.GetInstance().GetPvpBackgroundTexture()) as UITextureWithURL;
        backgroundTexture.transform.parent = backgroundPivot.transform;
        backgroundTexture.transform.localPosition = Vector3.zero;
        backgroundTexture.MakePixelPerfect();

        int loadedMonsterTextureCount = 0;
        int monsterCount = 0;
        // Each actor whose texture has loaded is hidden and switched off until its appear
        // animation activates it. The closure reads the shared counters each time it runs. When
        // the loaded count equals monsterCount, the appear animation starts.
        Action<GameObject> callback = delegate(GameObject obj)
        {
            UITextureWithURL uiTextureWithURL = obj.GetComponent<PvPActor>().loadedMonsterTexture;
            uiTextureWithURL.beginLoadingOnAwake = false;
            obj.SetActive(false);

            loadedMonsterTextureCount++;
            if (loadedMonsterTextureCount == monsterCount)
            {
                StartMonsterAppearAnimation();
            }
        };

        // OPPONENT
        GameObject opponentTeamObj = (GameObject)GameObject.Instantiate(pvpTeamPrefab);
        opponentTeam = opponentTeamObj.GetComponent<PvPTeam>();
        opponentTeam.Init(opponentField, PvPTeamId.OpponentTeamId);

        // SETUP OPPONENT TEAM DATA
        opponentTeam.LoadOpponentData(opponent, false, callback);
        // This alpha is the same start value the fade tween uses later, so the fade begins from
        // what is already on screen.
        GameUIUtility.SetAlphaRecursively(opponentTeam.gameObject, 0.001f);

        // PLAYER
        GameObject playerTeamObj = (GameObject)GameObject.Instantiate(pvpTeamPrefab);
        playerTeam = playerTeamObj.GetComponent<PvPTeam>();
        playerTeam.Init(playerField, PvPTeamId.PlayerTeamId);

        // SETUP PLAYER TEAM DATA
        playerTeam.LoadPlayerData(false, callback);
        GameUIUtility.SetAlphaRecursively(playerTeam.gameObject, 0.001f);

        // monsterCount is set after both Load calls, as the total number of actors in both teams.
        monsterCount = opponentTeam.GetActors().Count + playerTeam.GetActors().Count;

        // Passing true also finds waiting animations on inactive children.
        EnemyWaitingAnimation[] waitingAnimations = GetComponentsInChildren<EnemyWaitingAnimation>(true);
        foreach (EnemyWaitingAnimation waitingAnimation in waitingAnimations)
        {
            Destroy(waitingAnimation);
        }
    }

    private void StartMonsterAppearAnimation()
    {
        // The sequence is kept in a field so that OnDestroy can stop it.
        monsterAppearAnimation = ABGActionSequential.Action(
            CreateMonsterAppearAnimation(playerTeam),
            ABGActionDelay.Action(teamAppearInterval),
            CreateMonsterAppearAnimation(opponentTeam))
            .Play(gameObject, () =>
            {
                vsAppearAnimation.SetActive(true);
            });
    }

    /// <summary>
    /// Marks the VS as shown. If a close was already scheduled, the close happens after
    /// vsDisappearAnimationDelay.
    /// </summary>
    private void DidVSAppear()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE(vsAppearEffectSound);
        }
        hasVSAppearAnimationFinished = true;

        // The flag is checked only here, so a ScheduleToClose call that arrives after this point
        // does not close the screen by itself.
        if (isVSDisappearAnimationScheduled)
        {
            ABGActionDelay.Action(vsDisappearAnimationDelay)
                .Play(gameObject, () =>
                {
                    Close(didFinishDisappearAnimationDelegate);
                });
        }
    }

    public bool HasVSAppearAnimationFinished()
    {
        return hasVSAppearAnimationFinished;
    }

    // Create animation to show the monsters of a team
    private ABGActionSet CreateMonsterAppearAnimation(PvPTeam pvpTeam)
    {
        ABGActionSet animation = ABGActionSet.Action();
        List<PvPActor> pvpEnemies = pvpTeam.GetActors();

        for (int enemyIndex = 0; enemyIndex < pvpEnemies.Count; ++enemyIndex)
        {
            animation.AddAction(CreateMonsterAppearAnimation(pvpEnemies[enemyIndex], enemyIndex * monsterAppearInterval));
        }
        return animation;
    }

    // Create monster appear animation
    private ABGAction CreateMonsterAppearAnimation(PvPActor pvpEnemy, float delay = 0.0f)
    {
        return ABGActionSequential.Action(
            // Delay
            ABGActionDelay.Action(delay),

            // Activate monster.
            ABGActionActivate.Action(pvpEnemy.gameObject, true),

            // Instantiate monster appear effect.
            ABGActionMethod.Action(() =>
            {
                var monsterAppearEffect = Instantiate(monsterAppearEffectPrefab) as SsSprite;
                monsterAppearEffect.transform.parent = pvpEnemy.transform;
                monsterAppearEffect.transform.localScale = monsterAppearEffectPrefab.transform.localScale;
                monsterAppearEffect.transform.localPosition = monsterAppearEffectOffset;
                monsterAppearEffect.gameObject.AddComponent<SpriteAnimationLoop>();

                if (AudioManager.GetInstance() != null)
                {
                    AudioManager.GetInstance().PlaySE(monsterAppearEffectSound);
                }
            }),

            // Delay
            ABGActionDelay.Action(monsterAppearDelay),

            // Appear animation.
            ABGActionSet.Action(
                ABGActionNGUITweenColorAlphaRecursive.Action(pvpEnemy.gameObject, monsterAppearDuration, 0.001f, 1.0f),
                ABGActioniTween.Action(pvpEnemy.gameObject, "ScaleTo",
                    "time", monsterAppearDuration,
                    "scale", Vector3.one,
                    "islocal", true,
                    "easetype", iTween.EaseType.easeOutBounce)
            ));
    }

    public void Close(Action didFinishDelegate = null)
    {
        // The given callback replaces any one stored by ScheduleToClose. Init must have built the
        // teams and background, because they are deactivated here.
        this.didFinishDisappearAnimationDelegate = didFinishDelegate;

        vsAppearAnimation.SetActive(false);
        vsDisappearAnimation.SetActive(true);
        playerTeam.gameObject.SetActive(false);
        opponentTeam.gameObject.SetActive(false);
        backgroundTexture.gameObject.SetActive(false);

        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE(vsDisappearEffectSound);
        }
    }

    public void ScheduleToClose(Action didFinishDelegate = null)
    {
        // The close does not happen here. It happens when DidVSAppear next runs, using this
        // callback.
        this.didFinishDisappearAnimationDelegate = didFinishDelegate;
        isVSDisappearAnimationScheduled = true;
    }

    public UITextureWithURL GetPvpBackgroundTexture()
    {
        return backgroundTexture;
    }

    /// <summary>
    /// Runs the callback once, hides the object and destroys it shortly after. The callback is
    /// cleared first, so OnDestroy does not run it again.
    /// </summary>
    void DidFinishDisappearAnimation()
    {
        if (didFinishDisappearAnimationDelegate != null)
        {
            didFinishDisappearAnimationDelegate();
            didFinishDisappearAnimationDelegate = null;
        }

        gameObject.SetActive(false);

        Destroy(gameObject, 0.001f);
    }

    [SerializeField] private GameObject pvpTeamPrefab;
    [SerializeField] private GameObject opponentField;
    [SerializeField] private GameObject playerField;

    [SerializeField] private Vector3 monsterAppearEffectOffset = new Vector3(0.0f, 0.0f, -10.0f);
    [SerializeField] private SsSprite monsterAppearEffectPrefab;
    [SerializeField] private string monsterAppearEffectSound = "BreakFog";
    [SerializeField] private float monsterAppearDelay = 0.1f;
    [SerializeField] private float monsterAppearDuration = 0.2f;
    [SerializeField] private float monsterAppearInterval = 0.05f;
    /// <summary>
    /// Set by StartMonsterAppearAnimation.
    /// </summary>
    private ABGAction monsterAppearAnimation;

    [SerializeField] private GameObject vsAppearAnimation;
    [SerializeField] private GameObject vsDisappearAnimation;
    [SerializeField] private float teamAppearInterval = 0.2f;
    [SerializeField] private float vsDisappearAnimationDelay = 1.0f;
    [SerializeField] private string vsAppearEffectSound = "EnemyBeaten";
    [SerializeField] private string vsDisappearEffectSound = "KeyOpen";
    /// <summary>
    /// Set by DidVSAppear and exposed through HasVSAppearAnimationFinished.
    /// </summary>
    private bool hasVSAppearAnimationFinished = false;
    private bool isVSDisappearAnimationScheduled = false;
    /// <summary>
    /// Run once by DidFinishDisappearAnimation or OnDestroy, whichever comes first, and then
    /// cleared.
    /// </summary>
    private Action didFinishDisappearAnimationDelegate = null;

    public PvPTeam playerTeam;
    public PvPTeam opponentTeam;

    [SerializeField]
    private GameObject backgroundPivot;
    private UITextureWithURL backgroundTexture;
}

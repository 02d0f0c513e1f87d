/*
 * Runs one side of a PvP battle. It builds up to four actors from a deck or an opponent record,
 * keeps later entries as spare monsters for refilling dead slots, and lays the actors out across
 * the field. Each turn, PlanTurnActionsForActors runs battle simulations to choose attack and
 * skill commands. MakeActionOrderList then splits the actors into the actionOrder and skillOrder
 * queues, which the Dequeue methods hand out front first. Skill points are stored as fog units in
 * internalSkillPoints and shown through UpdateSkillPoints and CollectFogs. Init must run before
 * any Load method, and after Quit the team needs Init again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PvPTeam : MonoBehaviour
{
    /// <summary>
    /// Total field width in local units; AdjustMonsterPosition uses the same 600 as a literal and
    /// starts its slots at -300, half of it.
    /// </summary>
    private const int fieldWidth = 600;
    /// <summary>
    /// Height and depth of the back row; SetPosition writes the same 50 as a literal.
    /// </summary>
    private const int formationPosition = 50;
    /// <summary>
    /// Number of deck entries fielded as actors; LoadPlayerData and LoadOpponentData compare
    /// against the literal 4, and later entries become spares.
    /// </summary>
    private const int firstTeamActorCount = 4;
    /// <summary>
    /// Offsets added to a fog's random depth in CreateFog, where the same 40 and -50 appear as
    /// literals.
    /// </summary>
    private const float fogPositionOffsetY = 40f;
    private const float fogPositionOffsetZ = -50f;
    [SerializeField]
    private GameObject pvpEnemyPrefab;
    [SerializeField]
    private GameObject pvpEnemyIndicatorPrefab;
    /// <summary>
    /// Loaded only on the first Init, because the null check stops later calls from loading it
    /// again.
    /// </summary>
    private SsAnimation effectMistDeep;
    [SerializeField]
    private SsSprite monsterAppearEffectPrefab;
    [SerializeField]
    private Vector3 monsterAppearEffectOffset = new Vector3(0f, 0f, -10f);
    [SerializeField]
    private string monsterAppearEffectSound = "BreakFog";
    [SerializeField]
    private float monsterAppearDelay = 0.1f;
    [SerializeField]
    private float monsterAppearDuration = 0.2f;
    [SerializeField]
    private float monsterAppearInterval = 0.05f;
    private ABGAction monsterAppearAnimation;
    private bool isMakingTactics;
    /// <summary>
    /// Init resets it to zero; this class only stores it and exposes it through TotalDamage.
    /// </summary>
    private int totalDamage;
    /// <summary>
    /// Deck entries past the first four, kept in deck order; RefillWithSpareMonsters takes them
    /// from the front.
    /// </summary>
    private List<MonsterJSON> spareMonsters = new List<MonsterJSON>();
    /// <summary>
    /// Index of the actor the automatic selector is highlighting; -1 means none, and
    /// CancelActionSelector then skips stopping an animation.
    /// </summary>
    private int selectingActorIndex;
    /// <summary>
    /// Pending wait between automatic selections, kept so CancelActionSelector can stop the chain.
    /// </summary>
    private ABGAction autoSelectAnim;
    public PvPTeamId teamId;
    public Element mLastAttackedElement;
    public float recoveryFogDuration = 0.4f;
    public float recoveryFogDelta = 0.1f;
    /// <summary>
    /// Actors holding an attack command, filled by MakeActionOrderList and consumed front first by
    /// DequeueActionOrder.
    /// </summary>
    public List<PvPActor> actionOrder = new List<PvPActor>();
    /// <summary>
    /// Actors holding any command other than Attack, filled and consumed the same way as
    /// actionOrder.
    /// </summary>
    public List<PvPActor> skillOrder = new List<PvPActor>();
    private GameObject fieldObject;
    /// <summary>
    /// One actor per field slot; when the loaders build it, slot i holds the actor whose
    /// numberInTeam is i. Quit sets it to null.
    /// </summary>
    private List<PvPActor> actors;
    /// <summary>
    /// Indicator per slot, parallel to actors when indicators are enabled; it can be shorter than
    /// actors when some were created without one.
    /// </summary>
    private List<GameObject> indicatorList;
    /// <summary>
    /// Fog objects currently over this team; their count is reported as the skill charge count.
    /// </summary>
    private List<GameObject> fogList;
    /// <summary>
    /// Actors queued to attack this turn, keyed by numberInTeam so that each actor is held at most
    /// once.
    /// </summary>
    private Dictionary<int, PvPActor> attackers = new Dictionary<int, PvPActor>();
    /// <summary>
    /// Skill points stored in fog units; the skillPoints property divides by fogCostPerSkillPoint
    /// to convert them.
    /// </summary>
    private float internalSkillPoints;
    private float collectingFogInterval = 0.03f;
    /// <summary>
    /// The running fog count-up. It is stopped before a new one starts, so two sequences never
    /// write the UI at once.
    /// </summary>
    private ABGActionSequential collectingFogAnimation;
    private float showingActionSelectorInterval = 0.05f;
    private float hidingActionSelectorInterval = 0.05f;
    /// <summary>
    /// Team-wide buffs, separate from each actor's own buffs; AddKillupAttackBonusBuff appends to
    /// this list.
    /// </summary>
    private List<Buff> mBuffs = new List<Buff>();
    /// <summary>
    /// Cap in skill points, shared by every team because it is static; CollectFogs converts it to
    /// fog units before clamping.
    /// </summary>
    public static float maxSkillPoints = 10f;

    public PvPTeam()
    {
    }

    public bool IsMakingTactics
    {
        get
        {
            return this.isMakingTactics;
        }
        set
        {
            this.isMakingTactics = value;
        }
    }

    public int TotalDamage
    {
        get
        {
            return this.totalDamage;
        }
        set
        {
            this.totalDamage = value;
        }
    }

    public Element LastAttackedElement
    {
        get
        {
            return this.mLastAttackedElement;
        }
        set
        {
            this.mLastAttackedElement = value;
        }
    }

    /// <summary>
    /// Returns the team's own list, so any change a caller makes to it changes the team.
    /// </summary>
    public List<PvPActor> GetActors()
    {
        return this.actors;
    }

    /// <summary>
    /// Indexes actors directly, so an index outside 0 to Count - 1 throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public PvPActor GetPvPActor(int index)
    {
        return this.actors[index];
    }

    /// <summary>
    /// A new list of the actors that are not dead, in slot order. It supplies random confusion
    /// targets, refill counts and the acting-actor count.
    /// </summary>
    public List<PvPActor> GetLivePvPActors()
    {
        return this.actors.FindAll((PvPActor item) =>
        {
            return !item.IsDead();
        });
    }

    /// <summary>
    /// Actors that can take a command this turn: alive, not confused and allowed to act. The show
    /// and hide selector animations run over this set.
    /// </summary>
    public List<PvPActor> GetOperationalPvPActors()
    {
        return this.actors.FindAll((PvPActor item) =>
        {
            return !item.IsDead() && !item.IsConfused() && item.CanExecuteAction();
        });
    }

    /// <summary>
    /// First highlighted actor in slot order, or null when none is highlighted.
    /// </summary>
    public PvPActor GetHighlightedPvPActor()
    {
        return this.actors.Find((PvPActor item) =>
        {
            return item.IsHighlighted();
        });
    }

    public void RemoveActor(PvPActor enemy)
    {
        this.RemoveActionOrder(enemy);
        this.actors.Remove(enemy);
    }

    /// <summary>
    /// Counts the fog objects on the field, not the stored skill points.
    /// </summary>
    public int GetSkillChargeCount()
    {
        return this.fogList.Count;
    }

    /// <summary>
    /// Resolved through PvPLabyrinth from this team's id on every read, so it follows whatever that
    /// lookup returns at the time.
    /// </summary>
    public PvPTeam opponentTeam
    {
        get
        {
            return PvPLabyrinth.GetInstance().GetTargetTeam(this.teamId);
        }
    }

    /// <summary>
    /// Read from the Lua config on every access; with a value of 3, six stored fog units make two
    /// skill points.
    /// </summary>
    public static int fogCostPerSkillPoint
    {
        get
        {
            return PLLuaManager.GetInstance().GetIntValue("PvP.fogCostPerSkillPoint", 0);
        }
    }

    /// <summary>
    /// Converts stored fog units to skill points. The setter adds the difference instead of
    /// assigning, which still lands on value times the cost: with cost 3 and 6 stored units,
    /// reading gives 2, and setting 5 adds (5 - 2) * 3 = 9 for a total of 15 units.
    /// </summary>
    public float skillPoints
    {
        get
        {
            return this.internalSkillPoints / ((float)PvPTeam.fogCostPerSkillPoint);
        }
        set
        {
            this.internalSkillPoints += (value - this.skillPoints) * ((float)PvPTeam.fogCostPerSkillPoint);
        }
    }

    /// <summary>
    /// Sum of requiredSkillPoints over every actor planning a skill this turn, whether or not its
    /// command is reserved, in skill points.
    /// </summary>
    public float useSkillPoints
    {
        get
        {
            float total = 0f;
            foreach (PvPActor actor in this.actors)
            {
                if (actor.willUseSkill)
                {
                    total += actor.requiredSkillPoints;
                }
            }
            return total;
        }
    }

    /// <summary>
    /// Like useSkillPoints, but counts only actors whose command is already reserved;
    /// UpdateSkillPoints uses it for the reserved-only display.
    /// </summary>
    public float reservedSkillPoints
    {
        get
        {
            float total = 0f;
            foreach (PvPActor actor in this.actors)
            {
                if (actor.willUseSkill && actor.hasCommandReserved)
                {
                    total += actor.requiredSkillPoints;
                }
            }
            return total;
        }
    }

    /// <summary>
    /// Skill points left once every planned skill is paid for; for example, 5 stored with 3 planned
    /// leaves 2.
    /// </summary>
    public float actualSkillPoints
    {
        get
        {
            return this.skillPoints - this.useSkillPoints;
        }
    }

    /// <summary>
    /// Starting skill point count for each side, read from Lua; Init picks one of the two by team
    /// id.
    /// </summary>
    private int initPlayerSkillPoint
    {
        get
        {
            return PLLuaManager.GetInstance().GetIntValue("PvP.initialPlayerSkillPoint", 0);
        }
    }

    private int initOpponentSkillPoint
    {
        get
        {
            return PLLuaManager.GetInstance().GetIntValue("PvP.initialOpponentSkillPoint", 0);
        }
    }

    /// <summary>
    /// The setter replaces the whole list, so buffs added through the old list are no longer seen
    /// here.
    /// </summary>
    public List<Buff> buffs
    {
        get
        {
            return this.mBuffs;
        }
        set
        {
            this.mBuffs = value;
        }
    }

    /// <summary>
    /// True when no actor is alive, and also for an empty team, because the loop returns false only
    /// when it finds a live actor.
    /// </summary>
    public bool IsAnnihilation()
    {
        using (List<PvPActor>.Enumerator enumerator = this.actors.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                if (!enumerator.Current.IsDead())
                {
                    return false;
                }
            }
            return true;
        }
    }

    public bool HasSpareMonsters()
    {
        return this.spareMonsters.Count >= 1;
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    public void RemoveActionOrder(PvPActor removeActor)
    {
        this.RemoveOrder(this.actionOrder, removeActor);
    }

    public void RemoveSkillOrder(PvPActor removeActor)
    {
        this.RemoveOrder(this.skillOrder, removeActor);
    }

    /// <summary>
    /// The break right after Remove is required: changing the list invalidates the enumerator, and
    /// continuing the foreach would throw. Only the first matching entry is removed.
    /// </summary>
    private void RemoveOrder(List<PvPActor> order, PvPActor removeActor)
    {
        foreach (PvPActor item in order)
        {
            if (item == removeActor)
            {
                order.Remove(removeActor);
                break;
            }
        }
    }

    /// <summary>
    /// First in, first out: removes and returns the front actor, or returns null once the queue is
    /// empty.
    /// </summary>
    public PvPActor DequeueActionOrder()
    {
        if (this.actionOrder.Count > 0)
        {
            PvPActor item = this.actionOrder[0];
            this.actionOrder.RemoveAt(0);
            return item;
        }
        return null;
    }

    /// <summary>
    /// Same front-first behaviour for the skill queue.
    /// </summary>
    public PvPActor DequeueSkillOrder()
    {
        if (this.skillOrder.Count > 0)
        {
            PvPActor item = this.skillOrder[0];
            this.skillOrder.RemoveAt(0);
            return item;
        }
        return null;
    }

    /// <summary>
    /// Local position of the field object passed to Init.
    /// </summary>
    public Vector3 GetFieldPosition()
    {
        return this.fieldObject.transform.localPosition;
    }

    /// <summary>
    /// Resets all per-battle lists and parents the team under the field at the origin with unit
    /// scale. It must come before the Load methods, because CreateActorObject and SetPosition use
    /// the lists made here.
    /// </summary>
    public void Init(GameObject field, PvPTeamId id)
    {
        this.actors = new List<PvPActor>();
        this.indicatorList = new List<GameObject>();
        this.fogList = new List<GameObject>();
        this.attackers.Clear();
        this.fieldObject = field;
        this.teamId = id;
        base.transform.parent = this.fieldObject.transform;
        base.transform.localPosition = Vector3.zero;
        base.transform.localScale = Vector3.one;
        if (this.effectMistDeep == null)
        {
            this.effectMistDeep = (FileUtility.LoadResource("effect_001_mist_deep_ssa") as SsAnimation);
        }
        // Goes through the skillPoints setter, so the store becomes the configured count times
        // fogCostPerSkillPoint, whatever was stored before.
        this.skillPoints = ((id != PvPTeamId.PlayerTeamId) ? this.initOpponentSkillPoint : this.initPlayerSkillPoint);
        // Pushes the new total to the UI when a controller exists and refreshes each actor's
        // selector.
        this.UpdateSkillPoints(false);
        this.totalDamage = 0;
    }

    /// <summary>
    /// Empties the queues, then sets actors, indicatorList and fogList to null, so any method that
    /// touches them needs Init again first.
    /// </summary>
    public void Quit()
    {
        while (this.actionOrder.Count != 0)
        {
            this.actionOrder.RemoveAt(0);
        }
        while (this.skillOrder.Count != 0)
        {
            this.skillOrder.RemoveAt(0);
        }
        // RemoveActor shrinks the list on each pass, so taking index 0 until the list is empty
        // visits every actor.
        while (this.actors.Count != 0)
        {
            PvPActor enemy = this.actors[0];
            this.RemoveActor(enemy);
        }
        this.actors = null;
        while (this.indicatorList.Count != 0)
        {
            GameObject indicator = this.indicatorList[0];
            this.indicatorList.Remove(indicator);
            // Indicators, and fogs below, are destroyed after a 0.1 second delay rather than at
            // once.
            UnityEngine.Object.DestroyObject(indicator, 0.1f);
        }
        this.indicatorList = null;
        while (this.fogList.Count != 0)
        {
            GameObject fog = this.fogList[0];
            this.fogList.Remove(fog);
            UnityEngine.Object.DestroyObject(fog, 0.1f);
        }
        this.fogList = null;
    }

    /// <summary>
    /// Fields the current profile's PvP deck. The first four entries with a non-empty id become
    /// actors in slots 0 to 3, and later ones go to spareMonsters. For a deck of six whose entry 2
    /// is null, entries 0, 1, 3 and 4 fill slots 0 to 3, and entry 5 is the only spare.
    /// </summary>
    public void LoadPlayerData(bool enableIndicator = true, Action<GameObject> didFinishLoadingImageDelegate = null)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;
        this.spareMonsters.Clear();
        int fieldedCount = 0;
        for (int i = 0; i < profile.pvp.deck.monsters.Count; i++)
        {
            if (!(profile.pvp.deck.monsters[i] == null))
            {
                string id = profile.pvp.deck.monsters[i].id;
                if (!string.IsNullOrEmpty(id))
                {
                    // Slots are numbered by fieldedCount, not i, so a skipped entry leaves no gap
                    // in the slots.
                    if (fieldedCount >= 4)
                    {
                        this.spareMonsters.Add(profile.pvp.deck.monsters[i]);
                    }
                    else
                    {
                        PvPActor actor = this.CreateActorObject(fieldedCount, enableIndicator);
                        actor.InitPlayer(profile.GetMonsterDataForUID(id), base.gameObject, didFinishLoadingImageDelegate);
                        fieldedCount++;
                    }
                }
            }
        }
        // Passing null treats every actor as new, so each one gets the stadium buff when one is
        // configured.
        this.InitPassiveSkillAndStaduimBuff(null);
        // Runs after all actors exist, because the slot width depends on the final actor count.
        this.AdjustMonsterPosition();
        // The UI controller may be absent; the spare list is then kept but not shown.
        if (PvpInGameUIController.GetInstance() != null)
        {
            PvpInGameUIController.GetInstance().SetUpSpareMonsters(this.teamId, this.spareMonsters);
        }
    }

    /// <summary>
    /// Reads the opponent from the labyrinth data and passes it to the overload below.
    /// </summary>
    public void LoadOpponentData(bool enableIndicator = true, Action<GameObject> didFinishLoadingImageDelegate = null)
    {
        PvpOpponentJSON opponent = Labyrinth.GetInstance().mJSONLabyrinthData.pvpOpponent;
        this.LoadOpponentData(opponent, enableIndicator, didFinishLoadingImageDelegate);
    }

    /// <summary>
    /// Same fielding rule as LoadPlayerData, except that an entry counts whenever its master_id is
    /// non-null, with no empty-string test. Each actor is built directly from the JSON record
    /// instead of from a profile lookup.
    /// </summary>
    public void LoadOpponentData(PvpOpponentJSON opponent, bool enableIndicator = true, Action<GameObject> didFinishLoadingImageDelegate = null)
    {
        this.spareMonsters.Clear();
        int fieldedCount = 0;
        for (int i = 0; i < opponent.monsters.Length; i++)
        {
            if (!(opponent.monsters[i] == null))
            {
                if (opponent.monsters[i].master_id != null)
                {
                    if (fieldedCount >= 4)
                    {
                        this.spareMonsters.Add(opponent.monsters[i]);
                    }
                    else
                    {
                        PvPActor actor = this.CreateActorObject(fieldedCount, enableIndicator);
                        actor.InitOpponent(opponent.monsters[i], base.gameObject, didFinishLoadingImageDelegate);
                        fieldedCount++;
                    }
                }
            }
        }
        this.InitPassiveSkillAndStaduimBuff(null);
        this.AdjustMonsterPosition();
        if (PvpInGameUIController.GetInstance() != null)
        {
            PvpInGameUIController.GetInstance().SetUpSpareMonsters(this.teamId, this.spareMonsters);
        }
    }

    /// <summary>
    /// Instantiates an actor for slot enemyNumber. A slot at or past the end of the list is
    /// appended. An existing slot is replaced: the new actor takes over the old actor's position
    /// and default position, and then the old object is destroyed. Refills rely on this to put a
    /// new monster where a dead one stood.
    /// </summary>
    public PvPActor CreateActorObject(int enemyNumber, bool enableIndicator = true)
    {
        GameObject actorObject = (GameObject)UnityEngine.Object.Instantiate(this.pvpEnemyPrefab);
        PvPActor actor = actorObject.GetComponent<PvPActor>();
        actor.transform.parent = base.transform;
        actor.transform.localPosition = Vector3.zero;
        actor.transform.localScale = Vector3.one;
        actor.numberInTeam = enemyNumber;
        if (enemyNumber >= this.actors.Count)
        {
            this.actors.Add(actor);
        }
        else
        {
            PvPActor replacedActor = this.actors[enemyNumber];
            actor.transform.localPosition = replacedActor.transform.localPosition;
            actor.defaultPosition = actor.transform.localPosition;
            this.actors[enemyNumber] = actor;
            UnityEngine.Object.Destroy(replacedActor.gameObject);
        }
        // Without an indicator, the actor is returned before SetupActorState runs, so no indicator
        // is wired to it.
        if (!enableIndicator)
        {
            return actor;
        }
        GameObject indicator = (GameObject)UnityEngine.Object.Instantiate(this.pvpEnemyIndicatorPrefab);
        indicator.transform.parent = base.transform;
        indicator.transform.localPosition = Vector3.zero;
        indicator.transform.localScale = Vector3.one;
        // The indicator list is checked on its own, because it can be shorter than actors when
        // earlier actors were created without indicators.
        if (enemyNumber >= this.indicatorList.Count)
        {
            this.indicatorList.Add(indicator);
        }
        else
        {
            GameObject replacedIndicator = this.indicatorList[enemyNumber];
            indicator.transform.localPosition = replacedIndicator.transform.localPosition;
            this.indicatorList[enemyNumber] = indicator;
            UnityEngine.Object.Destroy(replacedIndicator);
        }
        actor.SetupActorState(indicator);
        return actor;
    }

    /// <summary>
    /// Runs passive skill setup on every actor and adds a percentage stadium attack buff to new
    /// actors only. No buff is added when the configured element parses to Element.None.
    /// </summary>
    private void InitPassiveSkillAndStaduimBuff(List<PvPActor> newActors = null)
    {
        string stringValue = PLLuaManager.GetInstance().GetStringValue("PvP.stadiumBuffElement", string.Empty);
        Element elementTypeFromString = MonsterManager.GetElementTypeFromString(stringValue);
        foreach (PvPActor item in this.actors)
        {
            // Every actor still receives the InitPassiveSkillAndStadiumBuff call, and isNewActor
            // tells it whether this is its first setup.
            bool isNewActor = newActors == null || (newActors != null && newActors.Contains(item));
            item.InitPassiveSkillAndStadiumBuff(isNewActor);
            // Only new actors get the buff; surviving actors received theirs when they were first
            // set up.
            if (isNewActor)
            {
                if (elementTypeFromString != Element.None)
                {
                    Buff buff = new Buff("GBDeckATKBuff");
                    buff.mSkillID = "AS9999";
                    buff.buffType = "GBDeckATKBuff";
                    buff.mElementAttackBonus = elementTypeFromString;
                    // Both bonus amounts come from Lua and default to 0 when unset.
                    buff.mElementAttackBonusAmount = PLLuaManager.GetInstance().GetFloatValue("PvP.stadiumElementAttackBonusAmount", 0f);
                    buff.mOtherAttackBonusAmount = PLLuaManager.GetInstance().GetFloatValue("PvP.stadiumOtherAttackBonusAmount", 0f);
                    buff.mbPercentage = true;
                    buff.mbAttackUse = false;
                    buff.mbStageOnly = true;
                    item.AddBuff(buff);
                }
            }
        }
    }

    /// <summary>
    /// Adds a team-level buff, not an actor buff, tagged with monsterId and the kill-up ratio. It
    /// is flagged as indefinite, and its state icon is hidden.
    /// </summary>
    public void AddKillupAttackBonusBuff(string monsterId, float ratio, string inSkillID)
    {
        Buff buff = new Buff(inSkillID);
        buff.mRemainingTurnDuration = 10;
        buff.buffType = "KillupAttackBonus";
        buff.mbPercentage = true;
        buff.mbAttackUse = false;
        buff.mbPercentage = true;
        buff.mIsIndefinitePeriod = true;
        buff.mIsHideStateIcon = true;
        buff.mMonsterId = monsterId;
        buff.mKillupAttackBonus = ratio;
        this.buffs.Add(buff);
    }

    /// <summary>
    /// Chooses this turn's command for every actor in four passes. First it picks attack and skill
    /// targets from an attack simulation. Next it simulates each actor's skill and keeps the ones
    /// that beat the baseline. Then it reserves skills greedily from best to worst, under rules
    /// against doubling up. Last, it reserves attacks for everyone left. Clearing the queues and
    /// attackers first lets MakeActionOrderList rebuild them.
    /// </summary>
    public void PlanTurnActionsForActors()
    {
        // Always true here, so a buff repeated on an already covered target always rejects the
        // candidate.
        bool rejectsRepeatedBuff = true;
        this.actionOrder.Clear();
        this.skillOrder.Clear();
        this.attackers.Clear();
        PvPTeam targetTeam = PvPLabyrinth.GetInstance().targetTeam;
        List<PvPBattleSimulator> skillCandidates = new List<PvPBattleSimulator>();
        // Baseline worth with no skills used; a skill becomes a candidate only when its simulation
        // beats this value.
        PvPBattleSimulator baselineSimulator = new PvPBattleSimulator(this, targetTeam);
        baselineSimulator.ComputeWorthOfAttacing();
        // Supplies each actor's simulated attack target and whether it survives. Actors with no
        // entry in it are skipped in the first and last passes.
        PvPBattleSimulator attackSimulator = new PvPBattleSimulator(this, targetTeam);
        attackSimulator.MakeAIActorsToAttack(true);
        List<PvPActor> livePvPActors = this.GetLivePvPActors();
        using (List<PvPActor>.Enumerator enumerator = this.actors.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                PvPActor actor = enumerator.Current;
                PvPSimulatedActor aIActor = attackSimulator.GetAIActor(actor);
                if (aIActor != null)
                {
                    if (!aIActor.IsDead())
                    {
                        // Looks first for a confusion buff with sanity below 1 and falls back to
                        // one with sanity 1 or more, so a sub-1 buff decides the roll when both
                        // exist.
                        Buff buff = actor.FindBuffOfType("GBBuffConfuse", (Buff a) => a.confuseSanity < 1f);
                        if (buff == null)
                        {
                            buff = actor.FindBuffOfType("GBBuffConfuse", (Buff a) => a.confuseSanity >= 1f);
                        }
                        if (buff != null)
                        {
                            // A roll at or above sanity sends the attack to a random live member
                            // of this team. With sanity 0.7, that happens about 30% of the time.
                            if (UnityEngine.Random.value >= buff.confuseSanity)
                            {
                                aIActor.target = livePvPActors[UnityEngine.Random.Range(0, livePvPActors.Count)];
                            }
                            // Confused actors get no skill target in this pass.
                            actor.attackTarget = aIActor.target;
                        }
                        else
                        {
                            actor.attackTarget = aIActor.target;
                            // When the skill can be aimed at the attack target, it is aimed there,
                            // or, for StatusDown and Snooze, at the healthiest member of that
                            // target's team. Otherwise the skill targets the actor itself.
                            if (actor.DoseMatchToMySkillTarget(actor.attackTarget))
                            {
                                List<PvPActor> targetTeamMembers = actor.attackTarget.myTeam.GetLivePvPActors();
                                PvPActor strongestMember = null;
                                foreach (PvPActor item in targetTeamMembers)
                                {
                                    if (strongestMember == null)
                                    {
                                        strongestMember = item;
                                    }
                                    if (strongestMember.numberInTeam != item.numberInTeam)
                                    {
                                        // A member takes over only when both its health and its
                                        // health ratio exceed the current pick's. With the first
                                        // member at 80 of 100, a member at 90 of 200 does not
                                        // replace it.
                                        if (strongestMember.health < item.health && strongestMember.health / strongestMember.maxHealth < item.health / item.maxHealth)
                                        {
                                            strongestMember = item;
                                        }
                                    }
                                }
                                switch (actor.activeSkillData.skillType_)
                                {
                                    case PvPActiveSkillType.StatusDown:
                                    case PvPActiveSkillType.Snooze:
                                        actor.SetSkillTarget(strongestMember);
                                        break;
                                    default:
                                        actor.SetSkillTarget(actor.attackTarget);
                                        break;
                                }
                            }
                            else
                            {
                                actor.SetSkillTarget(actor);
                            }
                        }
                    }
                }
            }
        }
        // Skills are chosen automatically only for the opponent or when auto-turn is on. Otherwise
        // skillCandidates stays empty and only the attack pass below reserves commands.
        if (this.teamId == PvPTeamId.OpponentTeamId || PvpInGameUIController.GetInstance().isAutoTurnEnabled)
        {
            // Each eligible actor gets its own fresh simulator, so one actor's simulated skill
            // does not affect another actor's worth.
            using (List<PvPActor>.Enumerator enumerator2 = this.actors.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    PvPActor actor = enumerator2.Current;
                    if (!actor.IsDead() && !actor.IsConfused())
                    {
                        PvPBattleSimulator skillSimulator = new PvPBattleSimulator(this, targetTeam);
                        skillSimulator.ComputeWorthOfSkill(actor, skillSimulator.GetAIActor(actor.skillTarget));
                        // Only skills strictly better than the baseline become candidates; a tie
                        // is dropped.
                        if (skillSimulator.simulatedWorthOfSkill > baselineSimulator.simulatedWorthOfSkill)
                        {
                            skillCandidates.Add(skillSimulator);
                        }
                    }
                }
            }
        }
        // skillCandidates is sorted so the highest simulated worth comes first. The integer subtraction
        // assumes worth values too small to overflow.
        skillCandidates.Sort((PvPBattleSimulator a, PvPBattleSimulator b) => b.simulatedWorthOfSkill - a.simulatedWorthOfSkill);
        List<string> reservedSkillIDs = new List<string>();
        Dictionary<string, List<string>> buffTargetSlots = new Dictionary<string, List<string>>();
        List<PvPActiveSkillType> reservedSkillTypes = new List<PvPActiveSkillType>();
        int reservedSkillCount = 0;
        // Counts the live actors able to act; the AttackUp rule below compares this count against
        // the reservations made so far.
        int actingActorCount = 0;
        using (List<PvPActor>.Enumerator enumerator3 = livePvPActors.GetEnumerator())
        {
            while (enumerator3.MoveNext())
            {
                PvPActor liveActor = enumerator3.Current;
                if (liveActor.CanExecuteAction())
                {
                    actingActorCount++;
                }
            }
        }
        foreach (PvPBattleSimulator candidate in skillCandidates)
        {
            Debug.Log(candidate.simulatedWorthOfSkill);
        }
        while (skillCandidates.Count > 0)
        {
            PvPBattleSimulator bestCandidate = skillCandidates[0];
            skillCandidates.RemoveAt(0);
            PvPActor evaluatedActor = bestCandidate.EvaluatedActor;
            // The first candidate whose actor cannot use its skill ends the whole pass, so later,
            // lower-worth candidates are never considered.
            if (evaluatedActor.canUseSkill)
            {
                List<PvPActor> teammates = evaluatedActor.myTeam.GetLivePvPActors();
                bool isRejected = false;
                bool targetTaken = false;
                bool retargeted;
                // Moves the skill target along the team until it lands on one that is free for
                // this skill type, or until no target is left. A target is taken when a teammate
                // planning the same skill type already aims at it, or, depending on the type, when
                // it already carries the buff this skill gives.
                do
                {
                    retargeted = false;
                    targetTaken = false;
                    if (!(evaluatedActor.skillTarget == null))
                    {
                        using (List<PvPActor>.Enumerator enumerator5 = teammates.GetEnumerator())
                        {
                            while (enumerator5.MoveNext())
                            {
                                PvPActor teammate = enumerator5.Current;
                                if (teammate.willUseSkill)
                                {
                                    if (teammate.activeSkillData.skillType_ == evaluatedActor.activeSkillData.skillType_)
                                    {
                                        if (teammate.skillTarget == evaluatedActor.skillTarget)
                                        {
                                            targetTaken = true;
                                        }
                                    }
                                }
                            }
                        }
                        switch (evaluatedActor.activeSkillData.skillType_)
                        {
                            case PvPActiveSkillType.StatusDown:
                                {
                                    Buff buffByType = evaluatedActor.skillTarget.GetBuffByType("GBBuffHeal");
                                    // For StatusDown, a target already under a GBBuffHeal with
                                    // negative mHealthAdd also counts as taken.
                                    if (buffByType != null && buffByType.mHealthAdd < 0f)
                                    {
                                        targetTaken = true;
                                    }
                                    if (!targetTaken)
                                    {
                                        if (!string.IsNullOrEmpty(evaluatedActor.activeSkillData.buff_))
                                        {
                                            if (evaluatedActor.skillTarget.GetBuffByType(evaluatedActor.activeSkillData.buff_) != null)
                                            {
                                                targetTaken = true;
                                            }
                                        }
                                    }
                                    break;
                                }
                            case PvPActiveSkillType.AttackUp:
                                // Rejects AttackUp when, after this reservation, fewer than two
                                // thirds of the live actors, rounded down, would still be free to
                                // act. With 4 live actors that can all act, the limit is 8 / 3 =
                                // 2: the first reservation leaves 4 - 1 = 3 and passes, but with
                                // two already reserved, 4 - 3 = 1 fails.
                                if (actingActorCount - (reservedSkillCount + 1) < livePvPActors.Count * 2 / 3)
                                {
                                    isRejected = true;
                                }
                                if (!targetTaken)
                                {
                                    if (!string.IsNullOrEmpty(evaluatedActor.activeSkillData.buff_))
                                    {
                                        if (evaluatedActor.skillTarget.GetBuffByType(evaluatedActor.activeSkillData.buff_) != null)
                                        {
                                            targetTaken = true;
                                        }
                                    }
                                }
                                break;
                            case PvPActiveSkillType.DefenceUp:
                            case PvPActiveSkillType.MeatShield:
                            case PvPActiveSkillType.Status:
                            case PvPActiveSkillType.Invisible:
                            case PvPActiveSkillType.Snooze:
                                if (!targetTaken)
                                {
                                    if (!string.IsNullOrEmpty(evaluatedActor.activeSkillData.buff_))
                                    {
                                        if (evaluatedActor.skillTarget.GetBuffByType(evaluatedActor.activeSkillData.buff_) != null)
                                        {
                                            targetTaken = true;
                                        }
                                    }
                                }
                                break;
                        }
                        // Asks the target's team for another live member and loops again. A
                        // continue inside a do-while jumps to the loop condition, so a null target
                        // ends the search.
                        if (targetTaken)
                        {
                            evaluatedActor.SetSkillTarget(evaluatedActor.skillTarget.GetAnotherLiveTeamMember());
                            targetTaken = false;
                            retargeted = true;
                        }
                        continue;
                    }
                }
                while (retargeted && evaluatedActor.skillTarget != null);
                // Limits per skill type across the turn. Only one AttackUp is reserved per turn.
                // AttackUp, DefenceUp and Invisible are refused when HasBuffWithID reports a match
                // between the skills listed in Lua for that type and the skill IDs already
                // reserved.
                switch (evaluatedActor.activeSkillData.skillType_)
                {
                    case PvPActiveSkillType.AttackUp:
                        isRejected |= reservedSkillTypes.Contains(evaluatedActor.activeSkillData.skillType_);
                        isRejected |= PLLuaManager.GetInstance().HasBuffWithID(PLLuaManager.GetInstance().GetStringValue("attackEnhanceSkills", string.Empty), reservedSkillIDs);
                        break;
                    case PvPActiveSkillType.DefenceUp:
                        isRejected |= PLLuaManager.GetInstance().HasBuffWithID(PLLuaManager.GetInstance().GetStringValue("defenceEnhanceSkills", string.Empty), reservedSkillIDs);
                        break;
                    case PvPActiveSkillType.Invisible:
                        isRejected |= PLLuaManager.GetInstance().HasBuffWithID(PLLuaManager.GetInstance().GetStringValue("transparentSkills", string.Empty), reservedSkillIDs);
                        break;
                }
                // If this buff was already reserved this turn, a skill with range above 1 is
                // refused outright, while a single-target skill is refused only when it would hit
                // the same slot again.
                if (!string.IsNullOrEmpty(evaluatedActor.activeSkillData.buff_) && buffTargetSlots.ContainsKey(evaluatedActor.activeSkillData.buff_) && evaluatedActor.skillTarget != null)
                {
                    if (evaluatedActor.activeSkillData.range_ > 1)
                    {
                        isRejected |= rejectsRepeatedBuff;
                    }
                    else if (buffTargetSlots[evaluatedActor.activeSkillData.buff_].Contains(evaluatedActor.skillTarget.numberInTeam.ToString()))
                    {
                        isRejected |= rejectsRepeatedBuff;
                    }
                }
                // A candidate that was rejected, has no target left, or belongs to an actor that
                // cannot act is skipped, and falls back to an attack in the last pass.
                if (isRejected || evaluatedActor.skillTarget == null || !evaluatedActor.CanExecuteAction())
                {
                    continue;
                }
                reservedSkillCount++;
                PvPSimulatedActor aIActor2 = attackSimulator.GetAIActor(evaluatedActor);
                evaluatedActor.ReserveActionToUseSkill((evaluatedActor.skillTarget != null) ? evaluatedActor.skillTarget : aIActor2.target, 0, null);
                reservedSkillIDs.Add(evaluatedActor.activeSkillID);
                reservedSkillTypes.Add(evaluatedActor.activeSkillData.skillType_);
                if (!string.IsNullOrEmpty(evaluatedActor.activeSkillData.buff_))
                {
                    if (!buffTargetSlots.ContainsKey(evaluatedActor.activeSkillData.buff_))
                    {
                        buffTargetSlots.Add(evaluatedActor.activeSkillData.buff_, new List<string>());
                    }
                    // Slots are recorded per buff id as numberInTeam strings, which the repeat
                    // check above compares against.
                    buffTargetSlots[evaluatedActor.activeSkillData.buff_].Add(evaluatedActor.skillTarget.numberInTeam.ToString());
                }
            }
            else
            {
                break;
            }
        }
        // Every actor alive in the attack simulation that is not set to use a skill now reserves
        // an attack on its simulated target. This includes confused actors and refused skill
        // candidates.
        using (List<PvPActor>.Enumerator enumerator6 = this.actors.GetEnumerator())
        {
            while (enumerator6.MoveNext())
            {
                PvPActor actor = enumerator6.Current;
                PvPSimulatedActor aIActor3 = attackSimulator.GetAIActor(actor);
                if (aIActor3 != null)
                {
                    if (!aIActor3.IsDead())
                    {
                        if (!actor.willUseSkill)
                        {
                            actor.ReserveActionToAttack(aIActor3.target, 0, null);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Appends each live actor to actionOrder when its reserved command is Attack, and to
    /// skillOrder otherwise, in slot order, registering attackers for IsAttacking. It does not
    /// clear the lists, so it belongs after PlanTurnActionsForActors or another clear.
    /// </summary>
    public void MakeActionOrderList()
    {
        foreach (PvPActor pvPActor in this.actors)
        {
            if (!pvPActor.IsDead())
            {
                if (pvPActor.reservedActionCommand == PvPActionSelectorContoller.ActionCommand.Attack)
                {
                    this.actionOrder.Add(pvPActor);
                    this.AddAttacker(pvPActor);
                }
                else
                {
                    this.skillOrder.Add(pvPActor);
                }
            }
        }
    }

    /// <summary>
    /// Shows the selector of each live, unconfused actor, with a stagger that grows by 0.05 per
    /// shown actor, and returns the total. Three shown actors start at 0, 0.05 and 0.1, the method
    /// returns 0.15, and endDelegate runs after that delay.
    /// </summary>
    public float ShowActionSelector(Action endDelegate = null)
    {
        float delay = 0f;
        float delayStep = 0.05f;
        foreach (PvPActor pvPActor in this.actors)
        {
            if (!pvPActor.IsDead() && !pvPActor.IsConfused())
            {
                pvPActor.ShowActionSelector(delay);
                delay += delayStep;
            }
        }
        if (endDelegate != null)
        {
            ABGActionDelay.Action(delay).Play(delegate
            {
                endDelegate();
            });
        }
        return delay;
    }

    public void ShowAllActionSelectors(Action endDelegate = null)
    {
        this.ShowAllActionSelectors(PvPActionSelectorContoller.ActionCommand.None, endDelegate);
    }

    /// <summary>
    /// Plays one staggered show per operational actor, with actor i starting after i times
    /// showingActionSelectorInterval. A command of None shows each actor with its own reserved
    /// command instead.
    /// </summary>
    public void ShowAllActionSelectors(PvPActionSelectorContoller.ActionCommand command = PvPActionSelectorContoller.ActionCommand.None, Action endDelegate = null)
    {
        ABGActionSet set = ABGActionSet.Action(new List<ABGAction>().ToArray());
        List<PvPActor> operationalPvPActors = this.GetOperationalPvPActors();
        // With no actor to show, endDelegate runs at once and the empty set still plays.
        if (operationalPvPActors.Count == 0)
        {
            if (endDelegate != null)
            {
                endDelegate();
            }
        }
        else
        {
            for (int i = 0; i < operationalPvPActors.Count; i++)
            {
                PvPActor pvpActor = operationalPvPActors[i];
                // pvpActor, isLast and tempCommand are declared inside the loop, so each closure
                // keeps its own values. endDelegate fires from the show callback of the last actor
                // in order, which is the one started last.
                bool isLast = i == operationalPvPActors.Count - 1;
                PvPActionSelectorContoller.ActionCommand tempCommand = (command != PvPActionSelectorContoller.ActionCommand.None) ? command : pvpActor.reservedActionCommand;
                set.AddAction(new ABGAction[]
                {
                    ABGActionSequential.Action(new ABGAction[]
                    {
                        ABGActionDelay.Action((float)i * this.showingActionSelectorInterval),
                        ABGActionMethod.Action(delegate
                        {
                            pvpActor.ShowActionSelector(tempCommand, 0f, delegate
                            {
                                if (isLast && endDelegate != null)
                                {
                                    endDelegate();
                                }
                            });
                        })
                    })
                });
            }
        }
        set.Play(null);
    }

    public void HideActionSelector()
    {
        foreach (PvPActor pvPActor in this.actors)
        {
            if (!pvPActor.IsDead())
            {
                pvPActor.HideActionSelector(null);
            }
        }
    }

    /// <summary>
    /// Mirrors ShowAllActionSelectors for hiding. didFinishDelegate is tied to the last operational
    /// actor's hide callback and is called at once when there is no operational actor.
    /// </summary>
    public void HideAllActionSelectors(Action didFinishDelegate = null)
    {
        ABGActionSet aBGActionSet = ABGActionSet.Action(new ABGAction[0]);
        List<PvPActor> operationalPvPActors = this.GetOperationalPvPActors();
        if (operationalPvPActors.Count == 0)
        {
            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        }
        else
        {
            for (int i = 0; i < operationalPvPActors.Count; i++)
            {
                PvPActor pvpActor = operationalPvPActors[i];
                bool isLast = i == operationalPvPActors.Count - 1;
                aBGActionSet.AddAction(new ABGAction[]
                {
                    ABGActionSequential.Action(new ABGAction[]
                    {
                        ABGActionDelay.Action((float)i * this.hidingActionSelectorInterval),
                        ABGActionMethod.Action(delegate
                        {
                            pvpActor.HideActionSelector(delegate
                            {
                                if (isLast && didFinishDelegate != null)
                                {
                                    didFinishDelegate();
                                }
                            });
                        })
                    })
                });
            }
        }
        aBGActionSet.Play(null);
    }

    /// <summary>
    /// Walks the actors one by one. Each actor that can take a command is highlighted and marked as
    /// reserved, and after its highlight plus waitDuration the method calls itself with isReset
    /// false to move on. isReset true restarts from the first slot. When no actor remains, it
    /// removes the highlight from the last one, resets the index and calls didFinishDelegate.
    /// </summary>
    public float AutoActionSelector(bool isReset, float waitDuration = 0f, Action didFinishDelegate = null)
    {
        if (isReset)
        {
            this.selectingActorIndex = -1;
        }
        int previousIndex = this.selectingActorIndex;
        for (;;)
        {
            this.selectingActorIndex++;
            // Stops at the end of the list or at the next live, unconfused actor that can act;
            // skipped actors get no highlight.
            if (this.selectingActorIndex >= this.actors.Count)
            {
                break;
            }
            if (!this.actors[this.selectingActorIndex].IsDead() && !this.actors[this.selectingActorIndex].IsConfused() && this.actors[this.selectingActorIndex].CanExecuteAction())
            {
                break;
            }
        }
        if (this.selectingActorIndex < this.actors.Count)
        {
            PvPActor actor = this.actors[this.selectingActorIndex];
            actor.hasCommandReserved = true;
            actor.HilightActionSelector(true, 2, delegate
            {
                // Stored so that CancelActionSelector can stop the wait before the next step
                // starts.
                this.autoSelectAnim = ABGActionDelay.Action(waitDuration).Play(delegate
                {
                    this.autoSelectAnim = null;
                    this.AutoActionSelector(false, waitDuration, didFinishDelegate);
                });
            }, true, true);
        }
        else
        {
            // previousIndex is range-checked because it is -1 right after a reset.
            if (previousIndex >= 0 && previousIndex <= this.actors.Count - 1)
            {
                this.actors[previousIndex].HilightActionSelector(false, 0, null, false, true);
            }
            this.selectingActorIndex = -1;
            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        }
        // Returns half a second per actor, whether or not each actor is eligible: 4 actors give 2.
        return (float)this.actors.Count * 0.5f;
    }

    /// <summary>
    /// Stops a pending wait and the current actor's animation, then sets the index to -1, so a
    /// later call without reset starts from slot 0.
    /// </summary>
    public void CancelActionSelector()
    {
        if (this.autoSelectAnim != null)
        {
            this.autoSelectAnim.Stop();
            this.autoSelectAnim = null;
        }
        if (this.selectingActorIndex >= 0)
        {
            this.actors[this.selectingActorIndex].StopSelectAnimation();
            this.selectingActorIndex = -1;
        }
    }

    /// <summary>
    /// Spawns numCreate fogs at the target actor, tweens each one over a second to a random spot
    /// above the team, and adds it to fogList. The spot's x is an integer from -300 up to 299, and
    /// one random depth sets both y and z: a depth of 20 gives (x, 60, -30).
    /// </summary>
    public void CreateFog(PvPActor target, int numCreate)
    {
        while (numCreate > 0)
        {
            GameObject fog = UnityEngine.Object.Instantiate(PvPLabyrinth.GetInstance().fogPrefab) as GameObject;
            fog.transform.parent = base.transform;
            fog.transform.localPosition = Vector3.zero;
            fog.transform.localScale = PvPLabyrinth.GetInstance().fogPrefab.transform.localScale;
            float x = (float)UnityEngine.Random.Range(-300, 300);
            float depth = UnityEngine.Random.Range(70f, -10f);
            Vector3 localPosition = new Vector3(x, depth + 40f, depth - 50f);
            fog.transform.localPosition = target.transform.localPosition;
            float duration = 1f;
            ABGActionSet.Action(new ABGAction[]
            {
                ABGActioniTween.Action(fog, "MoveTo", new object[]
                {
                    "time",
                    duration,
                    "position",
                    localPosition,
                    "islocal",
                    true,
                    "easetype",
                    iTween.EaseType.easeOutQuint
                })
            }).Play(null);
            this.fogList.Add(fog);
            numCreate--;
        }
    }

    /// <summary>
    /// Uses the world position of recoveryPosition.
    /// </summary>
    public float RecoveryFog(PvPTeam enemyTeam, GameObject recoveryPosition)
    {
        return this.RecoveryFog(enemyTeam, recoveryPosition.transform.position);
    }

    /// <summary>
    /// Drains the enemy team's fogList, not this team's. Each fog gets a recovery effect toward
    /// endPos with a delay that grows by recoveryFogDelta, then its particles stop and it is
    /// destroyed once its particle duration has passed. With the defaults and three fogs, the
    /// delays are 0.4, 0.5 and 0.6, and the method returns 0.7.
    /// </summary>
    public float RecoveryFog(PvPTeam enemyTeam, Vector3 endPos)
    {
        float delay = this.recoveryFogDuration;
        while (enemyTeam.fogList.Count != 0)
        {
            GameObject fog = enemyTeam.fogList[0];
            Vector3 position = fog.transform.position;
            PvPAttackController.GetInstance().RecoveryFogEffect(position, endPos, delay, null);
            enemyTeam.fogList.Remove(fog);
            float duration = fog.gameObject.particleSystem.duration;
            fog.gameObject.particleSystem.Stop();
            UnityEngine.Object.DestroyObject(fog, duration);
            delay += this.recoveryFogDelta;
        }
        return delay;
    }

    /// <summary>
    /// Splits the 600-unit field into equal slots starting at -300 and centres each actor in its
    /// slot, with odd indices in the front row. With four actors, each slot is 150 wide, the
    /// centres fall at -225, -75, 75 and 225, and slots 1 and 3 sit forward. With no actors the
    /// loop does not run.
    /// </summary>
    public void AdjustMonsterPosition()
    {
        float slotWidth = 0f;
        slotWidth = 1f / (float)this.actors.Count * 600f;
        float posX = -300f;
        for (int i = 0; i < this.actors.Count; i++)
        {
            float size = slotWidth;
            this.SetPosition(i, posX, size, (i & 1) != 0);
            posX += size;
        }
    }

    /// <summary>
    /// Forward actors sit at y and z 0, the others at 50. The result also becomes defaultPosition,
    /// and the indicator in the same slot, if there is one, moves to the same x and y at z -100.
    /// </summary>
    private void SetPosition(int index, float posX, float size, bool isForward)
    {
        Vector3 localPosition = this.actors[index].transform.localPosition;
        localPosition.x = posX + size / 2f;
        if (isForward)
        {
            localPosition.y = 0f;
            localPosition.z = 0f;
        }
        else
        {
            localPosition.y = 50f;
            localPosition.z = 50f;
        }
        this.actors[index].transform.localPosition = localPosition;
        this.actors[index].defaultPosition = default(Vector3) + localPosition;
        localPosition.y = (float)((!isForward) ? 50 : 0);
        localPosition.z = -100f;
        // The bounds check covers teams whose indicators were never created.
        if (index >= 0 && index <= this.indicatorList.Count - 1)
        {
            this.indicatorList[index].transform.localPosition = localPosition;
        }
    }

    /// <summary>
    /// Ignores a slot that is already registered and any actor that cannot act, so attackers holds
    /// only actors able to attack.
    /// </summary>
    public void AddAttacker(PvPActor attacker)
    {
        if (!this.attackers.ContainsKey(attacker.numberInTeam))
        {
            if (attacker.CanExecuteAction())
            {
                this.attackers.Add(attacker.numberInTeam, attacker);
            }
        }
    }

    public void RemoveAttacker(PvPActor attacker)
    {
        if (this.attackers.ContainsKey(attacker.numberInTeam))
        {
            this.attackers.Remove(attacker.numberInTeam);
        }
    }

    /// <summary>
    /// Needs at least one registered attacker and at least one queued attack; if either is empty,
    /// the result is false.
    /// </summary>
    public bool IsAttacking()
    {
        return this.attackers.Count >= 1 && this.actionOrder.Count >= 1;
    }

    /// <summary>
    /// Unlike RecoveryFog, destroys this team's own fogs with no effect, each after 0.1 seconds.
    /// </summary>
    public void RemoveAllFogs()
    {
        while (this.fogList.Count != 0)
        {
            GameObject fog = this.fogList[0];
            this.fogList.Remove(fog);
            UnityEngine.Object.DestroyObject(fog, 0.1f);
        }
    }

    /// <summary>
    /// Adds value fog units to this team's store. The amount is first scaled down for actors whose
    /// skill charge is disabled, then fog-recovery healing is applied, and the store is clamped to
    /// maxSkillPoints converted to fog units. With animated true, the UI counts up one unit at a
    /// time; otherwise the UI is set directly.
    /// </summary>
    public void CollectFogs(int value, bool animated = true)
    {
        List<PvPActor> livePvPActors = this.GetLivePvPActors();
        int disabledCount = 0;
        foreach (PvPActor actor in livePvPActors)
        {
            if (actor.HasBuffOfType("GBBuffDisableSkillCharge", null))
            {
                disabledCount++;
            }
        }
        if (disabledCount >= 1)
        {
            // Scales by the share of live actors not disabled, then rounds: 8 fogs with one of
            // three live actors disabled gives 8 * 2/3, about 5.33, which rounds to 5.
            value = Mathf.RoundToInt((float)value * (1f - (float)disabledCount / (float)livePvPActors.Count));
        }
        int healPerFog = 0;
        foreach (PvPActor actor in this.actors)
        {
            if (actor.IsDead())
            {
                continue;
            }
            PassiveSkill passiveSkill = actor.passiveSkill;
            if (passiveSkill != null)
            {
                if (passiveSkill.skillType == PassiveSkillType.FogRecovery)
                {
                    int recoveryValue = ((PSFogRecovery)passiveSkill).mRecoveryValue;
                    // Recovery values below 1 count as 1, and integer division by 5 then drops the
                    // remainder, so 12 adds 2 and anything under 5 adds nothing.
                    recoveryValue = ((recoveryValue >= 1) ? recoveryValue : 1);
                    healPerFog += recoveryValue / 5;
                }
            }
        }
        // Each live actor heals by healPerFog times the fog count; a total of 2 with 5 fogs heals
        // 10.
        if (healPerFog * value > 0)
        {
            foreach (PvPActor actor in this.actors)
            {
                if (!actor.IsDead())
                {
                    actor.AddHealth(healPerFog * value, false, Element.None, true, 0, null, false, false, true, null);
                }
            }
        }
        // Stopping the previous count-up keeps two sequences from writing the UI at the same time.
        if (this.collectingFogAnimation != null)
        {
            this.collectingFogAnimation.Stop();
        }
        // Captured before the add, so the count-up starts from the old total.
        float previousSkillPoints = this.internalSkillPoints;
        this.internalSkillPoints += (float)value;
        // The cap is in fog units: maxSkillPoints 10 with a cost of 3 caps the store at 30.
        if (this.internalSkillPoints > PvPTeam.maxSkillPoints * (float)PvPTeam.fogCostPerSkillPoint)
        {
            this.internalSkillPoints = PvPTeam.maxSkillPoints * (float)PvPTeam.fogCostPerSkillPoint;
        }
        if (animated)
        {
            this.collectingFogAnimation = ABGActionSequential.Action(new ABGAction[]
            {
                ABGActionDelay.Action(this.recoveryFogDuration)
            });
            for (int i = 1; i <= value; i++)
            {
                // Shown value for step i, in fog units: the old store plus i, less the fog cost of
                // planned skills. With 4 stored, 3 collected and 1 planned point at cost 3, the
                // steps show 2, 3 and 4.
                float points = previousSkillPoints + (float)i - this.useSkillPoints * (float)PvPTeam.fogCostPerSkillPoint;
                this.collectingFogAnimation.AddAction(new ABGAction[]
                {
                    ABGActionMethod.Action(delegate
                    {
                        // points is declared inside the loop, so each delegate shows its own
                        // step's value.
                        PvpInGameUIController.GetInstance().SetSkillPoints(this.teamId, points, true);
                    }),
                    ABGActionDelay.Action(this.collectingFogInterval)
                });
            }
            this.collectingFogAnimation.Play(null);
        }
        else
        {
            this.UpdateSkillPoints(false);
        }
    }

    /// <summary>
    /// Shows the store in fog units, less the cost of planned skills, or of reserved skills only
    /// when reservedOnly is true, then refreshes every actor's selector. Without a UI controller it
    /// returns before touching the actors.
    /// </summary>
    public void UpdateSkillPoints(bool reservedOnly = false)
    {
        if (PvpInGameUIController.GetInstance() == null)
        {
            return;
        }
        float skillPoints = this.internalSkillPoints - (reservedOnly ? this.reservedSkillPoints : this.useSkillPoints) * (float)PvPTeam.fogCostPerSkillPoint;
        PvpInGameUIController.GetInstance().SetSkillPoints(this.teamId, skillPoints, false);
        foreach (PvPActor pvPActor in this.actors)
        {
            pvPActor.UpdateActionSelector();
        }
    }

    /// <summary>
    /// Collects the members within range - 1 slots of number on each side, clamped to the team.
    /// Range 1 gives only that slot, and number 0 with range 2 on four actors gives slots 0 and 1.
    /// Dead actors are left out unless includeDeadActors is set.
    /// </summary>
    public List<PvPActor> GetTeamMemberInRange(int number, int range, bool includeDeadActors = false, PvPBuffState exceptBuff = PvPBuffState.None)
    {
        List<PvPActor> members = new List<PvPActor>();
        int reach = range - 1;
        int lastIndex = this.GetActors().Count - 1;
        int first = Mathf.Clamp(number - reach, 0, lastIndex);
        int last = Mathf.Clamp(number + reach, 0, lastIndex);
        for (int i = first; i <= last; i++)
        {
            PvPActor pvPActor = this.GetPvPActor(i);
            bool isExcluded = false;
            if (exceptBuff != PvPBuffState.None)
            {
                foreach (Buff buff in pvPActor.buffs)
                {
                    // Only the StatusDown exclusion is applied: an actor with a GBBuffHeal of
                    // negative mHealthAdd is dropped. Any other exceptBuff value excludes nobody.
                    if (exceptBuff != PvPBuffState.StatusDown)
                    {
                        continue;
                    }
                    if (buff.buffType == "GBBuffHeal" && buff.mHealthAdd < 0f)
                    {
                        isExcluded = true;
                    }
                }
            }
            if (!pvPActor.IsDead() || includeDeadActors)
            {
                if (!isExcluded)
                {
                    members.Add(pvPActor);
                }
            }
        }
        return members;
    }

    /// <summary>
    /// Fills dead slots with spare monsters after delay. The return value is computed at once and
    /// tells whether at least one refill was scheduled, using the smaller of the dead slot count
    /// and the spare count.
    /// </summary>
    public bool RefillWithSpareMonsters(float delay = 0f, Action didFinishDelegate = null)
    {
        Profile currentProfile = ProfileManager.GetInstance().currentProfile;
        int refillCount = Mathf.Min(this.actors.Count - this.GetLivePvPActors().Count, this.spareMonsters.Count);
        if (refillCount >= 1)
        {
            ABGActionDelay.Action(delay).Play(delegate
            {
                // Shared with each image-load callback, which compares its load count with this
                // list's size to know when every new actor is ready.
                List<PvPActor> refilledActors = new List<PvPActor>();
                int loadedMonsterTextureCount = 0;
                for (int i = 0; i < this.actors.Count; i++)
                {
                    // Stops early when the spares run out, so any further dead slots stay dead.
                    if (this.spareMonsters.Count < 1)
                    {
                        break;
                    }
                    PvPActor pvPActor = this.actors[i];
                    if (!pvPActor.IsDead())
                    {
                        continue;
                    }
                    MonsterJSON monster = this.spareMonsters[0];
                    this.spareMonsters.RemoveAt(0);
                    // The UI's spare list is shifted in step with spareMonsters by removing its
                    // front entry too.
                    PvpInGameUIController.GetInstance().RemoveSpareMonsterAtIndex(this.teamId, 0);
                    PvPActor newActor = this.CreateActorObject(pvPActor.numberInTeam, true);
                    refilledActors.Add(newActor);
                    // Each loaded image hides its actor and makes its texture nearly transparent.
                    // When the count reaches the number of refilled actors, the appear animation
                    // runs for all of them together and then calls didFinishDelegate.
                    Action<GameObject> didFinishLoadingImage = delegate(GameObject obj)
                    {
                        UITextureWithURL loadedMonsterTexture = obj.GetComponent<PvPActor>().loadedMonsterTexture;
                        loadedMonsterTexture.color = new Color(1f, 1f, 1f, 0.001f);
                        loadedMonsterTexture.beginLoadingOnAwake = false;
                        obj.SetActive(false);
                        loadedMonsterTextureCount++;
                        if (loadedMonsterTextureCount == refilledActors.Count)
                        {
                            ABGAction aBGAction = this.CreateMonsterAppearAnimation(refilledActors);
                            aBGAction.Play(didFinishDelegate);
                        }
                    };
                    // A player spare is looked up by id in the profile, while an opponent spare is
                    // used as stored.
                    if (this.teamId == PvPTeamId.PlayerTeamId)
                    {
                        newActor.InitPlayer(currentProfile.GetMonsterDataForUID(monster.id), base.gameObject, didFinishLoadingImage);
                    }
                    else if (this.teamId == PvPTeamId.OpponentTeamId)
                    {
                        newActor.InitOpponent(monster, base.gameObject, didFinishLoadingImage);
                    }
                    // Near-zero alpha keeps the new actor unseen until the appear animation fades
                    // it from 0.001 to 1.
                    GameUIUtility.SetAlphaRecursively(newActor.gameObject, 0.001f);
                }
                // Only the new actors receive the stadium buff; surviving actors keep theirs.
                this.InitPassiveSkillAndStaduimBuff(refilledActors);
            });
        }
        return refillCount >= 1;
    }

    /// <summary>
    /// Groups one appear sequence per actor, each offset by its index times monsterAppearInterval;
    /// with the default 0.05, the third actor starts at 0.1.
    /// </summary>
    private ABGActionSet CreateMonsterAppearAnimation(List<PvPActor> actors)
    {
        ABGActionSet set = ABGActionSet.Action(new List<ABGAction>().ToArray());
        for (int i = 0; i < actors.Count; i++)
        {
            set.AddAction(new ABGAction[]
            {
                this.CreateMonsterAppearAnimation(actors[i], (float)i * this.monsterAppearInterval)
            });
        }
        return set;
    }

    /// <summary>
    /// Waits delay and activates the actor. It then spawns the appear effect as the actor's child,
    /// playing the sound if an AudioManager exists, and waits monsterAppearDelay. Finally it fades
    /// alpha from 0.001 to 1 while bouncing the scale to one, both over monsterAppearDuration.
    /// </summary>
    private ABGAction CreateMonsterAppearAnimation(PvPActor actor, float delay = 0f)
    {
        return ABGActionSequential.Action(new ABGAction[]
        {
            ABGActionDelay.Action(delay),
            ABGActionActivate.Action(actor.gameObject, true),
            ABGActionMethod.Action(delegate
            {
                SsSprite ssSprite = UnityEngine.Object.Instantiate(this.monsterAppearEffectPrefab) as SsSprite;
                ssSprite.transform.parent = actor.transform;
                ssSprite.transform.localScale = this.monsterAppearEffectPrefab.transform.localScale;
                ssSprite.transform.localPosition = this.monsterAppearEffectOffset;
                ssSprite.gameObject.AddComponent<SpriteAnimationLoop>();
                if (AudioManager.GetInstance() != null)
                {
                    AudioManager.GetInstance().PlaySE(this.monsterAppearEffectSound, 1f, 1f, 0f, 0f);
                }
            }),
            ABGActionDelay.Action(this.monsterAppearDelay),
            ABGActionSet.Action(new ABGAction[]
            {
                ABGActionNGUITweenColorAlphaRecursive.Action(actor.gameObject, this.monsterAppearDuration, 0.001f, 1f),
                ABGActioniTween.Action(actor.gameObject, "ScaleTo", new object[]
                {
                    "time",
                    this.monsterAppearDuration,
                    "scale",
                    Vector3.one,
                    "islocal",
                    true,
                    "easetype",
                    iTween.EaseType.easeOutBounce
                })
            })
        });
    }
}

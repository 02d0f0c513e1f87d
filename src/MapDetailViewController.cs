/*
 * Drives the screen shown before entering a labyrinth or a PvP match. It picks the normal or PvP
 * monster deck from PvpDataMngr's IsPvp flag, fills it with monster UIDs from the current profile,
 * and switches buttons and opponent panels to match the mode. The deck reports each card it builds
 * to MonsterDeckDidCreateCard, which styles the card; when the card for the last slot arrives, it
 * rebuilds the ability list. Prev/next buttons and horizontal swipes switch decks, and
 * prevShowingStatusIndex carries the status page shown on the old cards over to the new ones.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class MapDetailViewController : GameUIController
{
    /// <summary>
    /// Several methods cast this to LabyrinthTabUIController to read the selected labyrinth name
    /// and chosenBot, so a controller of another type makes those casts throw.
    /// </summary>
    [SerializeField] private GameUINavigationController navigationUI;
    [SerializeField] private MonsterDeck monsterDeck;
    [SerializeField] private MonsterDeck pvpMonsterDeck;
    [SerializeField] private UIGrid abilityListGrid;
    [SerializeField] private GameObject abilityListItemPrefab;
    [SerializeField] private GameObject pvpAbilityListItemPrefab;
    [SerializeField] private GameObject enterLabyrinthButton;
    [SerializeField] private GameUIButton useSkillBoosterButton;
    [SerializeField] private UILabel skillBoosterCountLabel;
    [SerializeField] private GameObject enterPvpButton;
    [SerializeField] private GameObject editPvpDeckButton;
    [SerializeField] private GameObject VsTicket;
    [SerializeField] private GameObject pvpOpponentInfoContainer;
    [SerializeField] private OpponentInfo pvpPlayerInfo;
    [SerializeField] private OpponentInfo pvpOpponentInfo;


    /// <summary>
    /// Stays -1 until a deck switch records the status index of the first non-null card, and is
    /// then passed to ShowStatus on every newly created card.
    /// </summary>
    private int prevShowingStatusIndex = -1;

	// Use this for initialization
	void Start()
	{
        // Both decks share one set of handlers; each lambda captures its own deck so the handler
        // knows which one fired. GetComponentsInChildren(true) also wires swipe detectors on
        // inactive children.
        monsterDeck.didPressPrevDeckButtonDelegate = () => MonsterDeckDidPressPrevDeckButton(monsterDeck);
        monsterDeck.didPressNextDeckButtonDelegate = () => MonsterDeckDidPressNextDeckButton(monsterDeck);
        foreach (var swipeDetector in monsterDeck.GetComponentsInChildren<GameUISwipeDetector>(true))
        {
            swipeDetector.didDetectDelegate = (delta) => MonsterDeckDidDetectSwipe(monsterDeck, delta);
        }

        pvpMonsterDeck.didPressPrevDeckButtonDelegate = () => MonsterDeckDidPressPrevDeckButton(pvpMonsterDeck);
        pvpMonsterDeck.didPressNextDeckButtonDelegate = () => MonsterDeckDidPressNextDeckButton(pvpMonsterDeck);
        foreach (var swipeDetector in pvpMonsterDeck.GetComponentsInChildren<GameUISwipeDetector>(true))
        {
            swipeDetector.didDetectDelegate = (delta) => MonsterDeckDidDetectSwipe(pvpMonsterDeck, delta);
        }
   }
	
	// Update is called once per frame
	void Update()
	{
	}

    private void ShowPvpButton()
    {
        enterPvpButton.SetActive(true);
        editPvpDeckButton.SetActive(true);
        VsTicket.SetActive(true);
        VsTicket.GetComponent<VsTicket>().SetUp();
    }

    private void HidePvpButton()
    {
        enterPvpButton.SetActive(false);
        editPvpDeckButton.SetActive(false);
        VsTicket.SetActive(false);
    }

    public void UpdateView()
    {
        UpdateSkillBoosterCount();
        // The ticket is active only after ShowPvpButton, so this refresh only runs in the PvP
        // view.
        if (VsTicket.activeInHierarchy) {
            VsTicket.GetComponent<VsTicket>().SetUp();
        }
    }

    //オーバーライド
    public override void Show(bool animated, Action didFinishDelegate = null)
    {
        gameObject.SetActive(true);

        //Check PvP state
        navigationUI.SetTitle(((LabyrinthTabUIController)navigationUI).selectedLabyrinthName);
        // The local variable shadows the field of the same name, so the normal deck is reached
        // through this.monsterDeck. The deck chosen here is also the one the completion closure
        // below shows.
        MonsterDeck monsterDeck = PvpDataMngr.GetInstance().IsPvp() ? pvpMonsterDeck : this.monsterDeck;

        // Filling the deck triggers MonsterDeckDidCreateCard for each card, and that is what
        // rebuilds the ability list.
        UpdateMonsterDeck(monsterDeck);
        UpdateSkillBoosterCount();

        // In PvP the title set just above is replaced, the enter and skill booster buttons are
        // hidden, and both player panels are filled.
        if( PvpDataMngr.GetInstance().IsPvp() )	//View when you pvp
        {
            //Setting
            navigationUI.SetTitle("対戦確認");
            enterLabyrinthButton.SetActive(false);
            useSkillBoosterButton.gameObject.SetActive(false);
            ShowPvpButton();
            pvpOpponentInfoContainer.SetActive(true);
            pvpPlayerInfo.SetData(ProfileManager.GetInstance().currentProfile);
            pvpOpponentInfo.SetData(LobbyUIController.GetInstance().mLabyrinthTabGroup.selectedPvpOpponent);
        }
        else                                       //Normal
        {
            enterLabyrinthButton.SetActive(true);
            useSkillBoosterButton.gameObject.SetActive(true);
            HidePvpButton();
            pvpOpponentInfoContainer.SetActive(false);
        }

        // The steps are chained: the base animation finishes, then the deck's show animation, then
        // the Lua events fire (OnEnterPvPReady before OnEnterMapDetailView in PvP), and only then
        // is didFinishDelegate called.
        base.Show(animated, () => {
            monsterDeck.Show(true, () => {
                if( PvpDataMngr.GetInstance().IsPvp() )
                {
                    PLLuaManager.GetInstance().RaiseEvent("OnEnterPvPReady");
                }
                PLLuaManager.GetInstance().RaiseEvent("OnEnterMapDetailView");
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            });
        });
    }

    //オーバーライド
    public override void Hide(bool animated, Action didFinishDelegate = null)
    {
        // Both decks are hidden whatever the current mode, and their completion is not awaited;
        // the object is deactivated only when the base hide finishes.
        monsterDeck.Hide(animated, null);
        pvpMonsterDeck.Hide(animated, null);
        base.Hide(animated, () => {
            gameObject.SetActive(false);

            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        });
    }

    //オーバーライド
    public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
    {
        // Unlike Hide, this path leaves both decks as they are.
        base.HideToOppositeSide(animated, () => {
            gameObject.SetActive(false);

            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        });
    }

    /// <summary>
    /// Children are first gathered into a list, so destroying them does not happen while the
    /// transform is being enumerated. DetachChildren empties the grid at once. Because
    /// UpdateAbilityList reassigns abilityListGrid, this clears whichever grid that field currently
    /// points at.
    /// </summary>
    public void ClearAbilityList()
    {
        var children = new List<GameObject>();
        foreach (Transform child in abilityListGrid.transform)
        {
            children.Add(child.gameObject);
        }
        abilityListGrid.transform.DetachChildren();
        foreach (var child in children)
        {
            DestroyImmediate(child);
        }
    }

    public void UpdateAbilityList(MonsterDeck monsterDeck)
    {
        // May be null when no bot was chosen; the enemy-skill check below then never applies.
        Bot opponent = ((LabyrinthTabUIController)navigationUI).chosenBot;

        // Clears the grid from the previous call before the field may be pointed at this deck's
        // grid.
        ClearAbilityList();

        // Searches the deck, including inactive children, for a grid named "AbilityGrid". If none
        // is found, the field keeps its previous grid.
        var grids = monsterDeck.GetComponentsInChildren<UIGrid>(true);
        foreach (var grid in grids)
        {
            if (grid.name == "AbilityGrid")
            {
                abilityListGrid = grid;
                break;
            }
        }

        GameObject TempPrefab;

        if( PvpDataMngr.GetInstance().IsPvp() ){
            TempPrefab = pvpAbilityListItemPrefab;
        }else{
            TempPrefab = abilityListItemPrefab;
        }

        // One item is added per slot, in slot order, so item positions in the grid line up with
        // slot indices.
        for (int index = 0; index < monsterDeck.GetSlotCount(); ++index)
        {
            GameObject listItemObject = Instantiate(TempPrefab) as GameObject;
            listItemObject.transform.parent = abilityListGrid.transform;
            listItemObject.transform.localScale = TempPrefab.transform.localScale;
            listItemObject.transform.localPosition = Vector3.zero;

            AbilityListItem abilityListItem = listItemObject.GetComponent<AbilityListItem>();

            PassiveSkill passiveSkill = null;
            MonsterCard monsterCard = monsterDeck.GetCardAtIndex(index);
            bool isEnemySkill = false;

            // A bot card from a non-friend opponent is marked as an enemy skill and gets no
            // passive skill. Any other card looks up its archetype, and an empty skill ID leaves
            // passiveSkill null.
            if (monsterCard.IsBot() && opponent != null && !opponent.is_friend)
            {
                isEnemySkill = true;
            }
            else
            {
                MonsterData monsterData = monsterCard.GetMonsterData();
                MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);

                if(!String.IsNullOrEmpty(monsterArchetype.mPassiveSkillID))
                {
                    passiveSkill = SkillManager.GetInstance().GetPassiveSkillForID(monsterArchetype.mPassiveSkillID);
                }
            }

            abilityListItem.SetAbility(passiveSkill, isEnemySkill);

            // In PvP, bot slots hide both the ability item and the slot's parent. The else branch
            // re-enables both, so a later non-bot layout shows them again.
            if (PvpDataMngr.GetInstance().IsPvp() && monsterCard.IsBot())
            {
                abilityListItem.gameObject.SetActive(false);
                monsterDeck.GetSlotAtIndex(index).transform.parent.gameObject.SetActive(false);
            }else{
                abilityListItem.gameObject.SetActive(true);
                monsterDeck.GetSlotAtIndex(index).transform.parent.gameObject.SetActive(true);
            }
        }

        // Asks the NGUI grid to re-layout. The grid that holds the slots is found from slot 0 up
        // through its parents and repositioned as well, because slot parents may have been
        // toggled.
        abilityListGrid.repositionNow = true;

        UIGrid grid1 = GameUIUtility.FindComponentInParents<UIGrid>(monsterDeck.GetSlotAtIndex(0).gameObject);
        if (grid1 != null)
        {
            grid1.repositionNow = true;
        }
    }

    public void UpdateMonsterDeck(MonsterDeck monsterDeck, List<string> monsterUIDs = null)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;

        // With no explicit list, the UIDs come from the profile: the current deck's IDs in normal
        // mode, or the PvP deck's monsters in PvP mode.
        if (monsterUIDs == null)
        {
            if (!PvpDataMngr.GetInstance().IsPvp ()) {
                monsterUIDs = profile.monsterDeck.monsterIDs;
            } else {
                monsterUIDs = new List<string>();
                foreach( MonsterJSON monster in profile.pvp.deck.monsters )
                {
                    // A null monster stays a null entry, so positions keep matching slots.
                    monsterUIDs.Add( monster != null ? monster.id : null );
                }
            }
        }

        // Pads the list with nulls up to the slot count. For example, 3 UIDs and 5 slots give
        // nulls at indices 3 and 4.
        if (monsterUIDs.Count < monsterDeck.GetSlotCount())
        {
            for (int index = monsterUIDs.Count; index < monsterDeck.GetSlotCount(); ++index)
            {
                monsterUIDs.Add(null);
            }
        }
        
        if (!PvpDataMngr.GetInstance().IsPvp())
        {
            // Only normal mode tracks several decks, so the deck index and deck count are set only
            // there.
            monsterDeck.SetDeckIndex(profile.monsterDeckIndex, profile.monsterDeckList.Count);
        }

        monsterDeck.UpdateMonsterCards(monsterUIDs, (card) => MonsterDeckDidCreateCard(monsterDeck, card), PvpDataMngr.GetInstance().IsPvp());
    }

    public void UpdateSkillBoosterCount(bool withEffect = false)
    {
        // The button is enabled only when the count meets the requirement and no boost is active.
        // For example, with a requirement of 1 and a count of 0 it is disabled.
        int count = ProfileManager.GetInstance().currentProfile.GetSkillBoosterCount();
        skillBoosterCountLabel.text = count.ToString();
        useSkillBoosterButton.SetIsEnabled(count >= ApplicationManager.GetInstance().GetSkillBoosterInventoryRequirement() &&
                                           !ProfileManager.GetInstance().currentProfile.skillBoosted);

        if (withEffect && ProfileManager.GetInstance().currentProfile.skillBoosted)
        {
            ParticleSystem particle;
            // Only the first particle system found, inactive ones included, is activated and
            // played.
            foreach (var p in useSkillBoosterButton.GetComponentsInChildren<ParticleSystem>(true))
            {
                particle = p;
                
                particle.gameObject.SetActive(true);
                particle.Play();
                break;
            }
        }
    }

    private void MonsterDeckDidCreateCard(MonsterDeck monsterDeck, MonsterCard card)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;
        MonsterSlot slot = card.GetSlot();

        // Empty cards skip all styling but still go through the leader, swipe and last-slot steps
        // below.
        if (!card.IsEmpty())
        {
            if (!card.IsBot()) {
                card.SetIsFavorite(profile.IsFavoriteMonster(card.GetMonsterUID()));
            } else {
                // A bot card takes its data from the chosen bot's leader monster, and the deck
                // status is then recomputed for the profile.
                Bot opponent = ((LabyrinthTabUIController)navigationUI).chosenBot;
                if (opponent != null && opponent.leader_monster != null) {
                    MonsterData data = new MonsterData(opponent.leader_monster);
                    card.SetMonsterData(data, null);

                    monsterDeck.UpdateStatus(profile);
                }
            }
            card.CreateStatusIndicator();
            card.SetStatus(card.GetMonsterData());
            card.SetHighlightable();
		    card.didPressLongDelegate = MonsterCardDidPressLong;
            // The remembered status index makes new cards open on the same status page the
            // previous deck showed.
            card.ShowStatus(15, prevShowingStatusIndex);
        }

        // Bot cards are never marked as leader. Otherwise, in normal mode with a leader recorded,
        // the card is leader only if its UID matches. In PvP, or with no leader recorded, slot 0
        // is the leader.
        if (!card.IsBot())
        {
				string monsterUID = card.GetMonsterUID();

				if (!PvpDataMngr.GetInstance ().IsPvp () && !String.IsNullOrEmpty (profile.monsterDeck.leaderMonster)) {
					card.SetIsLeader (monsterUID == profile.monsterDeck.leaderMonster);
				} else {
					if (slot.GetIndex () == 0) {
						card.SetIsLeader (true);
					} else {
						card.SetIsLeader (false);
					}
				}
        }

        // Outside PvP, each card's swipe detector cancels the card's own interactions before
        // switching decks.
        if (!PvpDataMngr.GetInstance ().IsPvp ()) {
		    GameUISwipeDetector swipeDetector = card.GetComponent<GameUISwipeDetector>();
		    if (swipeDetector != null)
		    {
				    swipeDetector.didDetectDelegate = (delta) =>
				    {
					      card.CancelInteractions();
					      MonsterDeckDidDetectSwipe(monsterDeck, delta);
				    };
		    }
        }

        // The ability list is rebuilt only when the card for the last slot is reported, so it
        // reflects the whole deck once.
        if (slot.GetIndex() == monsterDeck.GetSlotCount() - 1)
        {
            UpdateAbilityList(monsterDeck);

            if (PvpDataMngr.GetInstance().IsPvp() && pvpOpponentInfoContainer.activeSelf)
            {
                pvpPlayerInfo.SetData(ProfileManager.GetInstance().currentProfile);
            }
        }
    }

    private void MonsterCardDidPressLong(MonsterCard sender)
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }
        // For bot cards every flag passed is false; the fifth flag is false in all cases.
        LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, !sender.IsBot(), !sender.IsBot(), !sender.IsBot(), false, !sender.IsBot());
    }

    private void MonsterDeckDidPressPrevDeckButton(MonsterDeck monsterDeck)
    {
        // Takes the status index from the first non-null card before the switch, so the new cards
        // can reuse it. The switch's two extra callbacks do nothing.
        for (int i = 0; i < monsterDeck.GetSlotCount(); ++i)
        {
            MonsterCard card = monsterDeck.GetCardAtIndex(i);
            if (card != null)
            {
                prevShowingStatusIndex = card.GetCurrentShowingStatusIndex();
                break;
            }
        }

        monsterDeck.SwitchToPrevDeck((card) => MonsterDeckDidCreateCard(monsterDeck, card),
                                     () => {},
                                     () => {}
                                     );
    }

    private void MonsterDeckDidPressNextDeckButton(MonsterDeck monsterDeck)
    {
        for (int i = 0; i < monsterDeck.GetSlotCount(); ++i)
        {
            MonsterCard card = monsterDeck.GetCardAtIndex(i);
            if (card != null)
            {
                prevShowingStatusIndex = card.GetCurrentShowingStatusIndex();
                break;
            }
        }

        monsterDeck.SwitchToNextDeck((card) => MonsterDeckDidCreateCard(monsterDeck, card),
                                     () => {},
                                     () => {}
        );
    }

    private void MonsterDeckDidDetectSwipe(MonsterDeck monsterDeck, Vector2 delta)
    {
        // Only swipes that are mostly horizontal count; vertical or diagonal-equal swipes are
        // ignored. For example, delta (-30, 10) moves to the next deck and (30, 10) to the
        // previous one.
        if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) {
            if (delta.x < 0) {
                MonsterDeckDidPressNextDeckButton(monsterDeck);
            } else {
                MonsterDeckDidPressPrevDeckButton(monsterDeck);
            }
        }
    }
}

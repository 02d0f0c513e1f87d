/*
 * Builds and drives the world map's continent buttons. SetUp links each configured pivot to a
 * button, reusing one already under the pivot or creating one from the prefab, and stores them by
 * continent ID. InitializeContinentButtons then sets each button's locked, unlocked or cleared
 * state, stars and connecting line from the profile's last cleared region. It also saves the
 * number of reachable chapters and sends it as analytics cohort variables. Show and Hide share one
 * showingAnimation slot, and a button press reaches the continent delegate through a message
 * callback.
 */
using UnityEngine;
using FiveRocksUnity;

using System.Collections.Generic;

public class WorldMapController : GameUIController
{
    public System.Action<string> didPressContinentButtonDelegate = null;

    [SerializeField] ContinentButtonPivot[] continentButtonPivots;
    [SerializeField] GameObject continentButtonPrefab;
    [SerializeField] ContinentButtonController pvpButton;

    Dictionary<string, ContinentButtonController> continentButtons = new Dictionary<string, ContinentButtonController>();
    
    /// <summary>
    /// Holds the running show or hide animation so the next Show or Hide can stop it before its
    /// completion callback fires late.
    /// </summary>
    QUABERENAction showingAnimation = null;
    System.Action didBecomeActiveDelegate = null;

    /// <summary>
    /// Runs a pending one-shot callback the next time the object becomes active, then clears it so
    /// it fires only once.
    /// </summary>
    void OnEnable()
    {
        if (didBecomeActiveDelegate != null) {
            didBecomeActiveDelegate();
            didBecomeActiveDelegate = null;
        }
    }

    public override void Show(bool animated, System.Action didFinishDelegate = null)
    {
        // The base class is called without the callback; this method invokes didFinishDelegate
        // itself once the object is active and the delay has passed.
        base.Show(animated);

        if (showingAnimation != null) {
            showingAnimation.Stop();
            showingAnimation = null;
        }

        if (animated) {
            float duration = 0.3f;

            // Activates the object immediately after a zero delay, then waits 0.3 seconds before
            // reporting completion.
            showingAnimation = QUABERENActionSequential.Action(new QUABERENAction[] {
                QUABERENActionDelay.Action(0.0f),
                QUABERENActionActivate.Action(this.gameObject, true),
                QUABERENActionDelay.Action(duration)
            })
            .Play(delegate {
                showingAnimation = null;

                if (didFinishDelegate != null) {
                    didFinishDelegate();
                }
            });

        }
        else {
            this.gameObject.SetActive(true);

            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        }
    }

    public override void Hide(bool animated, System.Action didFinishDelegate = null)
    {
        base.Hide(animated);

        if (showingAnimation != null) {
            showingAnimation.Stop();
            showingAnimation = null;
        }

        if (animated) {
            float duration = 0.3f;

            // No visual change here: the object stays active for 0.3 seconds and is deactivated
            // only when the wait ends.
            showingAnimation = QUABERENActionSet.Action(new QUABERENAction[] {
                QUABERENActionDelay.Action(duration)
            })
            .Play(delegate {
                showingAnimation = null;
                this.gameObject.SetActive(false);

                if (didFinishDelegate != null) {
                    didFinishDelegate();
                }
            });

        }
        else {
            this.gameObject.SetActive(false);

            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        }
    }

    /// <summary>
    /// Precondition: SetUp has filled continentButtons and assigned each button's continentData.
    /// </summary>
    void InitializeContinentButtons()
    {
        int continentCount = 0;
        int clearedspotCount = 0;

        foreach(string key in continentButtons.Keys) {
            ContinentButtonController button = continentButtons[key];
            ContinentJSON continent = button.continentData;

            string lastClearedRegionID = ProfileManager.GetInstance().currentProfile.lastClearedRegionID;

            SpotJSON lastSpot = ContinentManager.GetInstance().FindSpotIncludesRegion(lastClearedRegionID);
            ContinentJSON lastContinent = lastSpot != null ? ContinentManager.GetInstance().FindContinentIncludesSpot(lastSpot.id) : null;

            // The continent holding the last cleared spot is shown with one star fewer than its
            // cleared count. It appears unlocked when that spot has exactly one cleared region,
            // and cleared otherwise. This branch does not add to continentCount.
            if ((lastContinent != null) && (continent.id == lastContinent.id)) {
                if (lastSpot.region_cleared_count == 1) {
                    // 新たな地点解放！
                    button.SetIsUnlocked(false);
                    button.SetStars(continent.region_cleared_count - 1, continent.region_count);
                }
                else {
                    button.SetIsCleared(false, 0.0f, null);
                    button.SetStars(continent.region_cleared_count - 1, continent.region_count);
                }
            }
            else {
                // When the last cleared spot leads to a different continent, that target continent
                // is shown locked with zero stars while it is not yet cleared, even if it is
                // attendable.
                if (lastContinent != null && lastSpot.continent_id != null && lastSpot.continent_id != lastSpot.to_continent_id
                    && continent.id == lastSpot.to_continent_id && !continent.cleared) {
                    //　一旦、次の地域をLockしておく
                    button.SetIsLocked(false);
                    button.SetStars(0, continent.region_count);
                }
                else if (continent.attendable || ProfileManager.GetInstance().currentProfile.ignoresAttendability) {
                    //　プレイヤーが到達可能な地方
                    if (continent.cleared)
                    {
                        button.SetIsCleared(false, 0.0f, null);
                    }
                    else
                    {
                        button.SetIsUnlocked(false);
                    }
                    ++continentCount;

                    // Reset for each counted continent, so after the loop it holds the value from
                    // the most recently counted one: its cleared regions plus its attendable
                    // spots. For example, 2 cleared regions and 2 attendable spots give 4.
                    clearedspotCount = continent.region_cleared_count;
                    for (int i = 0; i < continent.spots.Length; ++i) {
                        if (continent.spots[i].attendable) {
                            ++clearedspotCount;
                        }
                    }

                    button.SetStars(continent.region_cleared_count, continent.region_count);
                }
                else {
                    //　一旦、次の地域をLockしておく
                    button.SetIsLocked(false);
                    button.SetStars(0, continent.region_count);
                }
            }

            int pivotIndex = GetContinentButtonPivotIndex(continent.id);
            // Connects the line to the previous pivot in the array. A button at pivot index 2
            // links to pivot 1, while index 0, or -1 when the ID is not found, gets no line.
            if (pivotIndex >= 1 && pivotIndex <= continentButtonPivots.Length - 1) {
                button.ConnectLineTo(continentButtonPivots[pivotIndex - 1].pivot);
            }
            else {
                button.ConnectLineTo(null);
            }
        }

        ProfileManager.GetInstance().currentProfile.latestChapterUnlocked = continentCount;
        ProfileManager.GetInstance().Save();
        // set user cohort variable
        FiveRocks.SetUserCohortVariable(2, string.Format("{0}章プレイ中", continentCount));
        // A count of 3 or less selects the first of two labels; 4 or more selects the second.
        if (clearedspotCount <= 3)
        {
            FiveRocks.SetUserCohortVariable(3, string.Format("{0}章 前半", continentCount));
        }
        else
        {
            FiveRocks.SetUserCohortVariable(3, string.Format("{0}章 後半", continentCount));
        }
    }

    /// <summary>
    /// Rebuilds the button map from the serialized pivots; pivots whose continent ID is unknown to
    /// ContinentManager get no button and are skipped.
    /// </summary>
    public void SetUp()
    {
        continentButtons.Clear();

        ContinentManager continentManager = ContinentManager.GetInstance();
        for (int i = 0; i < continentButtonPivots.Length; ++i) {
            GameObject buttonPivot = continentButtonPivots[i].pivot;

            ContinentJSON continent = continentManager.GetContinent(continentButtonPivots[i].continentID);
            if (continent == null) {
                continue;
            }
            
            ContinentButtonController button = null;
            // Reuses the first existing button under the pivot, including inactive ones, so
            // repeated SetUp calls do not create duplicates.
            foreach(ContinentButtonController c in buttonPivot.GetComponentsInChildren<ContinentButtonController>(true)) {
                if (c != null) {
                    button = c;
                    break;
                }
            }

            if (button == null) {
                GameObject buttonObject = Object.Instantiate(continentButtonPrefab) as GameObject;
                // Setting transform.parent keeps the world transform, so the prefab's local scale
                // and position are copied back afterwards.
                buttonObject.transform.parent = buttonPivot.transform;
                buttonObject.transform.localScale = continentButtonPrefab.transform.localScale;
                buttonObject.transform.localPosition = continentButtonPrefab.transform.localPosition;

                button = buttonObject.GetComponent<ContinentButtonController>();
            }

            button.gameObject.name = string.Format("ContinentButton_{0}", continent.id);
            button.continentData = continent;
            // Presses reach DidPressContinentButton by method name on this object, so renaming
            // that method stops the callbacks.
            button.SetCallback(this.gameObject, "DidPressContinentButton");
            // Dictionary.Add throws if two pivots share a continent ID.
            continentButtons.Add(continent.id, button);
        }

        InitializeContinentButtons();

        //　アイコンバッジ設定
        ContinentJSON eventContinent = ContinentManager.GetInstance().GetContinent(EventListViewController.eventContinentID);
        if (eventContinent != null) {
             // The badge shows how many regions of the event continent remain uncleared; with no
             // event continent, the badge is left as it was.
             SocialBarUIController.GetInstance().SetEventBadgeValue(eventContinent.region_count - eventContinent.region_cleared_count);
        }
    }

    /// <summary>
    /// Returns null for IDs that SetUp did not register.
    /// </summary>
    public ContinentButtonController GetContinentButton(string continentID)
    {
        if (continentButtons.ContainsKey(continentID)) {
            return continentButtons[continentID];
        }
        return null;
    }

    /// <summary>
    /// Returns the first pivot with a matching ID, or -1 if none matches.
    /// </summary>
    int GetContinentButtonPivotIndex(string continentID)
    {
        for (int i = 0; i < continentButtonPivots.Length; ++i) {
            if (continentButtonPivots[i].continentID == continentID) {
                return i;
            }
        }
        return -1;
    }

    void ShowFogOnContinentButtons(bool animated)
    {
        // Includes inactive buttons; only buttons that are not cleared get fog.
        ContinentButtonController[] buttons = this.GetComponentsInChildren<ContinentButtonController>(true);
        foreach (ContinentButtonController button in buttons) {
            if (!button.IsCleared()) {
                button.ShowFog(animated);
            }
        }
    }

    void HideFogOnContinentButtons(bool animated)
    {
        // Without the includeInactive flag, only active buttons have their fog hidden.
        ContinentButtonController[] buttons = this.GetComponentsInChildren<ContinentButtonController>();
        foreach (ContinentButtonController button in buttons) {
            button.HideFog(animated);
        }
    }

    void DidPressContinentButton(GameObject sender)
    {
        ContinentButtonController button = sender.GetComponent<ContinentButtonController>();
        // A sender without a ContinentButtonController, or an unset delegate, makes the press a
        // no-op.
        if (button != null && didPressContinentButtonDelegate != null) {
            didPressContinentButtonDelegate(button.GetContinentID());
        }
    }
}

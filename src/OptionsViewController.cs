/*
 * Options screen for the others tab. On Show it fetches the login user's settings from the server,
 * copies them into the current Profile, applies both volumes and fills the sliders and ON/OFF
 * labels. Each slider or button handler writes straight into the Profile (userSettings or
 * preferences), applies audio at once and sets isModified. On Hide, a modified view first calls
 * ProfileManager.Save and posts the five server-side settings, then calls Hide again; that second
 * call takes the unmodified path and actually hides. Layout sizes the frame, background and scroll
 * collider from the grid's child count.
 */
using System;
using UnityEngine;

public class OptionsViewController : GameUIScrollViewController
{
    [SerializeField]
    private OthersTabUIController navigationUI;

    [SerializeField]
    private GameObject frame;

    [SerializeField]
    private GameObject background;

    /// <summary>
    /// Thickness of the frame border, counted twice in Layout, once at the top and once at the
    /// bottom, between the collider margins and the background margins.
    /// </summary>
    [SerializeField]
    private float frameBorderWidth = 36f;

    /// <summary>
    /// Gaps between the frame border and the grid rows, above and below; both add to the collider
    /// height in Layout.
    /// </summary>
    [SerializeField]
    private float backgroundTopMargin;

    [SerializeField]
    private float backgroundBottomMargin;

    /// <summary>
    /// In Layout every child of this grid counts as one row of cellHeight, whether it is active or
    /// not.
    /// </summary>
    [SerializeField]
    private UIGrid contentsGrid;

    /// <summary>
    /// Slider values are fractions of ProfileManager.maxVolume, from 0 to 1.
    /// </summary>
    [SerializeField]
    private UISlider bgmVolumeSlider;

    [SerializeField]
    private UISlider seVolumeSlider;

    /// <summary>
    /// These five labels only ever read ON or OFF; the first three mirror Profile.userSettings, the
    /// last two mirror Profile.preferences.
    /// </summary>
    [SerializeField]
    private UISysFontLabel rescueNotificationButtonLabel;

    [SerializeField]
    private UISysFontLabel staminaNotificationButtonLabel;

    [SerializeField]
    private UISysFontLabel bpNotificationButtonLabel;

    [SerializeField]
    private UISysFontLabel skillCutinButtonLabel;

    [SerializeField]
    private UISysFontLabel storyReplayButtonLabel;

    /// <summary>
    /// Set by every control handler and cleared after Show fills the controls or after
    /// ApplyChanges; Hide reads it to decide whether to save and upload before hiding.
    /// </summary>
    private bool isModified;

    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// The clip area is set up before Layout, since Layout reads scrollView.clipRange.w.
    /// </summary>
    public void Init()
    {
        this.InitializeClipArea();
        this.Layout();
    }

    public override void Show(bool animated, Action didFinishDelegate = null)
    {
        this.navigationUI.SetTitle("オプション");
        this.navigationUI.ShowTitle(animated);
        // The whole show sequence runs inside the settings request callback, so the view is
        // activated and animated only after the server answers; until then only the title changes.
        UserSettingManager.GetInstance().RequestLoginUserSettings(delegate(UserSetting setting)
        {
            Profile currentProfile = ProfileManager.GetInstance().currentProfile;
            // The fetched settings replace the profile's copy, so later edits and the upload in
            // Hide work on this object.
            currentProfile.userSettings = setting;
            // Fetched volumes are applied to audio right away, not just displayed.
            currentProfile.ApplyBGMVolume();
            currentProfile.ApplySEVolume();
            this.SetBGMVolume(setting.volumeBGM);
            this.SetSEVolume(setting.volumeSE);
            this.SetNotificationRescueToggle(setting.notificationRaidHelp);
            this.SetNotificationStaminaToggle(setting.notificationStamina);
            this.SetNotificationBpToggle(setting.notificationBp);
            // Skill cut-in and story replay come from the profile's preferences, not from the
            // fetched settings.
            this.SetSkillCutinToggle(currentProfile.preferences.skillCutin);
            this.SetStoryReplayToggle(currentProfile.preferences.storyReplay);
            // Filling the controls must not count as an edit, so the flag is cleared after all
            // setters have run.
            this.isModified = false;
            base.gameObject.SetActive(true);
            this.ResetScroll();
            base.Show(animated, delegate
            {
                // The Lua event fires after the show animation completes and before the caller's
                // callback.
                PLLuaManager.GetInstance().RaiseEvent("OnEnterOptionsView", new object[0]);
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            });
        });
    }

    public override void Hide(bool animated, Action didFinishDelegate = null)
    {
        // Two-pass hide: when edits exist, save and upload first, then re-enter Hide from the
        // upload callback; ApplyChanges has already cleared isModified, so the second pass reaches
        // the plain hide branch.
        if (this.isModified)
        {
            this.ApplyChanges();
            Profile currentProfile = ProfileManager.GetInstance().currentProfile;
            // Only the five userSettings values go into this request; skillCutin and storyReplay
            // are not part of it.
            UserSettingJSON userSettingJSON = new UserSettingJSON();
            userSettingJSON.volume_bgm = currentProfile.userSettings.volumeBGM;
            userSettingJSON.volume_soundeffect = currentProfile.userSettings.volumeSE;
            userSettingJSON.notification_raid_help = currentProfile.userSettings.notificationRaidHelp;
            userSettingJSON.notification_stamina = currentProfile.userSettings.notificationStamina;
            userSettingJSON.notification_bp = currentProfile.userSettings.notificationBp;
            UserSettingManager.GetInstance().RequestEditLoginUserSettings(userSettingJSON, delegate
            {
                // The re-entry passes on the same animated flag and caller callback, so the caller
                // sees a single completion.
                this.Hide(animated, didFinishDelegate);
            });
        }
        else
        {
            // The object is deactivated only after the hide animation ends and after the caller's
            // callback has run.
            base.Hide(animated, delegate
            {
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
                base.gameObject.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Stacks collider margins, two frame borders, background margins and rows into one collider
    /// height, never less than the visible clip height. Example: collider margins 10, background
    /// margins 4, border 36, cellHeight 80 with 5 children gives 10+36+4+400+4+36+10 = 500; with
    /// clipRange.w 600 it becomes 600, the frame scales to 580 and the background to 580−72 = 508.
    /// </summary>
    protected override void Layout()
    {
        // Abs makes a negative cellHeight count as a positive row height.
        float contentsHeight = Mathf.Abs(this.contentsGrid.cellHeight) * (float)this.contentsGrid.transform.childCount;
        float colliderHeight = this.colliderTopMargin + this.frameBorderWidth + this.backgroundTopMargin + contentsHeight + this.backgroundBottomMargin + this.frameBorderWidth + this.colliderBottomMargin;
        // Clamping to the clip height keeps the frame and collider at least as tall as the view,
        // so short content still fills it.
        colliderHeight = Mathf.Max(colliderHeight, this.scrollView.clipRange.w);
        float frameHeight = colliderHeight - this.colliderTopMargin - this.colliderBottomMargin;
        float backgroundHeight = frameHeight - this.frameBorderWidth * 2f;
        this.frame.transform.localScale = new Vector3(this.frame.transform.localScale.x, frameHeight, this.frame.transform.localScale.z);
        this.background.transform.localScale = new Vector3(this.background.transform.localScale.x, backgroundHeight, this.background.transform.localScale.z);
        // The centre sits at minus half the height, so the collider spans downward from the origin
        // over content laid out below y = 0.
        this.scrollCollider.center = new Vector2(0f, -colliderHeight / 2f);
        this.scrollCollider.size = new Vector2(this.scrollCollider.size.x, colliderHeight);
        base.Layout();
    }

    /// <summary>
    /// Only moves the slider. The value is clamped to 0..maxVolume and divided: 7 with a maxVolume
    /// of 10 gives 0.7, and out-of-range inputs such as -3 or 15 pin the slider to 0 or 1.
    /// </summary>
    private void SetBGMVolume(int bgmVolume)
    {
        bgmVolume = Mathf.Clamp(bgmVolume, 0, ProfileManager.maxVolume);
        this.bgmVolumeSlider.sliderValue = (float)bgmVolume / (float)ProfileManager.maxVolume;
    }

    private void SetSEVolume(int seVolume)
    {
        seVolume = Mathf.Clamp(seVolume, 0, ProfileManager.maxVolume);
        this.seVolumeSlider.sliderValue = (float)seVolume / (float)ProfileManager.maxVolume;
    }

    /// <summary>
    /// Label setters only change the text: true shows ON, false shows OFF.
    /// </summary>
    private void SetNotificationBpToggle(bool toggle)
    {
        this.bpNotificationButtonLabel.Text = ((!toggle) ? "OFF" : "ON");
    }

    private void SetNotificationStaminaToggle(bool toggle)
    {
        this.staminaNotificationButtonLabel.Text = ((!toggle) ? "OFF" : "ON");
    }

    private void SetNotificationRescueToggle(bool toggle)
    {
        this.rescueNotificationButtonLabel.Text = ((!toggle) ? "OFF" : "ON");
    }

    /// <summary>
    /// Writes the clamped volume into the profile, applies it to audio, then moves the slider to
    /// the clamped value so the slider and the profile agree.
    /// </summary>
    private void UpdateBGMVolume(int bgmVolume)
    {
        bgmVolume = Mathf.Clamp(bgmVolume, 0, ProfileManager.maxVolume);
        Profile currentProfile = ProfileManager.GetInstance().currentProfile;
        currentProfile.userSettings.volumeBGM = bgmVolume;
        currentProfile.ApplyBGMVolume();
        this.SetBGMVolume(bgmVolume);
    }

    private void UpdateSEVolume(int seVolume)
    {
        seVolume = Mathf.Clamp(seVolume, 0, ProfileManager.maxVolume);
        Profile currentProfile = ProfileManager.GetInstance().currentProfile;
        currentProfile.userSettings.volumeSE = seVolume;
        currentProfile.ApplySEVolume();
        this.SetSEVolume(seVolume);
    }

    /// <summary>
    /// Flips the stored flag, then redraws the label from the stored value, so the label always
    /// follows the profile rather than its own earlier text.
    /// </summary>
    private void ToggleRescueNotification()
    {
        Profile currentProfile = ProfileManager.GetInstance().currentProfile;
        currentProfile.userSettings.notificationRaidHelp = !currentProfile.userSettings.notificationRaidHelp;
        this.SetNotificationRescueToggle(currentProfile.userSettings.notificationRaidHelp);
    }

    /// <summary>
    /// Same flip-then-redraw pattern for the stamina flag.
    /// </summary>
    private void ToggleStaminaNotification()
    {
        Profile currentProfile = ProfileManager.GetInstance().currentProfile;
        currentProfile.userSettings.notificationStamina = !currentProfile.userSettings.notificationStamina;
        this.SetNotificationStaminaToggle(currentProfile.userSettings.notificationStamina);
    }

    /// <summary>
    /// Same flip-then-redraw pattern for the BP flag.
    /// </summary>
    private void ToggleBPNotification()
    {
        Profile currentProfile = ProfileManager.GetInstance().currentProfile;
        currentProfile.userSettings.notificationBp = !currentProfile.userSettings.notificationBp;
        this.SetNotificationBpToggle(currentProfile.userSettings.notificationBp);
    }

    /// <summary>
    /// Persists through ProfileManager.Save and clears isModified; Hide depends on the cleared flag
    /// to end its second pass.
    /// </summary>
    private void ApplyChanges()
    {
        ProfileManager.GetInstance().Save();
        this.isModified = false;
    }

    /// <summary>
    /// Converts the slider fraction back to an integer step through GameUIUtility.Round, e.g. 0.68
    /// with maxVolume 10 gives 6.8 before rounding. The view is marked modified even when the step
    /// does not change.
    /// </summary>
    private void DidBGMVolumeSliderChange()
    {
        this.isModified = true;
        this.UpdateBGMVolume((int)GameUIUtility.Round(this.bgmVolumeSlider.sliderValue * (float)ProfileManager.maxVolume));
    }

    private void DidSEVolumeSliderChange()
    {
        // The comparison runs before UpdateSEVolume stores the new value, so the confirm sound
        // plays only when the step actually changes and dragging within one step stays silent.
        int volume = (int)GameUIUtility.Round(this.seVolumeSlider.sliderValue * (float)ProfileManager.maxVolume);
        if (volume != ProfileManager.GetInstance().currentProfile.userSettings.volumeSE && AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
        }
        this.isModified = true;
        this.UpdateSEVolume(volume);
    }

    /// <summary>
    /// Each press handler plays the confirm sound only when an AudioManager exists, marks the view
    /// modified, then flips the matching setting.
    /// </summary>
    private void DidPressRescueNotificationButton()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
        }
        this.isModified = true;
        this.ToggleRescueNotification();
    }

    private void DidPressStaminaNotificationButton()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
        }
        this.isModified = true;
        this.ToggleStaminaNotification();
    }

    private void DidPressBPNotificationButton()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
        }
        this.isModified = true;
        this.ToggleBPNotification();
    }

    private void SetSkillCutinToggle(bool toggle)
    {
        this.skillCutinButtonLabel.Text = ((!toggle) ? "OFF" : "ON");
    }

    /// <summary>
    /// Changes preferences rather than userSettings, so this value goes only through
    /// ProfileManager.Save in ApplyChanges and not into the server request in Hide.
    /// </summary>
    private void ToggleSkillCutin()
    {
        Profile currentProfile = ProfileManager.GetInstance().currentProfile;
        currentProfile.preferences.skillCutin = !currentProfile.preferences.skillCutin;
        this.SetSkillCutinToggle(currentProfile.preferences.skillCutin);
    }

    private void DidPressSkillCutinButton()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
        }
        this.isModified = true;
        this.ToggleSkillCutin();
    }

    private void SetStoryReplayToggle(bool toggle)
    {
        this.storyReplayButtonLabel.Text = ((!toggle) ? "OFF" : "ON");
    }

    /// <summary>
    /// Also a preferences flag, so it is likewise absent from the upload in Hide.
    /// </summary>
    private void ToggleStoryReplay()
    {
        Profile currentProfile = ProfileManager.GetInstance().currentProfile;
        currentProfile.preferences.storyReplay = !currentProfile.preferences.storyReplay;
        this.SetStoryReplayToggle(currentProfile.preferences.storyReplay);
    }

    private void DidPressStoryReplayButton()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
        }
        this.isModified = true;
        this.ToggleStoryReplay();
    }
}

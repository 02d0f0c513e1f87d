/*
 * Draws an IMGUI debug panel whose mode depends on the loaded scene. Outside the InGameLabyrinth
 * scene it shows a single button that flips the profile's ignoresEncyclopediaStatus flag, saves
 * the profile and destroys the parent object. Inside that scene it lists the player's monsters
 * with attack and health totals, lets arrow buttons pick one, and edits string copies of that
 * monster's ID, passive skill, level, max level and element. ReselectMonster fills those copies
 * from the chosen monster and SaveMonsterData writes them back, so edits live only in this
 * component until SAVE is pressed.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;


/// <summary>
/// Monsters on device debug script.
/// </summary>
public class OnDeviceDebugItem_Monsters : OnDeviceDebugItem
{

   /// <summary>
   /// Index into Player's monsters list, read without a bounds check by GUIMain and both helpers;
   /// the arrow buttons wrap it so it stays within 0..Count-1.
   /// </summary>
   public int mSelectedMonsterIndex = 0;
   /// <summary>
   /// Element being edited; it is redrawn from the selection grid each frame and written to the
   /// monster only on save.
   /// </summary>
   Element mCurrentElementIndex;

   /// <summary>
   /// Edit buffers are plain strings so the text fields can hold partial input; SaveMonsterData
   /// copies or parses them into the monster.
   /// </summary>
   string mCurrentID = string.Empty;
   string mCurrentLevel = string.Empty;
   string mMaxLevel = string.Empty;
   string mCurrentPassiveSkillID = string.Empty;
	
	/// <summary>
	/// Seeds the edit buffers for the initially selected monster, and only in the scene where
	/// GUIMain shows the editor.
	/// </summary>
	void Start ()
   {
	   if(Application.loadedLevelName.Equals("InGameLabyrinth"))
	   {
	      ReselectMonster();
	   }
	}
	
	// Update is called once per frame
	void Update ()
   {
	
	}



   /// <summary>
   /// GUIs the main.
   /// </summary>
   public override void GUIMain()
   {
      if(!Application.loadedLevelName.Equals("InGameLabyrinth"))
      {
         GUILayout.BeginArea(new Rect(44,44,200,Screen.height-88));
         GUILayout.BeginVertical();
         
         // The button label follows the current flag, so the same spot toggles it either way.
         if (ProfileManager.GetInstance().currentProfile.ignoresEncyclopediaStatus == false)
         {
            if (GUILayout.Button("Unlock all monsters in encyclopedia",mStyleButton,GUILayout.Height(50)))
            {
               ProfileManager.GetInstance().currentProfile.ignoresEncyclopediaStatus = true;
               ProfileManager.GetInstance().Save();
               
               // Destroying the parent object right after saving means the panel is gone after
               // either toggle.
               Destroy(transform.parent.gameObject);
            }

         }
         else
         {
            if (GUILayout.Button("Resume encyclopedia status",mStyleButton,GUILayout.Height(50)))
            {
               ProfileManager.GetInstance().currentProfile.ignoresEncyclopediaStatus = false;
               ProfileManager.GetInstance().Save();
               
               Destroy(transform.parent.gameObject);
            }
         }
         GUILayout.EndVertical();
         GUILayout.EndArea();
         // This return comes before the skin font sizes are changed, so this path has nothing to
         // restore.
         return;
      }

      // Looked up fresh every frame from the current index, which assumes the monsters list is not
      // empty.
      Monster monster = Player.GetInstance().monsters[mSelectedMonsterIndex].GetComponent<Monster>();

      // Copies of the shared skin styles are taken before the font sizes are raised to 20, so the
      // end of GUIMain can put them back and other GUI code keeps its own sizes.
      GUIStyle labelStyle = new GUIStyle(GUI.skin.label);
      GUIStyle textFieldStyle = new GUIStyle(GUI.skin.textField);
      GUIStyle buttonStyle = new GUIStyle(GUI.skin.button);
      GUI.skin.label.fontSize = 20;
      GUI.skin.textField.fontSize = 20;
      GUI.skin.button.fontSize = 20;
      
      // The left edge is 5% of the screen width and the area spans 90%; on a 1000-pixel-wide
      // screen it starts at 50 and is 900 wide, leaving equal side margins.
      GUILayout.BeginArea(new Rect(Screen.width - (Screen.width*0.95f),0,Screen.width*0.9f,Screen.height));

      // Totals over every monster; attack comes from the monster's attack field while health comes
      // from its data through GetHealth(-1, true).
      int sumAttack = 0;
      int sumHP = 0;
      for(int i = 0 ; i < Player.GetInstance().monsters.Count ; ++i)
      {
         int mAttack = Player.GetInstance().monsters[i].GetComponent<Monster>().attack;
         int mHP = Player.GetInstance().monsters[i].GetComponent<Monster>().mMonsterData.GetHealth(-1, true);

         sumAttack += mAttack;
         sumHP += mHP;
      }
      
      GUILayout.Label("Full Total (ATK/Health): " + sumAttack.ToString() + "/" + sumHP.ToString());

      // EnumeratorListMonster.
      GUILayout.BeginHorizontal();
      for(int index = 0 ; index < Player.GetInstance().monsters.Count ; ++index)
      {
         GUILayout.BeginVertical();
         
         // The selected column shows the unsaved edit buffers rather than the stored values, and
         // it has no attack/health line.
         if(index == mSelectedMonsterIndex)
         {
            GUILayout.Label((index+1).ToString()+ ". " + mCurrentID);
            GUILayout.Label("LV. " + mCurrentLevel);
         }
         else
         {
            Monster _mo = Player.GetInstance().monsters[index].GetComponent<Monster>();
            GUILayout.Label((index+1).ToString()+ ". " + _mo.mMonsterData.mID);
            GUILayout.Label("LV. " + _mo.mLevel.ToString());
            GUILayout.Label(_mo.mMonsterData.GetAttack(-1, true).ToString()+ "/" + _mo.mMonsterData.GetHealth(-1, true).ToString());
         }
         
         GUILayout.EndVertical();
      }
      GUILayout.EndHorizontal();

      GUILayout.Space(20);

      GUILayout.BeginVertical();

      // Monster selection.
      GUILayout.BeginHorizontal();
      if(GUILayout.Button("\n<<<<<\n"))
      {
         // Previous monster.
         mSelectedMonsterIndex--;
         // Wraps backwards: with 3 monsters, stepping back from index 0 gives -1, which becomes 2.
         if(mSelectedMonsterIndex < 0)
         {
            mSelectedMonsterIndex = Player.GetInstance().monsters.Count - 1;
         }
         
         // Reloading the buffers here discards any unsaved edits to the previously selected
         // monster.
         ReselectMonster();
      }
      
      GUILayout.Space(100);
      
      // Currently selected monster.
      GUILayout.Label(
         (mSelectedMonsterIndex+1).ToString() + ". " + Player.GetInstance().monsters[mSelectedMonsterIndex].GetComponent<Monster>().mMonsterData.mID +"\n"+
         monster.monsterArchetype.mName
      );
      GUILayout.Space(100);
      
      if(GUILayout.Button("\n>>>>>\n"))
      {
         // Next monster.
         mSelectedMonsterIndex++;
         // Wraps forwards: with 3 monsters, index 2 advances to 3, which is past Count-1 and
         // becomes 0.
         if(mSelectedMonsterIndex > Player.GetInstance().monsters.Count - 1)
         {
            mSelectedMonsterIndex = 0;
         }
         
         ReselectMonster();
      }
      GUILayout.EndHorizontal();
      
      GUILayout.Space(20);
      
      // Monster data.
      GUILayout.BeginVertical();

      GUILayout.BeginHorizontal();
      GUILayout.Label("ID");
      // Each text field caps its input at 10 characters.
      mCurrentID = GUILayout.TextField(mCurrentID, 10);
      GUILayout.EndHorizontal();

      GUILayout.BeginHorizontal();
      GUILayout.Label("Passive Skill ID");
      mCurrentPassiveSkillID = GUILayout.TextField(mCurrentPassiveSkillID, 10);
      GUILayout.EndHorizontal();

      GUILayout.BeginHorizontal();
      GUILayout.Label("Level");
      string l = GUILayout.TextField(mCurrentLevel, 10);
      // Removes everything but digits and spaces, so "1a2 " becomes "12 "; the spaces are stripped
      // again before parsing on save.
      l = System.Text.RegularExpressions.Regex.Replace(l,"[^0-9 ]",string.Empty);

      if(!l.Equals(mCurrentLevel))
      {
         int r = 1;
         int.TryParse(l, out r);
      }

      mCurrentLevel = l;


      GUILayout.Label("MaxLV");
      mMaxLevel = GUILayout.TextField(mMaxLevel, 10);
      mMaxLevel = System.Text.RegularExpressions.Regex.Replace(mMaxLevel,"[^0-9 ]",string.Empty);
      GUILayout.EndHorizontal();

      GUILayout.Space(20);

      GUILayout.Label("Element");
      string[] labels = new string[]{"\nNone","\nFire","\nWater","\nGreen","\nLight","\nDark"};
      // SelectionGrid returns the clicked cell index from 0 to 5, and that index is cast straight
      // to Element, so each label's position must match the enum value it selects.
      mCurrentElementIndex = (Element)GUILayout.SelectionGrid((int)mCurrentElementIndex, labels, 6);

      GUILayout.EndVertical();

      GUILayout.Space(40);

      // Save settings.
      if(GUILayout.Button("\nSAVE"))
      {
         SaveMonsterData();
      }

      GUILayout.EndVertical();
      GUILayout.EndArea();
      
      // store back
      GUI.skin.label = labelStyle;
      GUI.skin.textField = textFieldStyle;
      GUI.skin.button = buttonStyle;
   }

   /// <summary>
   /// Reselects the monster.
   /// </summary>
   void ReselectMonster()
   {
      // ID, passive skill ID and max level come from the archetype, while level and element come
      // from the monster itself.
      Monster target = Player.GetInstance().monsters[mSelectedMonsterIndex].GetComponent<Monster>();

      MonsterArchetype targetArch = target.monsterArchetype;
      
      mCurrentID = targetArch.mID;
      
      mCurrentPassiveSkillID = targetArch.mPassiveSkillID;
      // A null passive skill ID becomes empty so the text field always receives a string.
      if(mCurrentPassiveSkillID == null)
      {
         mCurrentPassiveSkillID = string.Empty;
      }
      
      mCurrentLevel = target.mLevel.ToString();
      mMaxLevel = targetArch.mMaxLevel.ToString();
      mCurrentElementIndex = target.mElement;
   }

   /// <summary>
   /// Saves the monster data.
   /// </summary>
   void SaveMonsterData()
   {
      // The ID goes to the monster data, while the passive skill ID and max level go to the
      // archetype; the passive skill object is then looked up again from the new ID.
      Monster target = Player.GetInstance().monsters[mSelectedMonsterIndex].GetComponent<Monster>();

      MonsterData targetData = target.mMonsterData;
      targetData.mID = mCurrentID;
      target.monsterArchetype.mPassiveSkillID = mCurrentPassiveSkillID;
      target.mPassiveSkill = SkillManager.GetInstance().GetPassiveSkillForID(mCurrentPassiveSkillID);
      int level;
      // Spaces left by the digit filter are removed before parsing; if parsing fails, as with an
      // empty field, the stored level stays unchanged.
      if(int.TryParse(mCurrentLevel.Replace(" ", string.Empty), out level))
      {
         targetData.mLevel = level;
      }
      int maxLevel;
      // Max level follows the same rule: an unparsable field leaves the archetype's value as it
      // was.
      if(int.TryParse(mMaxLevel.Replace(" ", string.Empty), out maxLevel))
      {
         target.monsterArchetype.mMaxLevel = maxLevel;
      }
      target.mElement = mCurrentElementIndex;
   }
}

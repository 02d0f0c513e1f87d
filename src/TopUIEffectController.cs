/*
 * Spawns and animates short-lived UI effects over the labyrinth: element hit glows with sounds,
 * floating damage, heal and experience labels, coin, fog, critical and exit-star particles, screen
 * flashes, combo banners, and the circle trains of player and enemy shots. Other code reaches the
 * live component through GetInstance, which Awake sets and OnDestroy clears. Tile-based calls look
 * up the tile GameObject in Labyrinth.GetInstance().mTiles and take x and y from it but z from
 * this transform, so effects share this controller's depth layer. Clones are generally parented
 * under this transform, with combo banners under their own pivot, and many get a timed Destroy.
 * Both shot effects share one list of circles, which iTween value callbacks reposition every
 * frame.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 主要用于控制首页UI中一些动态的效果的显示，如获取经验值，生成某个沙漏，生成梦之锁等效果
/// </summary>
public class TopUIEffectController : MonoBehaviour {
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; if two controllers are live, the last one to wake is
	/// returned, and destroying either one makes GetInstance return null.
	/// </summary>
	private static TopUIEffectController sharedInstance;

    //发光根节点，以便显示 
    public GameObject pivot;
    //火属性发光prefab对象
    public GameObject redEffect;
    //木属性发光prefab对象
    public GameObject greenEffect;
    //水属性发光prefab对象
    public GameObject blueEffect;
    //光属性发光prefab对象
    public GameObject yellowEffect;
	//暗属性发光prefab对象
	public GameObject purpleEffect;
    //金币效果prefab对象
    public GameObject coinEffect;
	//伤害头顶数字效果
	public GameObject damageLabelEffect;
	//元素发光prefab对象，颜色由脚本控制 
	public GameObject elementEffect;
	//雾化爆炸粒子效果，显示范围较大
	public GameObject fogExplodeEffect;
	//怪物准备幕光效果
	public GameObject monsterReadyEffect;
	//经验值显示效果
	[SerializeField]
	private GameObject receivedExperienceIndicatorPrefab;
	//接触怪物卡片时的聚光效果
	public GameObject[] cardPivots;
	//雾线预制体
	public GameObject fogLinePrefab;
	//开门时小星星粒子效果
	public GameObject openExitStarEffect;	
	//暴击效果
	public GameObject criticalEffect;
    //屏幕闪光
    public UITextureWithURL flush;
	//用于显示怪物等待的卡片规定坐标，左、中、右
	private MonsterDeck deck;
	
	/// <summary>
	/// Parent for combo banners; each banner copies its prefab's local scale and position after it
	/// is parented here.
	/// </summary>
	[SerializeField]
	private GameObject comboDisplayEffectPivot;
	
	[SerializeField]
	private GameObject comboDisplayEffectPrefab;
	[SerializeField]
	private GameObject comboLargeDisplayEffectPrefab;
	[SerializeField]
	private GameObject manaFogSkillUpPrefab;
	//玩家单次攻击小圆圈的出发节点
	public GameObject singleAttackPivot;
	
	//元素效果持续时间
	public float speed = 1.1f;
	//元素颜色定义
	[SerializeField]
	public Color elementEffectColorRed = Color.red;
	/// <summary>
	/// These tints colour the elementEffect circles by attack element in both shot effects; an
	/// element with no case, such as Element.None, keeps the prefab's own colour. Purple defaults
	/// to black.
	/// </summary>
	[SerializeField]
	public Color elementEffectColorGreen = Color.green;
	[SerializeField]
	public Color elementEffectColorBlue = Color.blue;
	[SerializeField]
	public Color elementEffectColorYellow = Color.yellow;
	[SerializeField]
	public Color elementEffectColorPurple = Color.black;
	//单次攻击效果中小光圈扩大时间
	public float singleAttackCircleScaleUpDuration = 0.5f;
	//单次攻击持续时间
	public float singleAttackDuration = 0.3f;
	//单次敌方攻击持续时间
	public float singleEnemyAttackDuration = 0.3f;
	//单次攻击扰动范围
	public float singleAttackRoundScale = 1.0f;
	//小圆圈扩大过程初始大小
	public float elementCircleFirstScale = 10.0f;
	//小圆圈扩大过程最终大小
	public float elementCircleLastScale = 256.0f;
	/// <summary>
	/// Circles of the shot now in flight, in launch order; index i trails the head by
	/// i*stepDuration of the path. Both shot methods clear and refill it, so the update callback of
	/// a shot that is still running would move the newest circles.
	/// </summary>
	private System.Collections.Generic.List<GameObject> elementCircleList = new System.Collections.Generic.List<GameObject>();
	//攻击时小圆圈排队数量
	public int step = 8;
	//排队系数
	public float scaleRatio = 0.1f; 
	//排队时间系数
	public float stepDuration = 0.01f; 
	//属性效果
	public float effectiveScaleRatio = 2f;
	/// <summary>
	/// Size multiplier for circles when the enemy resists the attack element; effectiveScaleRatio
	/// is used when the enemy is weak to it, and 1 in every other case.
	/// </summary>
	public float non_effectiveScaleRatio = 0.5f;
	//加速器曲线形状类型
	public iTween.EaseType circleEaseType = iTween.EaseType.linear;
    /// 迷雾显示间隔时间
	public float fogGenerateInterval = 0.01f;
	
	//终点小圆圈出现
	private GameObject elementCircle;
	//当前当回合发射的攻击目标ui节点，作为发光目标节点
	private Tile currentTargetTile;
	//记录玩家元素攻击当前发射点
	private Vector3 currentStartPosition;
	//希尔插值方向
	private Vector3 dir1;
	/// <summary>
	/// dir1 and dir2 are the jittered directions that ShowSingleAttackEffect computes and
	/// UpdateSingleAttackEffect passes, together with the two endpoints, to
	/// HermiteCalculator.GetPointByHermite.
	/// </summary>
	private Vector3 dir2;
	//上一次单次元素发生时终点暂存
	private Vector3 lastSingleAttackEffectTarget;
	//上一次单次元素发生时起点暂存
	private Vector3 lastSingleEnemyAttackEffectStartPosition;
	//离自己位置最近的魔物笼
	private MonsterCageController cageController;
	
	/// <summary>
	/// Registering in Awake lets other components find the instance from their own Start methods.
	/// </summary>
	void Awake(){
		sharedInstance = this;
	}
	
	void OnDestroy(){
		sharedInstance = null;
	}
	
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <returns>
	/// The instance.
	/// </returns>
	public static TopUIEffectController GetInstance(){
		// Returns null before any controller has woken or after the current one is destroyed.
		return sharedInstance;
	}
	
	/// <summary>
	/// Gets the element x affinity.
	/// </summary>
	/// <returns>
	/// The x affinity.
	/// </returns>
	/// <param name='targetElement'>
	/// Target element.
	/// </param>
	/// <param name='attackerElement'>
	/// Attacker element.
	/// </param>
	public static int GetElementAffinity(Element targetElement, Element attackerElement){
		// The result is 1 when the attacker is strong against the target, -1 when it is weak and 0
		// when neutral. Fire, Green and Water form a cycle in which Water beats Fire, Fire beats
		// Green and Green beats Water; Light and Dark each score 1 against the other.
		int affinity = 0;
		switch(targetElement){
		case Element.Fire:
			if(attackerElement == Element.Water){
				affinity = 1;
			}else if(attackerElement == Element.Green){
				affinity = -1;
			}
			break;
		case Element.Green:
			if(attackerElement == Element.Fire){
				affinity = 1;
			}else if(attackerElement == Element.Water){
				affinity = -1;
			}
			break;
		case Element.Water:
			if(attackerElement == Element.Green){
				affinity = 1;
			}else if(attackerElement == Element.Fire){
				affinity = -1;
			}
			break;
		case Element.Dark:
			if(attackerElement == Element.Light){
				affinity = 1;
			}
			break;
		case Element.Light:
			if(attackerElement == Element.Dark){
				affinity = 1;
			}
			break;
		}
	
		// This runs after the switch and overrides it: a Light or Dark attacker against any target
		// other than Light or Dark, Element.None included, yields -1. For example, Light on Fire
		// gives -1, Light on Dark gives 1 and Dark on Dark gives 0.
		if(attackerElement == Element.Light || attackerElement == Element.Dark)
		{
			if(targetElement != Element.Light && targetElement != Element.Dark)
			{
				affinity = -1;
			}
		}
		
		return affinity;
	}
	
	
	public void ShowOpenExitStarEffect(Tile tile, Vector3 offset)
	{
		GameObject effectObj  = Instantiate(openExitStarEffect) as GameObject;
		// Assigning transform.parent keeps the clone's world scale, so localScale is reset to one
		// afterwards; the other spawners below use the same order.
		effectObj.transform.parent = transform;
		effectObj.transform.localScale = Vector3.one;
		
		// The offset is added in world space, and world z is then fixed at -1 whatever the tile's
		// depth; the particles live for 1.5 seconds.
		Vector3 toPos = tile.transform.position + offset;
		toPos.z = -1f;
		
		effectObj.transform.position = toPos;
		
		Destroy(effectObj,1.5f);
	}		

    ///闪光效果
    private void FlushEffect(float fadeoutDuration, System.Action act = null)
    {
        // Every flash starts fully opaque, even if an earlier fade has not finished.
        flush.alpha = 1;
        // The tween runs on flush.gameObject, but onupdatetarget sends each value from 1 down to 0
        // to UpdateFlush on this component, which writes it to flush.alpha.
        iTween.ValueTo(flush.gameObject, iTween.Hash(
                "from", 1d, "to", 0, "time", fadeoutDuration, "onupdate", "UpdateFlush", "onupdatetarget", gameObject));
    }

    //怪物出现，闪光效果
    public void PlayFlushEffect(float fadeoutDuration, int count = 1, System.Action act = null)
    {
        // Runs as a coroutine of this component, so deactivating or destroying the controller
        // stops the remaining flashes and the callback.
        StartCoroutine(RepeatFlushSequence(fadeoutDuration, count, act));
    }
    
    IEnumerator RepeatFlushSequence(float fadeoutDuration, int count, System.Action act = null)
    {
        // Waiting fadeoutDuration after each flash lets the fade reach 0 before the next flash
        // restarts at 1; count 3 with 0.2 seconds gives three flashes over 0.6 seconds before act
        // runs.
        for(int i=0; i<count; i++)
        {
            FlushEffect(fadeoutDuration);
            yield return new WaitForSeconds(fadeoutDuration);
        }
        // act runs once, after the final wait; with a count of 0 or less it runs at once, with no
        // flash.
        if(act != null)
        {
            act.Invoke();
        }
    }

    void UpdateFlush(float val)
	{
        flush.alpha = val;
		flush.transform.localPosition += new Vector3(0, 0, 0);
	}
	
	/// <summary>
	/// 头顶伤害数字效果
	/// </summary>
	/// <param name='x'>
	/// Tile X
	/// </param>
	/// <param name='y'>
	/// Tile Y
	/// </param>
	/// <param name='damage'>
	/// Damage.
	/// </param>
	/// <param name="reciever">受损的对象</param>
	/// <param name="element">元素类别</param>
	/// <param name="affinity">元素类型</param>
	/// <param name="callBack">回调方法</param>
	public void ShowDamageEffect(int x, int y, int damage, 
		Element element = Element.None, int affinity = 0, GameObject reciever = null, string callBack = ""){
		// Shows the label with no critical flag; the overload below also passes isCritical and
		// inbToPlayer on to StartShowSequence.
		GameObject itemObj = Instantiate(damageLabelEffect) as GameObject;
		itemObj.transform.parent = transform;
		itemObj.transform.localScale = Vector3.one;
			GameObject tileNode = Labyrinth.GetInstance().mTiles[x, y];
			// If the tile holds any enemy, the label starts at the first enemy's sprite centre,
			// otherwise at the tile's position; in both cases z comes from this transform.
			if(tileNode.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy).Count > 0)
			{
				Enemy enemy = tileNode.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
				Vector3 damageStartPos = enemy.GetCenterOfSpriteInWorldPosition();
				damageStartPos.z = transform.position.z;
				itemObj.transform.position = damageStartPos;
			}else{
				itemObj.transform.position = new Vector3(tileNode.transform.position.x, tileNode.transform.position.y, transform.position.z);
			}
		
		// Receiver and callback name are set before StartShowSequence, so the label already has
		// them when its sequence begins.
		itemObj.GetComponent<DamageLabelController>().reciever = reciever;
		itemObj.GetComponent<DamageLabelController>().Callback = callBack;
			itemObj.GetComponent<DamageLabelController>().StartShowSequence(damage, element, false, affinity);
	}
	
	/// <summary>
	/// Placement matches the overload above; this one passes isCritical through and inbToPlayer as
	/// the last argument of StartShowSequence.
	/// </summary>
	public void ShowDamageEffect(int x, int y, int damage, bool isCritical = false, 
		Element element = Element.None, int affinity = 0, GameObject reciever = null, string callBack = "", bool inbToPlayer = false){
		GameObject itemObj = Instantiate(damageLabelEffect) as GameObject;
		itemObj.transform.parent = transform;
		itemObj.transform.localScale = Vector3.one;
		GameObject tileNode = Labyrinth.GetInstance().mTiles[x, y];
		if(tileNode.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy).Count > 0)
		{
			Enemy enemy = tileNode.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
			Vector3 damageStartPos = enemy.GetCenterOfSpriteInWorldPosition();
			damageStartPos.z = transform.position.z;
			itemObj.transform.position = damageStartPos;
		}else{
			itemObj.transform.position = new Vector3(tileNode.transform.position.x, tileNode.transform.position.y, transform.position.z);
		}
		
		itemObj.GetComponent<DamageLabelController>().reciever = reciever;
		itemObj.GetComponent<DamageLabelController>().Callback = callBack;
		itemObj.GetComponent<DamageLabelController>().StartShowSequence(damage, element, isCritical, affinity, false, inbToPlayer);
	}
	
	public void ShowHealEffect(int x, int y, int amount)
	{
		// A heal label starts from the tile position only, without the enemy-sprite lookup used
		// for damage.
		GameObject tileNode = Labyrinth.GetInstance().mTiles[x, y];
		ShowHealEffect(tileNode.transform.position, amount);
	}
	public void ShowHealEffect(Vector3 positionInWorld, int amount)
	{
		GameObject itemObj = Instantiate(damageLabelEffect) as GameObject;
		itemObj.transform.parent = transform;
		itemObj.transform.localScale = Vector3.one;
		
		itemObj.transform.position = new Vector3(positionInWorld.x, positionInWorld.y, transform.position.z);
		// Uses the same damage-label prefab, started with Element.None, no critical flag, affinity
		// 0 and true as the fifth argument, where the damage calls pass false.
		itemObj.GetComponent<DamageLabelController>().StartShowSequence(amount, Element.None, false, 0, true, false);
	}
	
	/**
	 * 在(x, y)位置显示元素相关的发光效果
	 */
	public void ShowEffect(int x, int y, Element element)
	{
		// Looks up the tile GameObject and shows the glow at its world position, never as a
		// critical.
		GameObject tileNode = Labyrinth.GetInstance().mTiles[x, y];
		ShowEffect(tileNode, element, false);
	}
	
	/**
	 * 在(x, y)位置显示元素相关的金币发光效果
	 */
	public GameObject ShowCoinEffect(int x, int y, float maxParticleCount)
	{
		// The emission rate is set on the coinEffect object itself before cloning, so the clone
		// inherits it and later calls keep that rate until it is set again.
		coinEffect.GetComponent<ParticleSystem>().emissionRate = maxParticleCount;
		GameObject itemObj = Instantiate(coinEffect) as GameObject;
        GameObject tileNode = Labyrinth.GetInstance().mTiles[x, y];
        itemObj.transform.parent = transform;
        itemObj.transform.localScale = Vector3.one;
        itemObj.transform.position = new Vector3(tileNode.transform.position.x, tileNode.transform.position.y, transform.position.z);
		// After world placement, the clone is raised 68 units in local space so the coins appear
		// above the tile centre; it is destroyed after 3 seconds.
		Vector3 offset = itemObj.transform.localPosition ;
		offset.y += 68;
		itemObj.transform.localPosition = offset;
            
		Destroy(itemObj.gameObject, 3f);
		return itemObj;
	}
	
    /**
     * 在(x, y)位置显示雾化爆炸效果
     */
    public void ShowFogExplodeEffect(int x, int y)
    {    
        GameObject itemObj = Instantiate(fogExplodeEffect) as GameObject;
        itemObj.transform.parent = transform;
        itemObj.transform.localScale = Vector3.one;
        itemObj.transform.position = GetPositionFromTileIndex(x, y);
        Destroy(itemObj.gameObject, 1f);
    }
    
    public void ShowMonsterReadyEffect(Vector3 position)
    {
        GameObject itemObj = Instantiate(monsterReadyEffect) as GameObject;
        itemObj.transform.parent = transform;
        itemObj.transform.localScale = Vector3.one;
        // Uses the given world position as it is, z included, unlike the tile-based spawners.
        itemObj.transform.position = position;
        Destroy(itemObj.gameObject, 1f);
    }
	/// <summary>
	/// 播放暴击效果
	/// </summary>
	/// <param name='x'>
	/// 当前Tile的x （这个效果是基于Tile）
	/// </param>
	/// <param name='y'>
	/// 当前Tile的y
	/// </param>
	/// <param name='inOffset'>
	/// 效果光的偏移
	/// </param>
	public void ShowCriticalEffect(int x, int y, Vector3 inOffset)
	{
        GameObject itemObj = Instantiate(criticalEffect) as GameObject;
        itemObj.transform.parent = transform;
        itemObj.transform.localScale = Vector3.one;
        itemObj.transform.position = GetPositionFromTileIndex(x, y);
        
        // The offset is applied in local space after world placement, and its z is ignored; an
        // offset of (0, 40, 5) raises the flash by 40 local units.
        Vector3 localPosition = itemObj.transform.localPosition;
        localPosition.x += inOffset.x;
        localPosition.y += inOffset.y;
        itemObj.transform.localPosition = localPosition;
                
        Destroy(itemObj.gameObject, 1f);
	}
	
	/// <summary>
	/// 播放暴击效果
	/// </summary>
	/// <param name='pos'>
	/// 具体的坐标
	/// </param>
	public void ShowCriticalEffect(Vector3 pos)
	{
        GameObject itemObj = Instantiate(criticalEffect) as GameObject;
        itemObj.transform.parent = transform;
        itemObj.transform.localScale = Vector3.one;
        itemObj.transform.position = pos;
        Destroy(itemObj.gameObject, 1f);
	}
	
    /// <summary>
    /// 获取指定Tile的世界坐标
    /// </summary>
    private Vector3 GetPositionFromTileIndex(int x, int y)
    {
        GameObject tileNode = Labyrinth.GetInstance().mTiles[x, y];
        return new Vector3(tileNode.transform.position.x, tileNode.transform.position.y, transform.position.z);
    }
	
	///<summary>
	///显示经验值
	/// </summary>
	public void ShowExperienceEffect (Vector3 pos, int exp) {
		GameObject itemObj = Instantiate (receivedExperienceIndicatorPrefab) as GameObject;
		itemObj.transform.parent = transform;
		itemObj.transform.localScale = Vector3.one;
		itemObj.transform.position = new Vector3 (pos.x, pos.y, transform.position.z);
		ReceivedExperienceIndicator indicator = itemObj.GetComponent<ReceivedExperienceIndicator>();
		// ReceivedExperienceIndicator handles the display of exp; no timed Destroy is set here.
		indicator.Show (exp);
	}
	
	/**
	 * 显示指定发光特效
	 */
	public void ShowEffect(Vector3 pos, Element element, bool isCritical = false)
	{
		GameObject itemObj;
		string sound = string.Empty;
		// Any element without its own case, Element.None included, falls to default and gets the
		// red glow and the fire sound.
		switch(element){
		case Element.Fire:
		default:
				itemObj = Instantiate(redEffect) as GameObject;
			sound = "AttackFireHit";
			break;
		case Element.Water:
				itemObj = Instantiate(blueEffect) as GameObject;
			sound = "AttackIceHit";
			break;
		case Element.Green:
				itemObj = Instantiate(greenEffect) as GameObject;
			sound = "AttackGreenHit";
			break;
		case Element.Light:
				itemObj = Instantiate(yellowEffect) as GameObject;
			sound = "AttackThunderHit";
			break;
		case Element.Dark:
			itemObj = Instantiate(purpleEffect) as GameObject;
			sound = "AttackDarkHit";
			break;
		}
		
		// The sound name gets the suffix 2 for a critical and 1 otherwise; a critical Water hit
		// plays AttackIceHit2.
		if(isCritical){
			sound += "2";
		}else{
			sound += "1";
		}
		AudioManager.GetInstance().PlaySE(sound, Vector3.zero);
		
		itemObj.transform.parent = transform;
		itemObj.transform.localScale = Vector3.one;
		// World x and y come from pos and world z from this transform; the local z is then
		// overridden below.
		itemObj.transform.position = new Vector3(pos.x, pos.y, transform.position.z);
		Vector3 localPosition = itemObj.transform.localPosition;
		//相应的道具图标层级关系是63~72
		localPosition.z = 200f;
		itemObj.transform.localPosition = localPosition;
		Destroy(itemObj.gameObject, 3f);
	}
	
	public void ShowEffect(GameObject inObject, Element element, bool isCritical = false){
		// Uses the object's world position; the tile-coordinate ShowEffect also reaches this
		// method through here.
		ShowEffect(inObject.transform.position, element,isCritical);
	}
	
	/**
	 * 从startPosition位置把e类型的弹丸发射到target Tile上的敌人对象上。
	 */
	public void ShowSingleAttackEffect(Vector3 startPosition, Tile target, Element e, GameObject reciever){
		
		// Nothing is drawn if the tile is null or holds no enemy, and in that case reciever gets
		// no completion message.
		if(target == null || target.GetObjectsOfType(TileObjectType.Enemy).Count == 0){
			return;
		}
		
		//获取Tile节点上的敌人对象
		Enemy enemy = target.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
		
		currentStartPosition = startPosition;
		
		// dir1 points from the enemy back toward the start and dir2 toward the enemy, each ten
		// units long. Each then gets its own random jitter of up to one unit in x and y and is
		// scaled by singleAttackRoundScale, so repeated shots curve differently.
		dir1 = startPosition - enemy.GetCenterOfSpriteInWorldPosition();
		dir1.Normalize();
		dir1 *= 10;
		dir2 = -dir1;
		dir1 += Vector3.right*Random.Range(-1.0f, 1.0f) + Vector3.up*Random.Range(-1.0f, 1.0f);
		dir1 *= singleAttackRoundScale;
		dir2 += Vector3.right*Random.Range(-1.0f, 1.0f) + Vector3.up*Random.Range(-1.0f, 1.0f);
		dir2 *= singleAttackRoundScale;
		
		
		// Circle size uses effectiveScaleRatio when the enemy is weak to e,
		// non_effectiveScaleRatio when it resists e, and 1 in every other case.
		float sizeratio = 1;
		
		//计算属性
		switch(e){
		case Element.Fire:
			if(enemy.mElement == Element.Water){
				sizeratio = non_effectiveScaleRatio;
			}else if(enemy.mElement == Element.Green){
				sizeratio = effectiveScaleRatio;
			}
			break;
		case Element.Green:
			if(enemy.mElement == Element.Fire){
				sizeratio = non_effectiveScaleRatio;
			}else if(enemy.mElement == Element.Water){
				sizeratio = effectiveScaleRatio;
			}
			break;
		case Element.Water:
			if(enemy.mElement == Element.Green){
				sizeratio = non_effectiveScaleRatio;
			}else if(enemy.mElement == Element.Fire){
				sizeratio = effectiveScaleRatio;
			}
			break;
		case Element.Dark:
			if (enemy.mElement == Element.Light){
				sizeratio = effectiveScaleRatio;
			}
			break;
		case Element.Light:
			if (enemy.mElement == Element.Dark){
				sizeratio = effectiveScaleRatio;
			}
			break;
		}
		
		// Clear only drops the references; circles from an earlier shot keep their own scheduled
		// Destroy.
		elementCircleList.Clear();
		for(int i=0; i<step; i++){
			// Later circles are smaller: with the defaults and a sizeratio of 2, circle 0 ends at
			// 512 and circle 7 at 512 / 1.7, about 301.
			float scale = elementCircleLastScale * sizeratio;
			scale /= i*scaleRatio + 1;
		    GameObject itemObj = (Instantiate(elementEffect)) as GameObject;
			elementCircleList.Add(itemObj);
			Destroy(itemObj, 1.1f);
			itemObj.transform.parent = transform;
			// Each circle starts at the singleAttackPivot, moved 60 units back along local z; the
			// first update call then places all of them at currentStartPosition.
			itemObj.transform.localPosition = singleAttackPivot.transform.localPosition - Vector3.forward*60;
			itemObj.transform.localScale = Vector3.zero;
			
			UITextureWithURL tex = itemObj.GetComponent<UITextureWithURL>();
			currentTargetTile = target;
			// The target is the enemy sprite centre at launch, with this transform's z; it does
			// not follow the enemy afterwards.
			lastSingleAttackEffectTarget = new Vector3(enemy.GetCenterOfSpriteInWorldPosition().x, enemy.GetCenterOfSpriteInWorldPosition().y, transform.position.z);
			switch(e){
			case Element.Fire:
				tex.color = elementEffectColorRed;
				break;
			case Element.Water:
				tex.color = elementEffectColorBlue;
				break;
			case Element.Green:
				tex.color = elementEffectColorGreen;
				break;
			case Element.Light:
				tex.color = elementEffectColorYellow;
				break;
			case Element.Dark:
				tex.color = elementEffectColorPurple;
				break;
			}
			// Circles appear at elementCircleFirstScale and grow over
			// singleAttackCircleScaleUpDuration*speed, 0.55 seconds with the defaults, while they
			// travel.
			itemObj.transform.localScale = Vector3.one*elementCircleFirstScale;
			iTween.ScaleTo(itemObj, iTween.Hash("islocal", true,
					"scale", Vector3.one*scale, "time", singleAttackCircleScaleUpDuration*speed));
		}
		// Drives the whole train: val runs from 0 to 1 + step*stepDuration, which is 1.08 with the
		// defaults, so even circle 7, lagging by 0.07, reaches the end when val hits 1.07.
		iTween.ValueTo(gameObject, iTween.Hash("time", singleAttackDuration*speed, "from", 0f, 
				"to", 1f+step*stepDuration, "onupdate", "UpdateSingleAttackEffect", 
				"easetype", circleEaseType));
		
		//最后冲击波的响应
		iTween.ValueTo(gameObject, iTween.Hash("time", singleAttackDuration*speed*(0.15f), "from", 0f, 
				"to", 1f+step*stepDuration, "onupdate", "BlankUpdate", 
				"oncompletetarget", reciever, "oncomplete", "DidEndSingleAttackEffect",
				"easetype", circleEaseType));
	}
	
	private void BlankUpdate(float val){
		val ++;
	}
	
	private void UpdateSingleAttackEffect(float val){
		//设置每一个小圆圈的队列位置
		for(int i=0; i<step; i++){
			// Circles already removed by their timed Destroy compare equal to null and are
			// skipped.
			if(elementCircleList[i] == null)
				continue;
			// Each circle's curve parameter is val minus its lag, clamped to the range 0 to 1, so
			// the train stretches out along the Hermite curve and bunches up again at the target.
			elementCircleList[i].transform.position = HermiteCalculator.GetPointByHermite(currentStartPosition, 
				lastSingleAttackEffectTarget, dir1, dir2,  Mathf.Min(1, Mathf.Max(0, val-i*stepDuration)));
			Vector3 pos = elementCircleList[i].transform.localPosition;
			// Local z is fixed at 250 after world placement so every circle draws at the same
			// depth.
			pos.z = 250;
			elementCircleList[i].transform.localPosition = pos;
		}
	}
	
	public void PopFogLine(Tile startTile){
		// targetRate grows by a factor of 2^(1/12) per combo and stops growing at 10: combo 3
		// gives about 1.19, and combo 10 or more gives about 1.78.
		float targetRate = Mathf.Pow(2, Mathf.Min(Player.GetInstance().currentCombo,10)/12.0f);
		AudioManager.GetInstance().PlaySE("BreakFog", 1.0f, targetRate, 0f, 0f);
		// Above 5 combos, a second sound plays with every fog break.
		if(Player.GetInstance().currentCombo > 5){
			AudioManager.GetInstance().PlaySE("ComboBoostUp", 0.5f, 1f, 0f, 0f);
		}
		return;
	}
	
	/**
	 * 把e类型的弹丸从startTile上的敌人位置发射到玩家身上。
	 */
	public void ShowSingleEnemyAttack(Tile startTile, Element e, GameObject reciever){
		
		//获取Tile节点上的敌人对象
		Enemy enemy = startTile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
		// startTile must hold an enemy; the shot starts from the first enemy's sprite centre, with
		// world z set to -60.
		lastSingleEnemyAttackEffectStartPosition = enemy.GetCenterOfSpriteInWorldPosition();
		lastSingleEnemyAttackEffectStartPosition.z  = -60;
		
		elementCircleList.Clear();
		for(int i=0; i<step; i++){
			// Circle sizes here ignore element matchups, and none of the timings below is
			// multiplied by speed.
			float scale = elementCircleLastScale;
		    scale /= i*scaleRatio + 1;
		    GameObject itemObj = (Instantiate(elementEffect)) as GameObject;
			elementCircleList.Add(itemObj);
			// Each circle lives singleAttackDuration + 0.1 seconds, 0.4 with the defaults, just
			// past the 0.3-second tween.
			Destroy(itemObj, singleAttackDuration+0.1f);
			itemObj.transform.parent = transform;
			itemObj.transform.position = lastSingleEnemyAttackEffectStartPosition;
			itemObj.transform.localScale = Vector3.zero;
			
			UITextureWithURL tex = itemObj.GetComponent<UITextureWithURL>();
			currentTargetTile = Player.GetInstance().GetCurrentTile();
			GameObject tileNode = Labyrinth.GetInstance().mTiles[currentTargetTile.row, currentTargetTile.col];
			lastSingleAttackEffectTarget = new Vector3(tileNode.transform.position.x, tileNode.transform.position.y, transform.position.z);
			switch(e){
			case Element.Fire:
				tex.color = elementEffectColorRed;
				break;
			case Element.Water:
				tex.color = elementEffectColorBlue;
				break;
			case Element.Green:
				tex.color = elementEffectColorGreen;
				break;
			case Element.Light:
				tex.color = elementEffectColorYellow;
				break;
			case Element.Dark:
				tex.color = elementEffectColorPurple;
				break;
			}
			itemObj.transform.localScale = Vector3.one*elementCircleFirstScale;
			iTween.ScaleTo(itemObj, iTween.Hash("islocal", true,
					"scale", Vector3.one*scale, "time", singleAttackCircleScaleUpDuration));
		}
		// val runs only to 1, so circle i stops 1 - i*stepDuration of the way along: circle 0
		// reaches the player and circle 7 ends at 0.93 with the defaults. reciever gets
		// DidEndSingleEnemyAttackEffect when the tween completes.
		iTween.ValueTo(gameObject, iTween.Hash("time", singleEnemyAttackDuration, "from", 0f, 
				"to", 1f, "onupdate", "UpdateSingleEnemyAttackEffect", 
				"oncompletetarget", reciever, "oncomplete", "DidEndSingleEnemyAttackEffect",
				"easetype", circleEaseType));
	}
	
	//到小人身上的弹丸
	private void UpdateSingleEnemyAttackEffect(float val){
		// The frame is skipped while there is no player to aim at.
		if(Player.GetInstance() == null)
			return;
		
		for(int i=0; i<step; i++){
			// Guards against a list shorter than step, for example if step is raised while a shot
			// is in flight.
			if(i > elementCircleList.Count-1)
				break;
			if(elementCircleList[i] == null)
				continue;
			// The end point is read again every frame, so the train follows the player if it
			// moves; the path is a straight lerp, not the Hermite curve of the player's shot.
			elementCircleList[i].transform.position = Vector3.Lerp(lastSingleEnemyAttackEffectStartPosition, Player.GetInstance().DamageHitCurrentPosition(),  
				Mathf.Min(1, Mathf.Max(0, val-i*stepDuration)));
			Vector3 pos = elementCircleList[i].transform.localPosition;
			pos.z = -60;
			elementCircleList[i].transform.localPosition = pos;
		}
	}
	
	public void PlayComboDisplayEffect(int comboCount, float attackRate, float targetY){
		// The banner appears only when attackRate is at least 1.1; the Combo sound plays either
		// way, provided an AudioManager exists.
		if(attackRate >= 1.1f)
		{
			// The shown count is capped at the monster cage size: combo 7 with three cages shows
			// 3.
			comboCount = Mathf.Min(comboCount, Player.GetInstance().GetMonsterCage().MonsterCageArray.Count);
		    GameObject itemObj = (Instantiate(comboDisplayEffectPrefab)) as GameObject;
			itemObj.transform.parent = comboDisplayEffectPivot.transform;
			// Scale and position are copied from the prefab because parenting the clone keeps its
			// world transform.
			itemObj.transform.localScale = comboDisplayEffectPrefab.transform.localScale;
			itemObj.transform.localPosition = comboDisplayEffectPrefab.transform.localPosition;
			ComboDisplayEffectController controller = itemObj.GetComponent<ComboDisplayEffectController>();
			controller.ShowAt(comboCount, attackRate, targetY);
		}

		if(AudioManager.GetInstance() != null){
			AudioManager.GetInstance().PlaySE("Combo");
		}
	}
	
	public void PlayComboLargeDisplayEffect(float targetY)
	{
		GameObject itemObj = (Instantiate(comboLargeDisplayEffectPrefab)) as GameObject;
		itemObj.transform.parent = comboDisplayEffectPivot.transform;
		itemObj.transform.localScale = comboLargeDisplayEffectPrefab.transform.localScale;
		itemObj.transform.localPosition = comboLargeDisplayEffectPrefab.transform.localPosition;
		ComboDisplayEffectController controller = itemObj.GetComponent<ComboDisplayEffectController>();
		// Always shown as combo 10 with rate 0, and destroyed after 1 second.
		controller.ShowAt(10, 0f, targetY);
		Destroy(itemObj, 1f);

		if(AudioManager.GetInstance() != null){
			AudioManager.GetInstance().PlaySE("PowerUp");
		}
	}
	
	public void ShowManaFogGetPopLabel(Vector3 position){
		// The pop label flies toward the player sprite's local position.
		Vector3 targetPosition = Player.GetInstance().playerSprite.gameObject.transform.localPosition;
		GameObject itemObj = (Instantiate(manaFogSkillUpPrefab)) as GameObject;
		ManaFogSkillUpController controller = itemObj.GetComponent<ManaFogSkillUpController>();
		// Scale is read before reparenting and written back afterwards, because assigning a parent
		// keeps the world scale.
		Vector3 localScale = controller.transform.localScale;
		controller.transform.parent = transform;
		controller.transform.localScale = localScale;
		controller.Init(targetPosition);
	}
}

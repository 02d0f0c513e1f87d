/*
 * Paired data classes hold login bonus cards, cells and bonuses: the JSON container forms keep
 * dates as strings and point cells at content by content_id, while the runtime forms hold DateTime
 * values and content objects. Only LoginBonus has a converting constructor here.
 */
using System;

public class LoginBonusCardJSONContainer
{
	public string id;
	public LoginBonusCellJSONContainer[] cells;
	public string start_date;
	public string end_date;
}

public class LoginBonusCard
{
	public string id;
	public LoginBonusCell[] cells;
	public DateTime startDate;
	public DateTime endDate;
}

public class LoginBonusCellJSONContainer
{
	public string loginbonus_id;
	public string content_id;
}
	
public class LoginBonusCell
{
	public string loginbonus_id;           //ログインボーナスギフト配布ID
	public LoginBonusContentJSONContainer content;
	public bool is_get_bonus;              //受取許可フラグ
}

public class LoginBonusContentJSONContainer
{
	public string id;              //ログインボーナスコンテンツID
	public PresentContentJSONContainer content;             //コンテンツデータ
}

public class LoginBonusJSONContainer
{
	public string id;               //ログインボーナスマスタID
	public ContentJSON content;            //ログインボーナスコンテンツ

	public string created_at;               //作成日時
}

public class LoginBonus
{
	public string id;               //ログインボーナスマスタID
	public ContentJSON content;            //ログインボーナスコンテンツ

	public DateTime created_at;               //作成日時


	public LoginBonus (){}

	/// <summary>
	/// Copies id and content as they stand and turns the created_at string into a DateTime through
	/// ApplicationManager's GetLocalDateTime; a null container throws.
	/// </summary>
	public LoginBonus (LoginBonusJSONContainer inContainer){
		this.id = inContainer.id;
		this.content = inContainer.content;
		this.created_at = ApplicationManager.GetInstance().GetLocalDateTime(inContainer.created_at);
	}
}

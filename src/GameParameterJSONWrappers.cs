/*
 * Plain field-only classes that LitJson can fill from JSON, pairing before-and-after exp and level
 * values.
 */
using LitJson;

public class BotRewardExpContentJSON
{
    public int exp;
    public int level;
}

public class BotRewardExpJSON
{
    public int monster_id;
    public BotRewardExpContentJSON before;
    public BotRewardExpContentJSON after;
    public BotJSONContainer[] from;
}

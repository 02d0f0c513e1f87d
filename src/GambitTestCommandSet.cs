using System;

//テスト用スキルシード
[Serializable]
public class GambitTestCommandSet : GambitCommandSet
{
}

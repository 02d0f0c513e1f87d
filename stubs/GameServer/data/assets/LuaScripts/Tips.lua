-- Tips shown by the loading indicator (PLLuaManager.GetRandomTips).
local tips = {
	"霧を晴らすとモンスターや宝箱が見つかります。",
	"同じ属性のモンスターを合成すると経験値が多くもらえます。",
	"スタミナは時間がたつと回復します。",
}

function GetRandomTips()
	return tips[math.random(#tips)]
end

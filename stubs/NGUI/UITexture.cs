// Stand-in for NGUI 2.x's UITexture: a widget showing a whole texture; keeps its texture and material (UIWidget).
public class UITexture : UIWidget
{
}

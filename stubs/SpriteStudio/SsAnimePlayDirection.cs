// Stand-in for SpriteStudio's SsAnimePlayDirection: which way an SsSprite plays its frames.
public enum SsAnimePlayDirection
{
	Forward,
	Reverse
}

namespace Data.Reward
{
	// The daily quest files import this namespace; none of their types live in it any more, so it is declared empty.
}

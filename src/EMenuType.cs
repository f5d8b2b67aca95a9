/**
	*@brief provides the type of view of the menu
	*/
public enum EMenuType
{
	Options ,
	Level ,
	Pause ,
	Win ,
	Death ,
	Quit ,
	/// <summary>
	/// NULL is an ordinary member with value 6, not a null reference.
	/// </summary>
	NULL
}

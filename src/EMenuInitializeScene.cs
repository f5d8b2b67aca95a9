/// <summary>
/// Scene selector with three values: main menu, in game, all scenes.
/// </summary>
public enum EMenuInitializeScene
{
    MainMenu,
    InGame,
    AllScene
}

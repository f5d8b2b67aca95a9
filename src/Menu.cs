using UnityEngine;

/// <summary>
/// Representation of all menu of the game.
/// </summary>
[System.Serializable]
public class Menu
{
    public EMenuType MenuType;
    public EMenuInitializeScene InitializeScene;
    public GameObject MenuPrefab;
    [HideInInspector]
    public GameObject MenuInstanciated;
    public EMenuType parentMenuType = EMenuType.NULL;

    public void Initialize()
    {
        // Creates a new instance each call; one already made is not destroyed.
        MenuInstanciated = GameObject.Instantiate(MenuPrefab);
    }

    /// <summary>
    /// Hide or display the menu wheter she is actually displayed or not.
    /// </summary>
    /// <returns>The menu or null.</returns>
    public Menu InverseDisplayState()
    {
        MenuInstanciated.SetActive(!MenuInstanciated.activeSelf);
        // Returns this menu if it is now shown, null if it was hidden.
        return MenuInstanciated.activeSelf ? this : null;
    }

    public void ShowMenu()
    {
        MenuInstanciated.SetActive(true);
    }

    public void HideMenu()
    {
        MenuInstanciated.SetActive(false);
    }

    public bool IsShowed()
    {
        return MenuInstanciated.activeSelf;
    }
}

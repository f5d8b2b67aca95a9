using UnityEngine;

/// <summary>
/// Le deuxième channel de chaque channel permettra d'enchainer le même son sans avoir à l'interrompre.
/// </summary>
public enum EAudioChannel
{
    /// <summary>
    /// Declaration order sets source slots: a channel's value times two is its first AudioSource.
    /// </summary>
    Music, Menu, Game, Player, Ability, Enemy, Decor
}

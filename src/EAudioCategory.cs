using UnityEngine;

/// <summary>
/// Le volume d'une catégorie n'affecte pas le volume d'une autre catégorie. Les volumes sont indépendants.
/// </summary>
public enum EAudioCategory
{
    /// <summary>
    /// AudioService looks up one AudioVolume entry per category, so each needs one.
    /// </summary>
    SFX,
    Music,
}

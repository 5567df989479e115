/*
 * Temporarily swaps the sprite on the Head/Face/Mouth child for a fart or burp mouth, then
 * restores the mouth captured in Start after three seconds.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class AnimatePlayer : MonoBehaviour
{
    public Sprite fartMouth;
    public Sprite burpMouth;

    private SpriteRenderer currentMouthComponent;
    private Sprite currentMouth;


    public virtual void Start()
    {
        currentMouthComponent = (SpriteRenderer)transform.Find("Head/Face/Mouth").GetComponent(typeof(SpriteRenderer));
        // Captured once, so every animation restores this starting mouth.
        currentMouth = currentMouthComponent.sprite;
    }

    /// <summary>
    /// Needs StartCoroutine for the wait to happen; names other than fart or burp change nothing.
    /// </summary>
    public virtual IEnumerator animatePlayer(string whichAnim, bool doAnim)
    {
        switch(whichAnim)
        {
            case "fart":
                currentMouthComponent.sprite = fartMouth;
                yield return new WaitForSeconds(3);

                currentMouthComponent.sprite = currentMouth;
                break;
            case "burp":
                currentMouthComponent.sprite = burpMouth;
                yield return new WaitForSeconds(3);

                currentMouthComponent.sprite = currentMouth;
                break;
        }
    }
}

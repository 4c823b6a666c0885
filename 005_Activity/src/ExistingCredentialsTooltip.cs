/*
 * Each call to ShowHideTooltip flips its own GameObject between active and inactive.
 */
using UnityEngine;

public class ExistingCredentialsTooltip : MonoBehaviour
{
    public void ShowHideTooltip()
    {
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }
}

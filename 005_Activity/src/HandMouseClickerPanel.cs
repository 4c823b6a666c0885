/*
 * Keeps a running score total and shows it in the Score text after each AddScore call.
 */
using UnityEngine;
using UnityEngine.UI;

public class HandMouseClickerPanel : MonoBehaviour
{
    public Text Score;
    int score = 0;

    void Start()
    {

    }


    void Update()
    {
        
    }

    public void AddScore(int amount)
    {
        score += amount;
        Score.text = score.ToString();
    }


}

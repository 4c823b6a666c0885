/*
 * Writes analytics entries to the global debug UI console, and a button clears that console. Each
 * entry has three lines: the title, the playing user's full name and the log text. Nothing is
 * written or cleared when there is no GlobalBehaviour instance.
 */
using System.Text;
using General.Globals;
using GlobalBehaviours;
using UnityEngine;
using UnityEngine.UI;

public class AnalyticsConsole : MonoBehaviour
{
    [SerializeField]
    private Button _clearConsoleButton;


    private void Start()
    {
        _clearConsoleButton.onClick.AddListener(() => ClearConsole());
    }

    public void LogAnalyticToConsole(string logTitle, string log)
    {
        StringBuilder stringBuilder = new StringBuilder();
            
        stringBuilder.AppendLine(logTitle);   
        stringBuilder.AppendLine(Global.UserSettings.PlayingUser.FullName);
        stringBuilder.AppendLine(log);
        Singleton<GlobalBehaviour>.Instance?.DebugHelper.DebugUI.AddLineToConsole(stringBuilder.ToString());
    }

    public void ClearConsole()
    {
        Singleton<GlobalBehaviour>.Instance?.DebugHelper.DebugUI.ClearConsole();
    }
}

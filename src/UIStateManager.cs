/*
 * Switches screens. ChangeState records the state and activates only the panel whose index in
 * UIResources.ScreenPanels equals the state's enum value.
 */
using UnityEngine;

/// <summary>
/// Holds which screen is shown and shows only that screen's panel.
/// </summary>
public class UIStateManager : MonoBehaviour
{
    /// <summary>
    /// Until the first ChangeState it holds MainMenu, the enum's first value.
    /// </summary>
    [field: SerializeField] public UIStates CurrentState { get; private set; }

    public enum UIStates
    {
        MainMenu,
        GameScreen,
        PauseScreen,
        DeadScreen
    }
    private static UIStateManager _instance;
    public static UIStateManager instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = FindObjectOfType<UIStateManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
        else if (this != _instance)
        {
            Destroy(gameObject);
        }
    }

    public void ChangeState(UIStates state)
    {
        CurrentState = state;
        GameObject[] panels = UIResources.instance.ScreenPanels;
        for (int i = 0; i < panels.Length; i++)
        {
            // E.g. PauseScreen, value 2, leaves the panels off, off, on, off; with fewer panels
            // than states, a higher state shows no panel at all.
            panels[i].SetActive(i == (int)state);
        }
    }
}

/*
 * Carries out the UI's commands. It writes the wave text and background through UIResources, shows
 * the wave number for a timed spell and toggles the question dialog. For the buttons, it switches
 * GameStateManager and UIStateManager together. GoToMainMenu also recycles every enemy, and
 * PlayButtonPressed zeroes the score before GameManager sets the start wave and starts the next
 * wave.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// The UI's actions: texts, background, the question dialog and the screens' buttons.
/// </summary>
public class UIManager : MonoBehaviour
{
    private static UIManager _instance;
    public static UIManager instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = FindObjectOfType<UIManager>();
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

    public void ChangeWaveNumber()
    {
        // Reads GameManager.CurrentWave, so call it after the wave number has changed.
        UIResources.instance.WaveNumberText.text = GameManager.instance.CurrentWave.ToString();
    }

    public void ActivateWaveNumberTween()
    {
        // Stopping first restarts the timer: called again 1.5 s into a 2 s showing, the text stays
        // 2 s from the second call instead of vanishing 0.5 s later.
        StopCoroutine(nameof(ShowWaveNumber));
        StartCoroutine(nameof(ShowWaveNumber));
    }

    /// <summary>
    /// Shows the wave number until the wave's first spawn.
    /// </summary>
    private IEnumerator ShowWaveNumber()
    {
        UIResources.instance.WaveNumberText.gameObject.SetActive(true);
        yield return new WaitForSeconds(Config.instance.WaitToStartNextWave);
        UIResources.instance.WaveNumberText.gameObject.SetActive(false);
    }

    public void ChangeBackgroundTexture(int index)
    {
        // The index must lie within BackgoundTextures, which holds 0 to 2 in the scene Program
        // builds.
        UIResources.instance.Background.texture = UIResources.instance.BackgoundTextures[index];
    }

    public void OpenDialog()
    {
        UIResources.instance.QuastionBackground.SetActive(true);
    }

    public void CloseDialog()
    {
        UIResources.instance.QuastionBackground.SetActive(false);
    }

    public void EscButtonPressed()
    {
        GameStateManager.instance.ChangeState(GameStateManager.GameStates.Pause);
        UIStateManager.instance.ChangeState(UIStateManager.UIStates.PauseScreen);
    }

    public void GoToMainMenu()
    {
        GameManager.instance.RecycleAllEnemies();
        CloseDialog();
        GameStateManager.instance.ChangeState(GameStateManager.GameStates.Game);
        UIStateManager.instance.ChangeState(UIStateManager.UIStates.MainMenu);
    }

    /// <summary>
    /// The main menu's play button.
    /// </summary>
    public void PlayButtonPressed()
    {
        UIStateManager.instance.ChangeState(UIStateManager.UIStates.GameScreen);
        GameStateManager.instance.ChangeState(GameStateManager.GameStates.Game);
        // Setting Score also rewrites the score text, so a new game shows 0 at once.
        ScoreManager.instance.Score = 0;
        GameManager.instance.SetStartWave();
        GameManager.instance.NextWave();
    }

    /// <summary>
    /// The pause screen's resume button.
    /// </summary>
    public void ResumeButtonPressed()
    {
        CloseDialog();
        GameStateManager.instance.ChangeState(GameStateManager.GameStates.Game);
        UIStateManager.instance.ChangeState(UIStateManager.UIStates.GameScreen);
    }
}

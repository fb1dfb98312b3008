/*
 * Counts kills that come within Config.ComboTime seconds of each other. Once the run reaches
 * Config.ComboSize, it shows "x" plus the count for one second and raises the static
 * comboAnimation flag meanwhile. EnemyKilled drives all of it and ResetVariables clears the run.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Counts kills in quick succession and plays the combo animation when enough come in a row.
/// </summary>
public class ComboManager : MonoBehaviour
{
    /// <summary>True while the combo animation shows; the next wave waits for it.</summary>
    public static bool comboAnimation;
    private const float AnimationTime = 1f;
    private int _kills;
    private float _lastKillTime;

    private static ComboManager _instance;
    public static ComboManager instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = FindObjectOfType<ComboManager>();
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
        comboAnimation = false;
    }

    public void EnemyKilled()
    {
        // E.g. with ComboTime 0.5 and ComboSize 3, kills at 1.0, 1.3 and 1.7 s count 1, 2 and 3
        // and show "x3"; a kill at 2.3 s comes after a 0.6 s gap and starts again at 1.
        _kills = Time.time - _lastKillTime <= Config.instance.ComboTime ? _kills + 1 : 1;
        _lastKillTime = Time.time;
        if (_kills >= Config.instance.ComboSize)
        {
            // Restarting cuts a running animation short, so the text shows the new count and stays
            // a full second from this kill.
            StopCoroutine(nameof(PlayComboAnimation));
            StartCoroutine(nameof(PlayComboAnimation));
        }
    }

    public void ResetVariables()
    {
        _kills = 0;
    }

    private IEnumerator PlayComboAnimation()
    {
        comboAnimation = true;
        UIResources.instance.ComboText.text = "x" + _kills;
        UIResources.instance.ComboText.gameObject.SetActive(true);
        yield return new WaitForSeconds(AnimationTime);
        UIResources.instance.ComboText.gameObject.SetActive(false);
        comboAnimation = false;
    }
}
